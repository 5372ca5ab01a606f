/*
 * Lets the user attach one PDF to each row of the shared list of bid-document parts held by
 * GEditorModel, and detach it again. ImportFile checks the picked file's extension, PDF content
 * and signature, then the per-row and total size caps in MB. It copies the file into the
 * solution's work directory with a "bak" copy and fills in the row's status fields. DeleteFile
 * resets those fields after a confirmation prompt and rebuilds every review item's bookmark
 * summary. The size hint properties are recomputed from the rows on every read, and HasError is
 * true while any row reports an error.
 */
using Core;
using BidderEditor.Views;
using Core.Command;
using Core.Common;
using Core.Events;
using Core.Model;
using Core.Services;
using Core.UI;
using Core.UI.Nav;
using Core.Utils;
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.IO;
using Prism.Ioc;

namespace BidderEditor.ViewModels
{
    class FileImportViewModel : Core.ViewModel.RegionViewModelBase
    {
        /// <summary>
        /// The row last acted on; ImportFile and DeleteFile set it from the command parameter
        /// before reading any of its fields.
        /// </summary>
        private Core.Model.文件组成 _selectItem;
        private GEditorModel _gmodel;
        private GConfig _gconfig;
        private SlnService _slnService;

        public Core.Model.文件组成 SelectItem 
        {
            get => _selectItem; 
            set { 
                if (Equals(_selectItem, value)) { return; }
                _selectItem = value;
                OnPropertyChanged(af.ImportFileCommand);
                OnPropertyChanged(af.SelectItem);
            }
        }
        /// <summary>
        /// The handler is attached before the first HasError pass, so later row changes keep it
        /// current. HasError ORs every row's flag, so an empty list gives false.
        /// </summary>
        FileImportViewModel(IContainerProvider containerProvider) : base(containerProvider)
        {
            _gmodel = containerProvider.Resolve<GEditorModel>();
            _gconfig = containerProvider.Resolve<GConfig>();
            _slnService = containerProvider.Resolve<SlnService>();

            投标文件组成.ItemPropertyChanged += 投标文件组成_ItemPropertyChanged;
            HasError = false;
            foreach (var v in 投标文件组成)
            {
                HasError |= v.HasError;
            }
        }
        /// <summary>
        /// Sums the rows' byte sizes on every read and formats them with FileUtil.GetFileSize;
        /// there is no backing field.
        /// </summary>
        public string FileSize
        {
            get {
                var size = 0L;
                foreach(var v in 投标文件组成)
                {
                    size += v.FileSize;
                }                
                return FileUtil.GetFileSize(size); 
                
            }
            set { 
                if (String.Equals(FileSize, value, StringComparison.Ordinal)){return;}
                OnPropertyChanged(af.FileSize); 
            }
        }
        public string MaxFileSize
        {
            // The model stores the cap in MB, so it is scaled to bytes before formatting: a cap of
            // 50 becomes 52428800 bytes.
            get { return FileUtil.GetFileSize((long)(_gmodel.MaxFileSize * 1024 * 1024)); }
            set {
                if (String.Equals(MaxFileSize, value, StringComparison.Ordinal)) { return; }
                OnPropertyChanged(af.MaxFileSize); 
            }
        }
        public string AllowFileSize
        {
            get {
                var size = 0L;
                foreach (var v in 投标文件组成)
                {
                    size += v.FileSize;
                }
                // Remaining allowance is the cap in bytes minus the summed row sizes: a 10 MB cap
                // with 4 MB of files shows 6 MB.
                return FileUtil.GetFileSize(_gmodel.MaxFileSize * 1024 * 1024 - size); 

            }
            set {
                if (String.Equals(AllowFileSize, value, StringComparison.Ordinal)) { return; }
                OnPropertyChanged(af.AllowFileSize); 
            }
        }
        /// <summary>
        /// 更新提示信息
        /// </summary>
        private void UpdateHint()
        {
            // The three size properties are computed getters, so bindings only reread them when
            // these notifications are raised.
            RaisePropertyChanged(nameof(AllowFileSize));
            RaisePropertyChanged(nameof(MaxFileSize));
            RaisePropertyChanged(nameof(FileSize));
        }
        /// <summary>
        /// Reacts only to HasError changes and recomputes from all rows rather than from the sender
        /// alone.
        /// </summary>
        private void 投标文件组成_ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            int hashcode = sender.GetHashCode();
            if (e.PropertyName.Equals("HasError"))
            {
                HasError = false;
                foreach (var v in 投标文件组成)
                {
                    HasError |= v.HasError;
                }
            }
        }
        /// <summary>
        /// The list is the model's own collection. The setter detaches the handler from the old
        /// list before swapping, so only the current list drives HasError.
        /// </summary>
        public ItemsChangeObservableCollection<Core.Model.文件组成> 投标文件组成
        {
            get
            {
                return _gmodel.文件组成;
            }
            set
            {
                if (Equals(投标文件组成, value)) { return; }
                投标文件组成.ItemPropertyChanged -= 投标文件组成_ItemPropertyChanged;
                _gmodel.文件组成 = value;
                投标文件组成.ItemPropertyChanged += 投标文件组成_ItemPropertyChanged;
                OnPropertyChanged(af.FileSize);
                OnPropertyChanged(af.AllowFileSize);
                OnPropertyChanged(af.ImportFileCommand);
                OnPropertyChanged(af.投标文件组成);
            }
        }
        /// <summary>
        /// A new command is built on each read, and it can always execute.
        /// </summary>
        public RelayCommand ImportFileCommand
        {
            get
            {
                return new RelayCommand(
                                 new RelayCommand.Action(ImportFile),
                                  () => true
                             );
            }
        }
        public RelayCommand DeleteFileCommand
        {
            get
            {
                return new RelayCommand(
                                 new RelayCommand.Action(DeleteFile),
                                  () => true
                             );
            }
        }
        private void ImportFile(object sender)
        {
            // A null parameter means no row was chosen, so the import stops before any dialog
            // opens.
            if (sender == null)
            {
                _slnService.Warning(() => { }, "请选择导入的数据行", "系统提示", "知道了");
                return;
            }
            SelectItem = sender as Core.Model.文件组成;
            OpenFileDialog openfileDialog = new OpenFileDialog();
            openfileDialog.Filter = "文件(*.pdf;)|*.pdf;";
            bool? result = openfileDialog.ShowDialog();
            if (result != true) { return; }
            string fileName = openfileDialog.FileName;
            // Upper-casing lets both ".pdf" and ".PDF" pass. Content is then checked with
            // Itext5Util.IsPDF, and files that already carry a signature are refused.
            if (Path.GetExtension(fileName).ToUpper() != ".PDF") {
                _slnService.Warning(() => { }, "请选择PDF格式文件", "系统提示", "知道了");
                return;
            }
            if (!Itext5Util.IsPDF(fileName))  {

                _slnService.Warning(() => { }, "请导入正确的PDF格式的文件！", "系统提示", "知道了");
                return;
            }
            if (Itext5Util.IsSignature(fileName))
            {

                _slnService.Warning(() => { }, "请导入未带签章的文件！", "系统提示", "知道了");
                return;
            }

            // The path is relative to the work directory. A 明标 row with content 投标函 gives
            // 投标文件组成\投标函.PDF, and any other type adds "(暗标)" before the extension.
            string dest = @"投标文件组成\" + SelectItem.投标文件组成内容 + @".PDF";
            if (!SelectItem.类型.Equals("明标")) {
                dest = @"投标文件组成\" + SelectItem.投标文件组成内容 + @"(暗标).PDF";

            }
            // The stream is opened only to read the file's length for the size checks.
            using (FileStream fsRead = File.OpenRead(openfileDialog.FileName))
            {
                long fileSize = fsRead.Length;
                var max = _gmodel.MaxFileSize;
               
                // The 投标函 row has its own cap, ToubuaohanFileSize, in place of MaxFileSize.
                if (SelectItem.投标文件组成内容.Equals("投标函")) { max = _gmodel.ToubuaohanFileSize; }
                // A cap of 20 means 20971520 bytes, so a file of 20971521 bytes is refused.
                if (fileSize > (max) * 1024 * 1024)
                {
                    _slnService.Warning(() => { }, $"您选择导入的 {SelectItem.投标文件组成内容} 文件已超过{max}MB 请导入小于{max}MB的文件！", "系统提示", "知道了");
                    return;
                }
                 
                // The new size is written first so the Sum below includes it. If the total cap is
                // exceeded, the row is set back to 0.
                SelectItem.FileSize = fileSize;
                if (投标文件组成.Sum(t => t.FileSize) > _gmodel.MaxFileSize * 1024 * 1024)
                {
                    SelectItem.FileSize = 0;
                    _slnService.Warning(() => { }, "您选择导入的总文件已超过" + _gmodel.MaxFileSize + "MB！", "系统提示", "知道了");
                    return;
                }

            }
            //导入文件到 工作目录的 投标文件组成 PDF 
            FileUtil.FileCopy(fileName, Path.Combine(_slnService.CurrentSln.WorkDir, dest));
            // The backup name appends "bak" after the extension, as in 投标函.PDFbak; DeleteFile
            // removes both files.
            FileUtil.FileCopy(Path.Combine(_slnService.CurrentSln.WorkDir, dest), Path.Combine(_slnService.CurrentSln.WorkDir, dest+"bak"));

            // The displayed size is read from the copied file. 明标 rows become "未签章", others
            // "无需签章", and ImportIsEnable is cleared until the row is deleted.
            SelectItem.文件大小 = FileUtil.GetFileSize(Path.Combine(_slnService.CurrentSln.WorkDir, dest));
            SelectItem.导入状态 = "已导入";
            SelectItem.签章状态 = SelectItem.类型.Equals("明标") ? "未签章" : "无需签章";
            SelectItem.文件后缀名 = "pdf";
            SelectItem.文件路径 = dest;
            SelectItem.文件备份 = dest+"bak";
            SelectItem.ImportIsEnable = false;
            if(SelectItem.类型.Equals("明标")){
                // 文件名称 matches the file-name part of dest, and Clear评分点 uses it as the key for
                // page lists.
                SelectItem.文件名称 = SelectItem.投标文件组成内容+ ".PDF";
            }
            else{
                SelectItem.文件名称 = SelectItem.投标文件组成内容+ "(暗标).PDF";
            }
              
            SelectItem.导入时间 = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // The row's FileSize has changed, so the total and remaining-size hints are refreshed.
            UpdateHint();
            _slnService.Success(() => { }, "导入成功!", "系统提示", "知道了");
        }
        private void DeleteFile(object sender)
        {
            try {
             
            // The null check runs before the prompt. The deletion itself is in the callback handed
            // to ConfirmWarning along with the question.
            if (sender == null)
            {
                    _slnService.Warning(() => { }, "请选择导入的数据行！", "系统提示", "知道了");
                    return;
            }
                _slnService.ConfirmWarning(()=>{
                    SelectItem = sender as Core.Model.文件组成;
                    // Both the copied file and its "bak" copy are removed, and the row's fields go
                    // back to "无", 0 and re-import enabled.
                    string fileName = Path.Combine(_slnService.CurrentSln.WorkDir, SelectItem.文件路径);
                    FileUtil.FileDelete(fileName);
                    FileUtil.FileDelete(fileName + "bak");
                    SelectItem.文件大小 = "无";
                    SelectItem.FileSize = 0;
                    SelectItem.导入状态 = "未导入";
                    SelectItem.签章状态 = "无";
                    SelectItem.文件后缀名 = "无";
                    SelectItem.文件路径 = "无";
                    SelectItem.文件备份 = "无";
                    SelectItem.ImportIsEnable = true;
                    SelectItem.文件名称 = "无";
                    SelectItem.导入时间 = "无";
                    SelectItem.签章数量 = 0;
                    // Emptying the page map drops this file's page tags, so the rebuild in
                    // Clear评分点 no longer counts them.
                    SelectItem.PageSetDictionary = new Dictionary<int, List<string>>();
                    
                    Clear评分点();                        
                       UpdateHint();
                },"文件删除后将会清除标签设置及已签章信息，是否继续？","系统提示","确定");


            }
            catch (Exception ex)
            {
                Log.Error("文件组成列表删除异常！", ex);
            }
        }
        /// <summary>
        /// Rebuilds 书签设置结果 for every review item from the page maps of all files. If file A.PDF
        /// lists the item's "评分项_评分子项" key on pages 3 and 5, the result gains "A.PDF[3,5] ". Pages of 0 or
        /// below are not shown, and a file with no positive pages adds nothing.
        /// </summary>
        private void Clear评分点()
        {
            try
            {
                foreach (var v in _gmodel.评审项目)
                {
                    // Each item's summary is rebuilt from scratch, so results from removed files
                    // do not linger.
                    v.书签设置结果 = "";
                    foreach (var s in 投标文件组成)
                    {
                        var listpage = new List<int>();
                        var flag = false;
                        foreach (var kv in s.PageSetDictionary)
                        {
                            foreach (var l in kv.Value)
                            {
                                if (l.Equals(v.评分项 + "_" + v.评分子项))
                                {
                                    listpage.Add(kv.Key);
                                }
                            }
                        }
                        // The page list is stored under the file's name even when empty, so every
                        // file has an entry on every item.
                        v.PageSetDictionary[s.文件名称] = listpage;
                        var temp = s.文件名称 + "[";
                        foreach (var item in listpage){
                            if (item > 0){
                                flag = true;
                                temp += item.ToString() + ",";
                            }
                        }
                        // Removes the trailing comma, so "A.PDF[3,5," becomes "A.PDF[3,5]".
                        temp = temp.TrimEnd(',');
                        temp += "]";
                        if (flag == true){
                            v.书签设置结果 += temp + " ";
                        }


                    }
                    // An empty result becomes "未设置", which OutlineViewModel's HasError check
                    // counts as not set.
                    if (string.IsNullOrEmpty(v.书签设置结果))//fix:设置后，文件进行清除，清除后再导出，检验输出不为空
                    {
                        v.书签设置结果 = "未设置";
                    }
                }

                                 //刷新菜单
                var GConfig = _containerProvider.Resolve<Core.Model.GConfig>();
                foreach (var v in GConfig.Menus)
                {
                    v.RefreshError();
                    if (v.HasItems == true)
                        UpdateMenus(v.Items);
                }
            }
            catch (Exception e)
            {
                // Any failure is rethrown as a plain Exception whose message carries a prefix and
                // the original message.
                throw new Exception("清除评分点失败：" + e.Message);
            }
        }

        /// <summary>
        /// Walks the menu tree depth-first, refreshing each item before its children.
        /// </summary>
        public void UpdateMenus(ObservableCollection<ItemMenu> Menus)
        {
            foreach (var item in Menus)
            {
                item.RefreshError();

                if (item.HasItems == true)
                    UpdateMenus(item.Items);
            }
        }

    }
}
