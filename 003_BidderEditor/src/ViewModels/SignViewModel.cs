/*
 * Drives the seal-signing screen for a bid-file row (文件组成). Browser is looked up from
 * SignBrowerLocator on every access, so the button flags and the sign, batch-sign and save
 * commands act on whichever signing browser is current; the flags return false when there is none.
 * After a save, a SecurityEvent notification updates the signature status and count of the
 * matching row. The change command lets the user pick another sealing method when more than one
 * browser exists. It then closes the file, refreshes the browser-bound properties and reopens the
 * selected file.
 */
using System;
using System.IO;
using Core.Command;
using Core.Model;
using Core.Services;
using Core.UI.Pdf;
using Core.Utils;
using Core.ViewModel;
using Prism.Events;
using Prism.Ioc;

namespace BidderEditor.ViewModels
{
    public class SignViewModel : RegionViewModelBase
    {
        private SlnService _slnService;
        public ISignBrowser Browser => SignBrowerLocator.Current;
        
        private SignViewModel(IContainerProvider containerProvider) : base(containerProvider)
        {
            _slnService = containerProvider.Resolve<SlnService>();

            // The handler is subscribed only if it is not already registered, so the same delegate
            // is never added twice.
            var eventAggregator = _containerProvider.Resolve<IEventAggregator>();
            if (!eventAggregator.GetEvent<Core.Events.SecurityEvent>().Contains(SecurityEventReceived))
            {
                eventAggregator.GetEvent<Core.Events.SecurityEvent>().Subscribe(SecurityEventReceived);
            }
        }

        /// <summary>
        /// Runs when the instance is collected and removes the handler from the event, using the
        /// container provider held by the base class.
        /// </summary>
        ~SignViewModel()
        {
            IEventAggregator eventAggregator = _containerProvider.Resolve<IEventAggregator>();
            if (eventAggregator.GetEvent<Core.Events.SecurityEvent>().Contains(SecurityEventReceived))
            {
                eventAggregator.GetEvent<Core.Events.SecurityEvent>().Unsubscribe(SecurityEventReceived);
            }
        }
        private void SecurityEventReceived(string obj)
        {
            var parameters = UrlUtil.ParseQueryString(obj);
            // A "PdfSaved" notification updates the status of the row whose file was saved: the
            // selected row from the browser, another row (批量签章) from its file's signatures.
            if (UrlUtil.IsUrlMatching(obj, "security://", "PdfSaved"))
            {
                string filepath = Path.Combine(_slnService.CurrentSln.WorkDir, SelectedItem?.文件路径 ?? "");
                string targetPath = parameters["path"];
                // This is an exact, case-sensitive string comparison, so a path that differs only
                // in case or separators falls to the loop below. With no selection, filepath is
                // the working directory, and the loop handles the saved file.
                if(filepath.Equals(targetPath))
                {
                    // Status and count for the selected row come from the open browser rather than
                    // from the file on disk.
                    SelectedItem.签章状态 = Browser.HasSign() ? "已签章" : "未签章";
                    SelectedItem.签章数量 = Browser.SignCount();
                    this._slnService.Success(() =>  { }, $"签章文件已成功保存！当前印章数量：{Browser.SignCount()} 个","系统提示");
                }
                else
                {
                    foreach (var item in _containerProvider.Resolve<GEditorModel>().文件组成)
                    {
                        // Rows are matched on their full path under the working directory. Every
                        // matching row reads its status and count from the saved file.
                        if (Path.Combine(_slnService.CurrentSln.WorkDir, item.文件路径 ?? "").Equals(targetPath))
                        {
                            item.签章状态 = Itext5Util.IsSignature(targetPath) ? "已签章" : "未签章";
                            item.签章数量 = Itext5Util.SignatureCount(targetPath);
                        }
                    }
                }
            }
        }

        private 文件组成 _selectedItem;
        public 文件组成 SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(_selectedItem, value))
                {
                    return;
                }

                _selectedItem = value;
                // CanSign and ChangeCommond depend on the selection, so bindings are told to
                // re-read them.
                OnPropertyChanged(nameof(CanSign));
                OnPropertyChanged(nameof(ChangeCommond));
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        public bool CanSign
        {
            get
            {
                if (SelectedItem == null)
                {
                    return false;
                }
                // Only rows whose 类型 is exactly "明标" can be signed; with no selection the result
                // is false.
                return SelectedItem.类型.Equals("明标");
            }
        }

        public bool HaveChangeBtn
        {
            // The change button is offered only when more than one signing browser is registered.
            // No notification for this property is raised in this class.
            get => SignBrowerLocator.BrowserCount>1;
           
        }

        /// <summary>
        /// Returns false when there is no browser, and otherwise the browser's own result.
        /// </summary>
        public bool OpenFile(string path)
        {
            if (Browser != null)
            {
                return Browser.OpenFile(path);
            }
            return false;
        }

        public bool CloseFile()
        {
            if (Browser != null)
            {
                return Browser.CloseFile();
            }
            return false;
        }

        public bool NeedExternalSignBtn
        {
            get
            {
                if (Browser == null)
                {
                    return false;
                }
                return Browser.NeedExternalSignBtn();
            }
        }

        public bool NeedExternalBatchSignBtn
        {
            get
            {
                if (Browser == null)
                {
                    return false;
                }
                return Browser.NeedExternalBatchSignBtn();
            }
        }

        public bool NeedSaveBtn
        {
            get
            {
                if (Browser == null)
                {
                    return false;
                }
                return Browser.NeedSaveBtn();
            }
        }

        public RelayCommand SignCommond
        {
            get { return new RelayCommand(SignHandler); }
        }

        private void SignHandler(object sender)
        {
            // Forwards to whichever browser is current at the moment of the click.
            Browser.Sign();
        }

        public RelayCommand BatchSignCommond
        {
            get { return new RelayCommand(BatchSignHandler); }
        }

        private void BatchSignHandler(object sender)
        {
            Browser.SignAll();
        }

        public RelayCommand SaveSignCommond
        {
            get { return new RelayCommand(SaveSignHandler); }
        }

        private void SaveSignHandler(object sender)
        {
            Browser.Save();
        }


        public RelayCommand ChangeCommond
        {
            get { return new RelayCommand(ChangeHandler); }
        }

        private void ChangeHandler(object sender)
        {
            // With one browser or none there is nothing to switch to, so no picker opens.
            if (SignBrowerLocator.BrowserCount > 1)
            {
                var slnservice = _containerProvider.Resolve<SlnService>();

                var view = new SealMethodPickerView();

                // The reaction to the user's choice happens in the close handler, which also
                // closes the dialog.
                view.RequestClose += SealMethodPickerView_RequestClose;

                slnservice.AlertDialogWindow(view);
            }
        }

        /// <summary>
        /// Closing the picker closes the file in the old browser before raising the browser
        /// properties. The selected file, if any, is then reopened so that Browser and the button
        /// flags reflect the newly chosen method.
        /// </summary>
        private void SealMethodPickerView_RequestClose(bool arg1, string arg2)
        {
            CloseFile();
            var slnservice = _containerProvider.Resolve<SlnService>();
            slnservice.CloseDialog();
            RaiseChanged("Browser");
            RaiseChanged("NeedExternalSignBtn");
            RaiseChanged("NeedSaveBtn");
            RaiseChanged("NeedExternalBatchSignBtn");
            var _slnService = _containerProvider.Resolve<SlnService>();

            // With no selection, the newly chosen browser is left without an open file.
            if (SelectedItem != null)
            {
                OpenFile(Path.Combine(_slnService.CurrentSln.WorkDir, SelectedItem.文件路径 ?? ""));
            }
        }
    }
}
