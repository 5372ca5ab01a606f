/*
 * Shows the shared model's review items (评审项目) as a two-level tree grouped by 评分项. It also tracks
 * whether any item that needs a position still has no bookmark. Init rebuilds the tree whenever
 * the model's list changes. The tree's children are the model's own objects, so edits made through
 * either view land on the same items. SetBookMarkHandler opens the bookmark settings window only
 * after at least one file is imported, and renumbers item IDs once the dialog reports success.
 */
using Core.Command;
using Core.Common;
using Core.Model;
using Prism.Ioc;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Core.Services;
using BidderEditor.Views;

namespace BidderEditor.ViewModels
{
    public class OutlineViewModel : Core.ViewModel.RegionViewModelBase
    {
        IContainerProvider _containerProvider;
        SlnService _slnService;
        GEditorModel gModel;
        public OutlineViewModel(IContainerProvider containerProvider) : base(containerProvider)
        {
            _containerProvider = containerProvider;
            gModel = _containerProvider.Resolve<GEditorModel>();
            _slnService= containerProvider.Resolve<SlnService>();
            // The constructor does not call Init, so the tree is filled only when the model's list
            // changes or Init is called.
            g评审项.CollectionChanged += G评审项_CollectionChanged;
            // Bookmarks are set on the model's items, the tree's children; Init replaces the tree
            // but keeps the model's list, so the handler stays on the list.
            g评审项.ItemPropertyChanged += 评审项_ItemPropertyChanged;
            // File row changes only re-announce HasError; its value is not recomputed here.
            文件组成.ItemPropertyChanged += 文件组成_ItemPropertyChanged;
            

            HasError = false;
            foreach (var v in g评审项)
            {
                // HasError is true when any item with specifyPosition set has an empty or "未设置"
                // bookmark result. Items without specifyPosition never count.
                HasError |= ((string.IsNullOrEmpty(v.书签设置结果) || v.书签设置结果.Equals("未设置"))&&v.specifyPosition==true);
            }
        }

        private void G评审项_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Init();
        }
        private void 文件组成_ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(HasError));
        }
        private void 评审项_ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            // Only bookmark-result changes can alter HasError, so other property changes are
            // ignored.
            if (e.PropertyName.Equals("书签设置结果"))
            {
                HasError = false;
                foreach (var v in g评审项)
                {
                    HasError |= ((string.IsNullOrEmpty(v.书签设置结果) || v.书签设置结果.Equals("未设置")) && v.specifyPosition==true);
                }
            }
        }
        bool isShowGetBookMark = false;
        public bool IsShowGetBookMark
        {
            get => isShowGetBookMark; set
            {
                if (isShowGetBookMark == value) { return; }
                isShowGetBookMark = value;
                OnPropertyChanged(af.IsShowGetBookMark);
            }
        }
        public ItemsChangeObservableCollection<Core.Model.文件组成> 文件组成
        {
            get {
                return gModel.文件组成;
            }
            set {
                if (Equals(gModel.文件组成, value)) { return;}
                gModel.文件组成 = value;
                OnPropertyChanged(af.文件组成);
            }
        }
        /// <summary>
        /// The tree root, separate from g评审项: Init fills it with group parents whose children are
        /// model items.
        /// </summary>
        ItemsChangeObservableCollection<Core.Model.评审项目> _评审项 = new ItemsChangeObservableCollection<Core.Model.评审项目>();
        public ItemsChangeObservableCollection<Core.Model.评审项目> 评审项 { 
                get => _评审项; 
                set { 
                    if (Equals(_评审项, value)) { return; }
                    _评审项 = value;
                    OnPropertyChanged(af.评审项);
                }
            }
        public ItemsChangeObservableCollection<Core.Model.评审项目> g评审项
        {
            get { return gModel.评审项目; }
            set {
                if (Equals(gModel.评审项目, value)) { return; }
                gModel.评审项目 = value;
                OnPropertyChanged(af.g评审项);
            }           
        }
        public void Init()
        {
            // A new collection each call replaces the old tree and notifies the view through the
            // setter.
            评审项 = new ItemsChangeObservableCollection<Core.Model.评审项目>();
            var index = 1;
            //评审项分组
            foreach (var judge in from x in gModel.评审项目 group x by x.评分项 into g select g)
            {
                var order = 1;
                var item = new Core.Model.评审项目()
                {
                    ID = index.ToString(),
                    评分项 = judge.Key,
                    评分子项 = judge.Key,
                    Group = true,
                    书签设置结果 = "",
                    书签设置显示 = "",
                };
                //添加父节点
                评审项.Add(item);
                //添加子节点
                foreach (var judgesub in from x in judge orderby x.评分子项 select x)
                {
                    // Children are sorted by 评分子项 before being added under their parent.
                    item.Children.Add(judgesub);                  
                    order++;
                }
                index++;
            }
        }
        private void GetBookMarkHandler(object sender)
        {
        }
        /// <summary>
        ///书签获取
        /// </summary>
        public RelayCommand GetBookMarkCommond => new RelayCommand(GetBookMarkHandler);
        /// <summary>
        ///书签设置
        /// </summary>
        public RelayCommand SetBookMarkCommond => new RelayCommand(SetBookMarkHandler);
        private void SetBookMarkHandler(object sender)
        {
            // Bookmark setting needs at least one row whose 导入状态 is "已导入".
            if (gModel.文件组成.Any(x => x.导入状态 == "已导入"))
            {
                SettingOutlineView outline = _containerProvider.Resolve<SettingOutlineView>();
                _slnService.FullWindow(outline,false);
                if (_slnService.ShowDialog == true)
                {
                    var index = 1;
                    //评审项分组
                    foreach (var judge in from x in gModel.评审项目 group x by x.评分项 into g select g)
                    {
                        var order = 1;
                        var item = new Core.Model.评审项目()
                        {
                            ID = index.ToString(),
                            评分项 = judge.Key,
                            评分子项 = judge.Key,
                        };
                        //修改ID
                        foreach (var judgesub in judge)
                        {
                            // IDs follow the list's own order within each group, not Init's 评分子项
                            // sort: the third item of the second group gets "2.3".
                            judgesub.ID = $"{index}.{order}";
                            order++;
                        }
                        index++;
                    }
                }
            }
            else
            {
                _slnService.Warning(() => { }, "请先完成文件导入！", "系统提示", "知道了");
            }
        }
    }
}
