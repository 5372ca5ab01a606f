/*
 * Keeps one HasError flag for the bid-opening entries held on the shared GEditorModel. The flag is
 * computed when the view model is built and is recomputed whenever an entry raises a HasError
 * property change.
 */
using BidderEditor;
using Core.Events;
using Core.Model;
using Core.ViewModel;
using Core.Common;
using Prism.Events;
using Prism.Ioc;
using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace BidderEditor.ViewModels
{
    public class BidOpenInfoViewModel : RegionViewModelBase
    {
        private BidOpenInfoViewModel(IContainerProvider containerProvider) : base(containerProvider) 
        {
            _gmodel = containerProvider.Resolve<GEditorModel>();
            // The handler is attached before the first pass, so the flag stays current for every
            // later change to an entry.
            开标信息.ItemPropertyChanged += 开标信息_ItemPropertyChanged;

            HasError = false;
            foreach (开标信息 info in 开标信息)
            {
                HasError = HasError || info.HasError;
            }
        }



        private void 开标信息_ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("HasError"))
            {
                // The flag is rebuilt from every entry, not just the sender. Entries with HasError
                // false, true, false give true, and clearing one error leaves the flag set while
                // another entry still has one.
                HasError = false;
                foreach (开标信息 info in 开标信息)
                {
                    HasError = HasError || info.HasError;
                }
            }
        }

        GEditorModel _gmodel;



        public ItemsChangeObservableCollection<开标信息> 开标信息 
        {
            get 
            { 
                // No copy is kept here. Reads and writes go straight to the collection on the
                // resolved GEditorModel.
                return _gmodel.开标信息;
            }
            set
            {
                if (Equals(开标信息, value))
                {
                    return;
                }
                _gmodel.开标信息 = value;
                OnPropertyChanged(nameof(开标信息));
            }
        }

        private void initData()
        {
            

        }


        public override string Validate(string columnName)
        {

            return string.Empty;
        }
    }
}
