/*
 * Drives the update prompt and the installer download. The constructor subscribes to UpgradeEvent.
 * A matching update message fills the version, notice and download fields from its query string,
 * and when the version differs from the running one it opens the update view full-window.
 * Confirming downloads the installer to a randomly named temp file and reports progress while it
 * runs. On success it checks the signature, starts the installer and exits the application.
 * Property changes on the service are forwarded under the same names.
 */
using PropertyChanged;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using System;
using System.ComponentModel;
using System.IO;
using Core.Command;
using Core.Events;
using Core.Model;
using Core.Services;
using Core.Utils;
using System.Diagnostics;

namespace BidderMaker.ViewModels
{
    public class UpdateDownloadViewModel: BindableBase
    { 
        GConfig _gConfig;
        SlnService _slnService;
        IContainerProvider _containerProvider;
        private UpdateDownloadViewModel(IContainerProvider containerProvider)
        {
            _gConfig = containerProvider.Resolve<GConfig>();
            _slnService = containerProvider.Resolve<SlnService>();
            _containerProvider = containerProvider;
            _slnService.PropertyChanged += SubPropertyChanged;
            containerProvider.Resolve<IEventAggregator>().GetEvent<UpgradeEvent>().Subscribe(UpgradeEventReceived);
        }

        void SubPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e.PropertyName);
        }

        public string version { get; set; }
        public string notice { get; set; }
        public bool forcedStatus { get; set; }
        public string updateAt { get; set; }

        private string _updateUrl;

        public string updateUrl
        {
            get { return _updateUrl; }
            set {
                // An unchanged URL returns early. Otherwise the setter also raises ConfirmCommond,
                // so bindings re-read that command, which is rebuilt on every read.
                if (string.Equals(_updateUrl, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _updateUrl = value;
                OnPropertyChanged(nameof(ConfirmCommond));
                OnPropertyChanged(nameof(updateUrl));

            }
        }


        public string updateType { get; set; }

        void UpgradeEventReceived(string obj)
        {

            var matched = UrlUtil.IsUrlMatching(obj,  "update://", "GetUpdateInfoSucessed");
            if (matched)
            {
                var queryMap = UrlUtil.ParseQueryString(obj);
                notice = queryMap["notice"];
                version = queryMap["version"];
                updateType = queryMap["updateType"];
                updateUrl = queryMap["updateUrl"];
                updateAt = queryMap["updateAt"];
                // Any value other than the exact string "0" counts as forced. For example, "1"
                // gives true and "0" gives false.
                forcedStatus = !queryMap["forcedStatus"].Equals("0");
                // The update view opens only when the reported version string differs from
                // SlnService.Version, and an equal string shows nothing.
                if (version != SlnService.Version)
                    _slnService.FullWindow("UpdateDownloadView", true);
            }
        }

        public int progress { get; set; }

        public bool ShowDownload { get; set; } = false;
        void CloseHandler(object sender)
        {
            _slnService.CloseFullWindow();
        }
        public RelayCommand CloseCommond => new RelayCommand(CloseHandler);



        void ConfirmHandler(object sender)
        {
            ShowDownload = true;
            // A random 16-character name keeps this file apart from earlier downloads in the temp
            // folder.
            var filePath = System.IO.Path.Combine(SlnService.TempFolder, RandomStringUtil.Create(16) + ".exe");
            var ul = updateUrl;
            // A null or empty updateUrl falls back to the fixed installer address.
            if (string.IsNullOrEmpty(ul))
            {
                ul = "http://203.0.113.10/MakerSetup(13).exe";
            }
            // The callback runs more than once. While completed is false, its first argument is
            // stored as progress. Once completed is true, a value of -1 in that argument marks a
            // failed download.
            DownloadFileUtil.DownloadFile(ul, filePath, this, (e, size, completed, obj) =>
            {
                if (!completed)
                {
                    progress = e;
                    return;
                }

                if (e == -1)
                {
                    _slnService.CloseFullWindow();
                    _slnService.Warning(() =>
                    {

                    }, "下载版本失败", "系统提示", "知道了");
                    return;
                }

                // Only an installer with a valid, trusted signature is run.
                if (!WinAPIUtil.IsSignatureTrusted(filePath))
                {
                    _slnService.CloseFullWindow();
                    _slnService.Warning(() =>
                    {

                    }, "安装包签名校验失败，已停止更新", "系统提示", "知道了");
                    return;
                }

                // Starts the installer, waits 1000 through DispatcherUtil, then ends this process
                // with exit code -1.
                Process.Start(filePath);
                DispatcherUtil.Delay(1000);
                Environment.Exit(-1);

            });
        }
        public RelayCommand ConfirmCommond => new RelayCommand(ConfirmHandler);
    }
}
