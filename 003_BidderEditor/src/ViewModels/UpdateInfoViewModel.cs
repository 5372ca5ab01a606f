/*
 * Compares the shared GEditorModel with the platform's latest detail for the same section, and can
 * then overwrite the model with that detail. GetBidSectionDetail fetches the detail, or a caller
 * passes one to ListDiffs. ListDiffs keeps it in _latest, rebuilds the four diff lists, and sets
 * DataNeedUpdate. UpdateCommand then merges _latest into the model by ID. It does nothing until a
 * detail has been listed, so ListDiffs must run first.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Core.Api;
using Core.Command;
using Core.Model;
using Core.Services;
using Core.Utils;
using Core.ViewModel;
using Prism.Ioc;

namespace BidderEditor.ViewModels
{
    /// <summary>Lists what the platform changed in the project's section, and applies it.</summary>
    public class UpdateInfoViewModel : RegionViewModelBase
    {
        readonly GEditorModel _gmodel;
        readonly SlnService _slnService;
        /// <summary>
        /// Null until ListDiffs runs. UpdateHandler only applies what is stored here.
        /// </summary>
        GEditorModel _latest;

        private UpdateInfoViewModel(IContainerProvider containerProvider) : base(containerProvider)
        {
            _gmodel = containerProvider.Resolve<GEditorModel>();
            _slnService = containerProvider.Resolve<SlnService>();
        }

        public ObservableCollection<ProjectInfoDiff> ProjectInfoDiffs { get; } = new ObservableCollection<ProjectInfoDiff>();
        public ObservableCollection<BiddingDocMetaDiff> BiddingDocDiffs { get; } = new ObservableCollection<BiddingDocMetaDiff>();
        public ObservableCollection<ChantMetaDiff> ChantDiffs { get; } = new ObservableCollection<ChantMetaDiff>();
        public ObservableCollection<ReviewItemMetaDiff> ReviewItemDiffs { get; } = new ObservableCollection<ReviewItemMetaDiff>();

        /// <summary>Fetches the section's latest detail, without applying it, and lists the differences.</summary>
        public async Task GetBidSectionDetail()
        {
            try
            {
                var api = _containerProvider.Resolve<BaseBidApi>("WanbaoBidApiClient");
                // If this throws, the catch returns, and _latest and the lists keep their previous
                // contents.
                _latest = await api.FetchSectionDetail(_gmodel.标段信息.ID);
            }
            catch (System.Exception ex)
            {
                Log.Error("获取标段最新信息失败", ex);
                return;
            }
            ListDiffs(_latest);
        }

        /// <summary>
        /// Also sets _latest, so a detail passed in from elsewhere is the one the update applies.
        /// </summary>
        public void ListDiffs(GEditorModel latest)
        {
            _latest = latest;
            ProjectInfoDiffs.Clear();
            ProjectInfoDiffs.Add(new ProjectInfoDiff { Name = "项目名称", OldValue = _gmodel.项目信息.项目名称, NewValue = latest.项目信息.项目名称 });
            ProjectInfoDiffs.Add(new ProjectInfoDiff { Name = "项目编号", OldValue = _gmodel.项目信息.项目编号, NewValue = latest.项目信息.项目编号 });
            ProjectInfoDiffs.Add(new ProjectInfoDiff { Name = "标段名称", OldValue = _gmodel.标段信息.标段名称, NewValue = latest.标段信息.标段名称 });
            ProjectInfoDiffs.Add(new ProjectInfoDiff { Name = "标段编号", OldValue = _gmodel.标段信息.标段编号, NewValue = latest.标段信息.标段编号 });
            BiddingDocDiffs.Clear();
            // Parts are matched by ID. A part that is only in the latest detail gets a row with
            // null old values. Src keeps the latest object.
            foreach (var f in latest.文件组成)
            {
                var old = _gmodel.文件组成.FirstOrDefault(x => x.ID == f.ID);
                BiddingDocDiffs.Add(new BiddingDocMetaDiff { fileId = f.ID, Name = f.投标文件组成内容, OldName = old?.投标文件组成内容, NewFileType = f.类型, OldFileType = old?.类型, Src = f });
            }
            // Parts missing from the latest detail get rows with only old values. Example: current
            // IDs {1,2} and latest {2,3} give rows for 2 (old and new), 3 (new only) and 1 (old
            // only).
            foreach (var old in _gmodel.文件组成.Where(x => latest.文件组成.All(f => f.ID != x.ID)))
                BiddingDocDiffs.Add(new BiddingDocMetaDiff { fileId = old.ID, OldName = old.投标文件组成内容, OldFileType = old.类型 });
            ChantDiffs.Clear();
            foreach (var c in latest.开标信息)
            {
                var old = _gmodel.开标信息.FirstOrDefault(x => x.ID == c.ID);
                ChantDiffs.Add(new ChantMetaDiff { fileId = c.ID, Name = c.名称, OldName = old?.名称, NewDataType = c.数据类型, OldDataType = old?.数据类型, Src = c });
            }
            foreach (var old in _gmodel.开标信息.Where(x => latest.开标信息.All(c => c.ID != x.ID)))
                ChantDiffs.Add(new ChantMetaDiff { fileId = old.ID, OldName = old.名称, OldDataType = old.数据类型 });
            ReviewItemDiffs.Clear();
            foreach (var r in latest.评审项目)
            {
                // Review items are matched by ItemId, not ID.
                var old = _gmodel.评审项目.FirstOrDefault(x => x.ItemId == r.ItemId);
                ReviewItemDiffs.Add(new ReviewItemMetaDiff { fileId = r.ItemId, Name = r.评分项, NewName = r.评分项, OldName = old?.评分项, NewSubName = r.评分子项, OldSubName = old?.评分子项, Src = r });
            }
            foreach (var old in _gmodel.评审项目.Where(x => latest.评审项目.All(r => r.ItemId != x.ItemId)))
                ReviewItemDiffs.Add(new ReviewItemMetaDiff { fileId = old.ItemId, OldName = old.评分项, OldSubName = old.评分子项 });
            // Becomes true when any row in any of the four lists has ChangedState "有更新". That
            // state comes from the diff classes.
            _gmodel.DataNeedUpdate = ProjectInfoDiffs.Any(d => d.ChangedState == "有更新") || BiddingDocDiffs.Any(d => d.ChangedState == "有更新")
                || ChantDiffs.Any(d => d.ChangedState == "有更新") || ReviewItemDiffs.Any(d => d.ChangedState == "有更新");
        }

        public RelayCommand UpdateCommand => new RelayCommand(UpdateHandler);

        public RelayCommand CloseCommand => new RelayCommand(_ => _slnService.CloseFullWindow());

        /// <summary>
        /// Makes the model's section, parts, 唱标 fields and review items the platform's; a part,
        /// field or item that stays keeps what the bidder did with it (import, value, bookmarks).
        /// </summary>
        void UpdateHandler(object sender)
        {
            // Without a listed detail there is nothing to apply.
            if (_latest == null) return;
            _gmodel.项目信息.项目名称 = _latest.项目信息.项目名称;
            _gmodel.项目信息.项目编号 = _latest.项目信息.项目编号;
            _gmodel.标段信息.标段名称 = _latest.标段信息.标段名称;
            _gmodel.标段信息.标段编号 = _latest.标段信息.标段编号;
            // For each latest part, Keep either updates the matching current object or takes the
            // latest one. Replace then rewrites the collection in the latest order, so current
            // parts that the platform dropped disappear.
            Replace(_gmodel.文件组成, _latest.文件组成.Select(f => Keep(_gmodel.文件组成.FirstOrDefault(x => x.ID == f.ID), f, o =>
            {
                o.投标文件组成内容 = f.投标文件组成内容;
                o.类型 = f.类型;
                o.ORD = f.ORD;
            })));
            Replace(_gmodel.开标信息, _latest.开标信息.Select(c => Keep(_gmodel.开标信息.FirstOrDefault(x => x.ID == c.ID), c, o =>
            {
                o.名称 = c.名称;
                o.数据类型 = c.数据类型;
            })));
            Replace(_gmodel.评审项目, _latest.评审项目.Select(r => Keep(_gmodel.评审项目.FirstOrDefault(x => x.ItemId == r.ItemId), r, o =>
            {
                o.评分项 = r.评分项;
                o.评分子项 = r.评分子项;
                // For review items, specifyPosition is taken from the platform as well.
                o.specifyPosition = r.specifyPosition;
            })));
            // Cleared because the model now matches _latest. _latest is kept, so running the
            // update again reapplies the same data.
            _gmodel.DataNeedUpdate = false;
            _slnService.CloseFullWindow();
        }

        /// <summary>
        /// If nothing matched, the platform's object goes in as it is. Otherwise the existing
        /// object is changed in place, so its other fields and any references to it survive.
        /// </summary>
        static T Keep<T>(T old, T latest, System.Action<T> update)
        {
            if (old == null) return latest;
            update(old);
            return old;
        }

        static void Replace<T>(ICollection<T> target, IEnumerable<T> items)
        {
            // ToList runs the lazy query before Clear, because the query looks up matches in
            // target itself. Clearing first would make every lookup miss and replace every object.
            var list = items.ToList();
            target.Clear();
            foreach (var item in list) target.Add(item);
        }
    }
}
