/*
 * Lets the user mark which scoring points (评审项目) apply to the page of an imported bid file
 * currently shown, and writes them into that PDF as bookmarks. Inti rebuilds a two-level tree from
 * the model's review items, grouped by 评分项, and ticks the children recorded for the current page
 * in SelectItem.PageSetDictionary; it runs on every page change of the browser. The set-bookmark
 * command rewrites the "评分点" bookmarks of the current page and stores the ticked keys (评分项 + "_" +
 * 评分子项) for that page. The close command folds these per-page records from all imported files into
 * a per-item page summary, refreshes the menus and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Core.Command;
using Core.Common;
using Core.Model;
using Core.Services;
using Core.UI.Pdf;
using Core.Utils;
using Prism.Ioc;

namespace BidderEditor.ViewModels
{
    public class SettingOutlineViewModel : NotifyModel
    {
        private GEditorModel _gmodel;
        internal SlnService _slnService;
        protected IContainerProvider _containerProvider;
        
        /// <summary>
        /// The file whose pages are being marked. Inti, DoSetBookMark and the seal check
        /// dereference it without a null check, so it has to be set before the browser raises a
        /// page change or a command runs.
        /// </summary>
        private 文件组成 _selectItem;
        public 文件组成 SelectItem
        {
            get => _selectItem;
            set
            {
                if (Equals(_selectItem, value))
                {
                    return;
                }

                _selectItem = value;
                OnPropertyChanged(nameof(SetBookMarkCommond));
                OnPropertyChanged(nameof(SelectItem));
            }
        }

        /// <summary>
        /// Read straight from the browser and never cached, so it reflects the page shown at the
        /// moment of the call.
        /// </summary>
        public int CurrentPage
        {
            get { return Browser.Page; }
        }  
        /// <summary>
        /// Tree shown to the user: group nodes built by Inti, each holding the model's own 评审项目
        /// objects as children.
        /// </summary>
        ObservableCollection<评审项目> _评审点设置 = new ObservableCollection<评审项目>();
        public ObservableCollection<评审项目> 评审点设置
        {
            get => _评审点设置;
            set
            {
                if (Equals(_评审点设置, value))
                {
                    return;
                }

                _评审点设置 = value;
                OnPropertyChanged(nameof(SetBookMarkCommond));
                OnPropertyChanged(nameof(CloseCommond));
                OnPropertyChanged(nameof(评审点设置));
            }
        }
        
        List<评审项目> _g评审项目 = new List<评审项目>();
        private List<评审项目> g评审项目
        {
            get => _g评审项目;
            set
            {
                if (Equals(_g评审项目, value))
                {
                    return;
                }
                _g评审项目 = value;
                OnPropertyChanged(nameof(g评审项目));
            }
        }

        /// <summary>
        /// Inti resets this to false, and nothing in this class sets it to true.
        /// </summary>
        private bool _setEnable = false;

        public bool SetEnable
        {
            get => _setEnable;
            set
            {
                if (_setEnable == value)
                {
                    return;
                }
                _setEnable = value;
                OnPropertyChanged(nameof(SetEnable));
            }
        }

        /// <summary>
        /// Created before the constructor body runs. The constructor attaches the page handler to
        /// this first instance, so assigning a different Browser later leaves the handler on the
        /// first one.
        /// </summary>
        private PdfBrowser _pdfbrowser = new BidderEditor.Views.Widget.OutlinePdfView();
        public SettingOutlineViewModel(Prism.Ioc.IContainerProvider containerProvider,GEditorModel gModel, SlnService slnService)
        {
            _gmodel = gModel;
            _slnService = slnService;
            _containerProvider = containerProvider;
            // Every page change rebuilds the tree, so the ticks follow the page now shown.
            Browser.sumatraPDFControl.PageChanged += SumatraPDFControl_PageChanged;
        }

        private void SumatraPDFControl_PageChanged(object sender, SumatraPDF.SumatraPDFControl.PageChangedEventArgs e)
        {
            Inti();
        }

        public void Inti()
        {
            // Group numbering starts at 1. For example, group A with sub-items y and x, and group
            // B with z, give IDs 1, 1.1 for x, 1.2 for y, 2, and 2.1 for z.
            var index1 = 1;
            评审点设置.Clear();
            // GroupBy keeps groups in the order their first item appears in _gmodel.评审项目; only the
            // children inside each group are sorted.
            var group = _gmodel.评审项目.GroupBy(x => x.评分项);
            foreach (var item in group)
            {
                var index2 = 1;
                // A fresh group node per call keeps children from piling up across rebuilds. The
                // node carries the group key as both 评分项 and 评分子项.
                var disitem = new 评审项目() { ID = index1.ToString(), 评分项 = item.Key, 评分子项 = item.Key };
                var list = item.OrderBy(x => x.评分子项);
                foreach (var item2 in list)
                {
                    // ID and IsCheck are written onto the model's own objects, so each rebuild
                    // overwrites these values in _gmodel as well.
                    item2.ID = string.Format("{0}.{1}", index1, index2);
                    item2.IsCheck = false;
                    // A page with no entry leaves every child unticked. A page with an entry ticks
                    // each child whose key, 评分项 + "_" + 评分子项, appears in that page's list.
                    if (SelectItem.PageSetDictionary.ContainsKey(CurrentPage))
                    {
                        foreach (var item3 in SelectItem.PageSetDictionary[CurrentPage])
                        {
                            if (item3.Equals(item2.评分项 + "_" + item2.评分子项))
                            {
                                item2.IsCheck = true;
                            }
                        }
                    }
                    disitem.Children.Add(item2);
                    index2++;
                }
                评审点设置.Add(disitem);
                index1++;
            }
            SetEnable = false;
            // The collection was cleared and refilled in place, so this extra notification
            // announces the property as a whole once filling is done.
            this.RaisePropertyChanged("评审点设置");
        }

        public PdfBrowser Browser
        {
            get => _pdfbrowser;
            set
            {
                if (Equals(_pdfbrowser, value))
                {
                    return;
                }

                _pdfbrowser = value;
                OnPropertyChanged(nameof(CurrentPage));
                OnPropertyChanged(nameof(SetBookMarkCommond));
                OnPropertyChanged(nameof(Browser));
            }
        }

        /// <summary>
        /// Rebuilt from _gmodel.文件组成 on every read, keeping only entries whose 导入状态 is "已导入". The
        /// setter stores nothing and only raises notifications.
        /// </summary>
        public ItemsChangeObservableCollection<文件组成> 投标文件组成
        {
            get =>  new ItemsChangeObservableCollection<文件组成>(_gmodel.文件组成.Where(item =>
            {
                if(item is 文件组成 topCata)
                {
                    var valid = false;
                    if (topCata.导入状态.Equals("已导入"))
                    {
                        valid = true;
                    }
                    return valid;
                }
                return false;
            }));
            set
            {
                if (Equals(投标文件组成, value))
                {
                    return;
                }

                OnPropertyChanged(nameof(CloseCommond));
                OnPropertyChanged(nameof(投标文件组成));
            }
        }
        private void DoSetBookMark()
        {
            try
            {
                List<string> page评分点 = new List<string>();
                // With no selection, Path.Combine with an empty string yields the working
                // directory itself.
                string filepath = Path.Combine(_slnService.CurrentSln.WorkDir, SelectItem?.文件路径 ?? "");
                // Existing "评分点" bookmarks on this page are cleared before the ticked points are
                // added one by one, each titled with its 评分子项, so points unticked since the last
                // save are dropped.
                PdfUtil.RemoveBookMark(filepath, "评分点", CurrentPage);
                foreach (var item1 in 评审点设置)
                {
                    foreach (var item in item1.Children)
                    {
                        if (item.IsCheck)
                        {
                            page评分点.Add(item.评分项 + "_" + item.评分子项);
                            PdfUtil.AddBookMark(filepath, "评分点", item.评分子项, CurrentPage);
                        }
                    }
                }
                // The page's record is replaced rather than merged, so it holds exactly the ticked
                // keys, possibly none. A page number of 0 or below changes the PDF but not the
                // record.
                if(CurrentPage > 0)
                {
                    SelectItem.PageSetDictionary[CurrentPage] = page评分点;
                }
                var _e = _containerProvider.Resolve<GEditorModel>();
                var _g = _containerProvider.Resolve<GConfig>();
                // Each menu entry, and through UpdateMenus each of its descendants, re-evaluates
                // its error state against the new marks.
                foreach (var item4 in _g.Menus)
                {
                    item4.RefreshError();
                    if (item4.HasItems)
                    {
                        UpdateMenus(item4.Items);
                    }
                }
                // The success callback reloads the browser so the new bookmarks show, then
                // rebuilds the tree from the updated record.
                this._slnService.Success(() =>
                {
                    this.Browser.Reload(false);
                    this.Inti();
                }, "当前页评分点已设置成功，请您继续浏览", "系统提示");
                
            }
            catch (Exception ex)
            {
                // Any exception from the steps above, including one caused by a missing
                // SelectItem, is logged, and a warning quoting its message is shown.
                Log.Error("分点设置异常：", ex);
                this._slnService.Warning(() => { }, "当前页评分点设置失败：" + ex.Message, "系统提示");
            }

        }

        /// <summary>
        /// Depth-first walk: each item refreshes its error state before its own children are
        /// visited.
        /// </summary>
        public void UpdateMenus(ObservableCollection<Core.UI.Nav.ItemMenu> Menus)
        {
            foreach (var item2 in Menus)
            {
                item2.RefreshError();
                if (item2.HasItems)
                {
                    UpdateMenus(item2.Items);
                }
            }
        }
        private void SetBookMarkHandler(object sender)
        {
            try
            {
                // Setting bookmarks on a signed file first restores the unsigned copy kept at path
                // + "bak", then resets the seal status and count. The restore happens only if the
                // user confirms the warning.
                if(SelectItem.签章状态.Equals("已签章"))
                {
                    this._slnService.ConfirmWarning(() =>
                    {
                        string filepath2 = Path.Combine(_slnService.CurrentSln.WorkDir, SelectItem.文件路径);
                        if (File.Exists(filepath2))
                        {
                            // The copy overwrites the signed file; if the "bak" copy is absent it
                            // throws, and the signed file and its status stay as they were.
                            File.Copy(filepath2+"bak", filepath2, true);
                            this.Browser.Reload(false);
                        }
                        // These lines run even when the file does not exist and no copy happens,
                        // so the status is still reset and bookmarking proceeds on the same path.
                        SelectItem.签章状态 = "未签章";
                        SelectItem.签章数量 = 0;
                        DoSetBookMark();

                    }, "当前文件已经签章，设置书签的操作，会删除您已签章的信息，在生成标书前，需要您重新对此文件签章", "系统提示");
                }
                else
                {
                    DoSetBookMark();
                }
            }
            catch (Exception ex)
            {
                Log.Error("书签确定设置异常:", ex);
            }
        }


        /// <summary>
        /// Returns a new command on each read. Raising this property's notification makes bindings
        /// fetch a fresh instance.
        /// </summary>
        public RelayCommand SetBookMarkCommond
        {
            get { return new RelayCommand(SetBookMarkHandler); }
        }

        private void CloseHandler(object sender)
        {
            try
            {
                // For each review child, every imported file's page records are scanned for the
                // child's key. The matching pages are stored per file name in the child's own
                // PageSetDictionary.
                foreach (var item in 评审点设置)
                {
                    foreach (var item1 in item.Children)
                    {
                        item1.书签设置结果 = string.Empty;
                        // The filtered file list is rebuilt on each pass of this loop, because the
                        // property builds a new collection on every read.
                        foreach (var item2 in 投标文件组成)
                        {
                            List<int> TemP = new List<int>();
                            bool valid = false;
                            foreach (var item3 in item2.PageSetDictionary)
                            {
                                foreach (var item4 in item3.Value)
                                {
                                    if (item4.Equals(item1.评分项 + "_"+ item1.评分子项))
                                    {
                                        TemP.Add(item3.Key);
                                    }
                                }
                            }
                            // The list is stored even when empty, and it may hold pages of 0 or
                            // below, which the summary text leaves out.
                            item1.PageSetDictionary[item2.文件名称] = TemP;
                            // The text takes the form name[p,p]. For example, a file "技术标" with
                            // pages 3 and 5 gives "技术标[3,5] " with a trailing space. Pages appear
                            // in dictionary order, and a file is appended only if it has a
                            // positive page.
                            var Temp = item2.文件名称 + "[";
                            foreach (int item3 in TemP)
                            {
                                if (item3 > 0)
                                {
                                    valid = true; 
                                    Temp = Temp + item3.ToString() + ",";
                                }
                            }
                            Temp = Temp.TrimEnd(",", StringComparison.Ordinal);
                            Temp += "]";
                            if (valid)
                            {
                                item1.书签设置结果 = item1.书签设置结果 + Temp + " ";
                            }
                        }
                        // An item with no positive page in any imported file is labelled "未设置".
                        if (string.IsNullOrEmpty(item1.书签设置结果))
                        {
                            item1.书签设置结果 = "未设置";
                        }
                    }
                }
               
                var _g = _containerProvider.Resolve<GConfig>();

                // Menus are refreshed after the summaries are written, so their error state sees
                // the new results. The window closes only if nothing above threw.
                UpdateMenus(_g.Menus);
                _slnService.CloseFullWindow();
            }
            catch (Exception ex)
            {
                Log.Error("关闭设置异常：" + ex.Message);
                _slnService.Warning(() => { }, "书签汇总失败：" + ex.Message, "系统提示");
            }
        }

        public RelayCommand CloseCommond
        {
            get { return new RelayCommand(CloseHandler); }
        }

       
    }
}
