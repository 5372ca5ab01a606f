/*
 * Holds a bid project's editable data and is serialized with Newtonsoft.Json, where JsonIgnore
 * marks state that lives only while the program runs. Every part derives from NotifyModel, and the
 * three lists are ItemsChangeObservableCollection, so a bound view hears both whole-list changes
 * and edits inside a single item. CopyTo moves a separately loaded model's data into an existing
 * one while keeping the target's objects and collections, so bindings made to them stay attached.
 * 开标信息 and 文件组成 check themselves in Validate and record the outcome in HasError.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Core.Common;
using Newtonsoft.Json;

namespace Core.Model
{
    /// <summary>The project being edited: what data.json holds.</summary>
    public class GEditorModel : NotifyModel
    {
        项目信息 _项目信息 = new 项目信息();
        标段信息 _标段信息 = new 标段信息();
        投标单位信息 _投标单位信息 = new 投标单位信息();
        ItemsChangeObservableCollection<开标信息> _开标信息 = new ItemsChangeObservableCollection<开标信息>();
        ItemsChangeObservableCollection<文件组成> _文件组成 = new ItemsChangeObservableCollection<文件组成>();
        ItemsChangeObservableCollection<评审项目> _评审项目 = new ItemsChangeObservableCollection<评审项目>();
        ObservableCollection<标段信息> _标段列表 = new ObservableCollection<标段信息>();
        string _encryptAlgorithm;
        long _maxFileSize;
        long _toubuaohanFileSize;
        bool _dataNeedUpdate;

        public 项目信息 项目信息 { get => _项目信息; set => Set(ref _项目信息, value); }
        public 标段信息 标段信息 { get => _标段信息; set => Set(ref _标段信息, value); }
        public 投标单位信息 投标单位信息 { get => _投标单位信息; set => Set(ref _投标单位信息, value); }
        public ItemsChangeObservableCollection<开标信息> 开标信息 { get => _开标信息; set => Set(ref _开标信息, value); }
        public ItemsChangeObservableCollection<文件组成> 文件组成 { get => _文件组成; set => Set(ref _文件组成, value); }
        public ItemsChangeObservableCollection<评审项目> 评审项目 { get => _评审项目; set => Set(ref _评审项目, value); }

        /// <summary>
        /// Not written to data.json and not touched by CopyTo.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<标段信息> 标段列表 { get => _标段列表; set => Set(ref _标段列表, value); }

        /// <summary>SM4 or AES; empty means SM4.</summary>
        public string EncryptAlgorithm { get => _encryptAlgorithm; set => Set(ref _encryptAlgorithm, value); }

        /// <summary>Total size limit of the imported files, in MB.</summary>
        public long MaxFileSize { get => _maxFileSize; set => Set(ref _maxFileSize, value); }

        /// <summary>Size limit of the 投标函 part, in MB.</summary>
        public long ToubuaohanFileSize { get => _toubuaohanFileSize; set => Set(ref _toubuaohanFileSize, value); }

        /// <summary>
        /// Runtime only: neither saved nor copied by CopyTo.
        /// </summary>
        [JsonIgnore]
        public bool DataNeedUpdate { get => _dataNeedUpdate; set => Set(ref _dataNeedUpdate, value); }

        /// <summary>Menu paths whose views have been shown, saved with the project.</summary>
        public Dictionary<string, NavLoaded> NavLoaded { get; set; } = new Dictionary<string, NavLoaded>();

        /// <summary>Copies this model's data into target, which keeps its own objects' and collections' identity.</summary>
        public void CopyTo(GEditorModel target)
        {
            // Each sub-object is refilled in place through a JSON round trip. The target keeps its
            // instance and raises PropertyChanged only for values that differ. A null in the
            // source overwrites the target's value, while the JsonIgnore'd HasError is left as it
            // is.
            Fill(target.项目信息, 项目信息);
            Fill(target.标段信息, 标段信息);
            Fill(target.投标单位信息, 投标单位信息);
            // The lists are emptied and refilled with the source's own item objects, so afterwards
            // both models share those items and an edit through one shows in the other.
            Refill(target.开标信息, 开标信息);
            Refill(target.文件组成, 文件组成);
            Refill(target.评审项目, 评审项目);
            target.EncryptAlgorithm = EncryptAlgorithm;
            target.MaxFileSize = MaxFileSize;
            target.ToubuaohanFileSize = ToubuaohanFileSize;
            // The entries are replaced, and the NavLoaded values are shared rather than copied.
            target.NavLoaded.Clear();
            foreach (var kv in NavLoaded) target.NavLoaded[kv.Key] = kv.Value;
        }

        /// <summary>
        /// Serializes with default settings, so any property marked JsonIgnore is neither read from
        /// the source nor written to the target.
        /// </summary>
        static void Fill(object target, object source) => JsonConvert.PopulateObject(JsonConvert.SerializeObject(source), target);

        static void Refill<T>(ICollection<T> target, IEnumerable<T> source)
        {
            // The snapshot is taken before Clear because source and target may be the same
            // collection. For x.CopyTo(x) with three items, clearing first would leave nothing to
            // add back, while the copy restores all three.
            var items = new List<T>(source);
            target.Clear();
            foreach (var item in items) target.Add(item);
        }
    }

    /// <summary>
    /// One flag per menu path, kept as an object so it serializes as its own JSON object inside
    /// data.json.
    /// </summary>
    public class NavLoaded
    {
        public bool Loaded { get; set; }
    }

    public class 项目信息 : NotifyModel
    {
        string _id, _项目名称, _项目编号;
        /// <summary>
        /// A new project counts as encrypted until 0 is set.
        /// </summary>
        int _needEncrypt = 1;

        public string ID { get => _id; set => Set(ref _id, value); }
        public string 项目名称 { get => _项目名称; set => Set(ref _项目名称, value); }
        public string 项目编号 { get => _项目编号; set => Set(ref _项目编号, value); }

        /// <summary>1: the bid file is encrypted; 0: it is not.</summary>
        public int NeedEncrypt { get => _needEncrypt; set => Set(ref _needEncrypt, value); }
    }

    public class 标段信息 : NotifyModel
    {
        string _id, _标段名称, _标段编号;

        public string ID { get => _id; set => Set(ref _id, value); }
        public string 标段名称 { get => _标段名称; set => Set(ref _标段名称, value); }
        public string 标段编号 { get => _标段编号; set => Set(ref _标段编号, value); }
    }

    public class 投标单位信息 : NotifyModel
    {
        string _单位名称, _信用代码, _用户类型;

        public string 单位名称 { get => _单位名称; set => Set(ref _单位名称, value); }
        public string 信用代码 { get => _信用代码; set => Set(ref _信用代码, value); }
        public string 用户类型 { get => _用户类型; set => Set(ref _用户类型, value); }
    }

    /// <summary>A 唱标 field: the value the bidder reads out at the opening.</summary>
    public class 开标信息 : NotifyModel
    {
        string _id, _名称, _数据类型, _显示内容;

        public string ID { get => _id; set => Set(ref _id, value); }
        public string 名称 { get => _名称; set => Set(ref _名称, value); }

        /// <summary>文本 or 数字.</summary>
        public string 数据类型 { get => _数据类型; set => Set(ref _数据类型, value); }

        public string 显示内容
        {
            get => _显示内容;
            // Validate runs only when the text really changes, and its result goes to HasError,
            // not to the caller.
            set { if (Set(ref _显示内容, value)) Validate(nameof(显示内容)); }
        }

        public override string Validate(string columnName)
        {
            // Only 显示内容 is checked; every other column reports no error and leaves HasError as it
            // is.
            if (columnName != nameof(显示内容)) return string.Empty;
            var error = string.Empty;
            // Blank or whitespace gives 名称 followed by 不能为空, whatever the type. With 数据类型 数字,
            // "12.5" passes and "abc" gives 必须是数字. decimal.TryParse follows the current culture,
            // so which separators are accepted depends on it.
            if (string.IsNullOrWhiteSpace(显示内容))
                error = $"{名称}不能为空";
            else if (数据类型 == "数字" && !decimal.TryParse(显示内容, out _))
                error = $"{名称}必须是数字";
            // HasError follows the latest check, whether it came from the setter or from a
            // binding's IDataErrorInfo query.
            HasError = error.Length > 0;
            return error;
        }
    }

    /// <summary>A part of the bid file that the bidder imports as a PDF.</summary>
    public class 文件组成 : NotifyModel
    {
        /// <summary>
        /// A new part starts as 明标 and not imported, with 无 in the file fields until an import
        /// fills them. HasError stays false until 导入状态 is set or a binding validates it.
        /// </summary>
        string _id, _ord, _投标文件组成内容, _类型 = "明标", _导入状态 = "未导入", _文件大小 = "无", _导入时间 = "无",
            _签章状态 = "无", _文件后缀名 = "无", _文件路径 = "无", _文件备份 = "无", _文件名称 = "无", _hash;
        long _fileSize;
        int _签章数量;
        bool _importIsEnable = true;

        public string ID { get => _id; set => Set(ref _id, value); }
        public string ORD { get => _ord; set => Set(ref _ord, value); }
        public string 投标文件组成内容 { get => _投标文件组成内容; set => Set(ref _投标文件组成内容, value); }

        /// <summary>明标 or 暗标.</summary>
        public string 类型 { get => _类型; set => Set(ref _类型, value); }

        public string 导入状态
        {
            get => _导入状态;
            set { if (Set(ref _导入状态, value)) Validate(nameof(导入状态)); }
        }

        public string 文件大小 { get => _文件大小; set => Set(ref _文件大小, value); }
        public long FileSize { get => _fileSize; set => Set(ref _fileSize, value); }
        public string 导入时间 { get => _导入时间; set => Set(ref _导入时间, value); }
        public string 签章状态 { get => _签章状态; set => Set(ref _签章状态, value); }
        public int 签章数量 { get => _签章数量; set => Set(ref _签章数量, value); }
        public string 文件后缀名 { get => _文件后缀名; set => Set(ref _文件后缀名, value); }
        public string 文件路径 { get => _文件路径; set => Set(ref _文件路径, value); }
        public string 文件备份 { get => _文件备份; set => Set(ref _文件备份, value); }
        public string 文件名称 { get => _文件名称; set => Set(ref _文件名称, value); }
        public bool ImportIsEnable { get => _importIsEnable; set => Set(ref _importIsEnable, value); }

        /// <summary>SM3 of the file, base64, filled when the bid file is generated.</summary>
        public string Hash { get => _hash; set => Set(ref _hash, value); }

        /// <summary>Page → the "评分项_评分子项" keys bookmarked on it.</summary>
        public Dictionary<int, List<string>> PageSetDictionary { get; set; } = new Dictionary<int, List<string>>();

        public override string Validate(string columnName)
        {
            if (columnName != nameof(导入状态)) return string.Empty;
            // Only the exact text 已导入 passes; 未导入 or any other status yields the part's name
            // followed by 未导入.
            var error = 导入状态 == "已导入" ? string.Empty : $"{投标文件组成内容}未导入";
            HasError = error.Length > 0;
            return error;
        }
    }

    /// <summary>A review item; Children holds the sub-items of a group node in the trees.</summary>
    public class 评审项目 : NotifyModel
    {
        string _id, _itemId, _评分项, _评分子项, _书签设置结果, _书签设置显示;
        bool _specifyPosition, _group, _isCheck;

        public string ID { get => _id; set => Set(ref _id, value); }

        /// <summary>The platform's id of the item (ID is renumbered by the trees).</summary>
        public string ItemId { get => _itemId; set => Set(ref _itemId, value); }

        public string 评分项 { get => _评分项; set => Set(ref _评分项, value); }
        public string 评分子项 { get => _评分子项; set => Set(ref _评分子项, value); }
        public string 书签设置结果 { get => _书签设置结果; set => Set(ref _书签设置结果, value); }
        public string 书签设置显示 { get => _书签设置显示; set => Set(ref _书签设置显示, value); }

        /// <summary>The item must be bookmarked in the files.</summary>
        public bool specifyPosition { get => _specifyPosition; set => Set(ref _specifyPosition, value); }

        /// <summary>
        /// Group, IsCheck and Children describe the runtime tree only and are not saved to
        /// data.json.
        /// </summary>
        [JsonIgnore]
        public bool Group { get => _group; set => Set(ref _group, value); }

        [JsonIgnore]
        public bool IsCheck { get => _isCheck; set => Set(ref _isCheck, value); }

        /// <summary>
        /// Get-only and unsaved, so a loaded item starts with no children and the tree is built by
        /// adding to this list.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<评审项目> Children { get; } = new ObservableCollection<评审项目>();

        /// <summary>File name → the pages that bookmark this item.</summary>
        public Dictionary<string, List<int>> PageSetDictionary { get; set; } = new Dictionary<string, List<int>>();
    }
}
