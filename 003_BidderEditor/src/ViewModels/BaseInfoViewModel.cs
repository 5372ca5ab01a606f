/*
 * Binds four text fields to two sub-objects of the container-resolved GEditorModel, 标段信息 and
 * 投标单位信息. Getters read straight from the model and setters write through to it, so the model stays
 * the only store of these values. Change notifications from both sub-objects are raised again here
 * under the same property names, so the view also refreshes when other code edits the model.
 */
using Core.Model;
using Core.ViewModel;
using Prism.Ioc;
using System;

namespace BidderEditor.ViewModels
{
    public class BaseInfoViewModel : RegionViewModelBase
    {
        private GEditorModel _gmodel;

        private BaseInfoViewModel(IContainerProvider containerProvider) : base(containerProvider)
        {
            _gmodel = containerProvider.Resolve<GEditorModel>();

            _gmodel.标段信息.PropertyChanged += sub_PropertyChanged;
            _gmodel.投标单位信息.PropertyChanged += sub_PropertyChanged;
        }

        /// <summary>
        /// Passes the event's property name on unchanged. This works because the four properties
        /// below have the same names as the model properties they wrap.
        /// </summary>
        private void sub_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e.PropertyName);
        }

        public string 标段名称
        {
            get => _gmodel.标段信息.标段名称;
            set
            {
                // The comparison is ordinal, so a value that differs only in case still writes
                // through and raises a notification.
                if (string.Equals(标段名称, value, StringComparison.Ordinal)) return;
                _gmodel.标段信息.标段名称 = value;
                OnPropertyChanged(nameof(标段名称));
            }
        }

        public string 标段编号
        {
            get => _gmodel.标段信息.标段编号;
            set
            {
                if (string.Equals(标段编号, value, StringComparison.Ordinal)) return;
                _gmodel.标段信息.标段编号 = value;
                OnPropertyChanged(nameof(标段编号));
            }
        }

        public string 单位名称
        {
            get => _gmodel.投标单位信息.单位名称;
            set
            {
                if (string.Equals(单位名称, value, StringComparison.Ordinal)) return;
                _gmodel.投标单位信息.单位名称 = value;
                OnPropertyChanged(nameof(单位名称));
            }
        }

        public string 信用代码
        {
            get => _gmodel.投标单位信息.信用代码;
            set
            {
                if (string.Equals(信用代码, value, StringComparison.Ordinal)) return;
                _gmodel.投标单位信息.信用代码 = value;
                OnPropertyChanged(nameof(信用代码));
            }
        }
    }
}
