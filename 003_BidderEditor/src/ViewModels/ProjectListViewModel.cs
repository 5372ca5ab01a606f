using System;
using System.Collections.ObjectModel;
using System.Linq;
using Core.Command;
using Core.Events;
using Core.Model;
using Core.Services;
using Core.Utils;
using Prism.Events;
using Prism.Ioc;
using System.Windows;
using System.IO;

namespace BidderEditor.ViewModels
{
    public class ProjectListViewModel : NotifyModel
    {
        private GConfig _gConfig;
        private GEditorModel _gModel;
        SlnService _slnService;
        IContainerProvider _containerProvider;
        //整个标段列表
        private ObservableCollection<标段信息> _标段列表;
        private ProjectListViewModel (IContainerProvider containerProvider)
        {
            _gConfig = containerProvider.Resolve<GConfig>();
            _gModel = containerProvider.Resolve<GEditorModel>();
            _slnService = containerProvider.Resolve<SlnService>();
            _containerProvider = containerProvider;
            // At first the bound list is the model's collection itself, so changes to it show
            // until a query or reset replaces it.
            _标段列表 = _gModel.标段列表;
            RaisePropertyChanged(nameof(标段列表));
            containerProvider.Resolve<IEventAggregator>().GetEvent<DataEvent>().Subscribe(DataEventReceived);
        }
        ~ProjectListViewModel()
        {
            // The finalizer removes the DataEvent subscription; it runs only when the garbage
            // collector finalizes this object.
            _containerProvider.Resolve<IEventAggregator>().GetEvent<DataEvent>().Unsubscribe(DataEventReceived);
        }
        public ObservableCollection<标段信息> 标段列表
        {
            get { return _标段列表; }
            set
            {
                if (Equals(标段列表, value)) { return; }
                _标段列表 = value;
                RaisePropertyChanged(nameof(标段列表));
            }
        }
        private string _项目名称;
        public string 项目名称
        {
            get { return _项目名称; }
            set
            {
                if (string.Equals(_项目名称, value, StringComparison.Ordinal)) { return; }
                _项目名称 = value;
                OnPropertyChanged(af.QueryCommand);
                OnPropertyChanged(af.项目名称);
            }
        }

        private string _项目编号;
        public string 项目编号
        {
            get { return _项目编号; }
            set
            {
                if (string.Equals(_项目编号, value, StringComparison.Ordinal)) { return; }
                _项目编号 = value;
                OnPropertyChanged(af.QueryCommand);
                OnPropertyChanged(af.项目编号);
            }
        }
        /// <summary>
        /// 关闭列表dialog
        /// </summary>
        /// <param name="sender"></param>
        private void ClosePrject(object sender)
        {
            _slnService.CloseDialog();
        }

        public RelayCommand CloseCommond => new RelayCommand(ClosePrject);
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="sender"></param>
        private void QueryHandler(object sender)
        {
            // Null entries are dropped, and each non-empty filter must occur in the matching
            // field. 项目名称 is checked against 标段名称 and 项目编号 against 标段编号. With both filters empty,
            // every non-null section is kept.
            标段列表 = new ObservableCollection<标段信息>(_gModel.标段列表.Where(item =>
              {
                  if (item != null)
                  {
                      var flag = true;
                      if (!string.IsNullOrEmpty(this.项目名称))
                      {
                          flag = flag && item.标段名称.Contains(this.项目名称);
                      }
                      if (!string.IsNullOrEmpty(this.项目编号))
                      {
                          flag = flag && item.标段编号.Contains(this.项目编号);
                      }
                                    
                      return flag;

                  }
                  return false;
              }
           ));
        }

        public RelayCommand QueryCommand => new RelayCommand(QueryHandler);

        /// <summary>
        /// 重置
        /// </summary>
        /// <param name="sender"></param>
        private void ResetHandler(object sender)
        {
            // Copies every non-null section, then clears both filter texts; clearing the texts
            // does not rerun the query.
            标段列表 = new ObservableCollection<标段信息>(_gModel.标段列表.Where(item =>
            {
                if (item != null)
                    return true;
                else
                    return false;
            }
      ));
            项目名称 = "";
            项目编号 = "";
        }

        public RelayCommand ResetCommand => new RelayCommand(ResetHandler);

        /// <summary>
        /// 打开指定工程
        /// </summary>
        public RelayCommand OpenCommand
        {
            get => new RelayCommand(OpenHandler);
        }
        public string GetDrive()
        {

            // Starts with the root of SlnService.ExesRoot, and each ready fixed drive overwrites
            // it. The result is the last such drive GetDrives lists, or the exe root if there is
            // none.
            var temp=Path.GetPathRoot(SlnService.ExesRoot);
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                if (d.IsReady && d.DriveType==DriveType.Fixed) {
                    temp=d.Name;
                }
            }
            return temp;
        }
        private  void OpenHandler(Object parameter)
        {
                var _eventAggregator = _containerProvider.Resolve<IEventAggregator>();
                var sectionId = (parameter as 标段信息).ID;
                _eventAggregator.GetEvent<DataEvent>().Publish($"data://CreateSln?sectionId={sectionId}");      
        }

        private  void DataEventReceived(string obj)
        {
            // After the section list reloads, the view rebinds to the model's list and drops any
            // filter text.
            if (UrlUtil.IsUrlMatching(obj, "data://", "GetSectionListSucessed"))
            {
                        标段列表 = _gModel.标段列表;
                        RaisePropertyChanged(nameof(标段列表));
                        项目编号 = "";
                        项目名称 = "";
            }
        }
    }

}
