using Selbero.Signature.CSharp;
using Selbero.Signature.CSharp.Utils;
using Core.Events;
using Core.Model;
using Core.Security;
using Core.Services;
using Core.Utils;
using Newtonsoft.Json.Linq;
using Prism.Events;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;

namespace Security.Selbero
{
    public class SelberoEncryptor: IEncryptor
    {
        private IContainerProvider _containerProvider;
        private IEventAggregator _ea;

        public SelberoEncryptor(IContainerProvider containerProvider)
        {
            this._containerProvider = containerProvider;
            // Each instance subscribes once, so creating a second SelberoEncryptor adds a second
            // handler, and every event is then handled twice.
            this._ea = _containerProvider.Resolve<IEventAggregator>();
            this._ea.GetEvent<SecurityEvent>()
                .Subscribe(SecurityEventReceived);
        }

        /// <summary>
        /// Always true, so every event reaches the URL checks below.
        /// </summary>
        public override bool accept()
        {
            return true;
        }

        public override void SecurityEventReceived(string obj)
        {
            if (accept())
            {
                // The checks are separate ifs, not else-ifs, so each event string is tested
                // against every pattern.
                if (UrlUtil.IsUrlMatching(obj, "security://", "DecryptDigitalEnvelope"))
                {
                    AsyncUtil.RunAsync(() =>
                    {
                        var gEditorModel = Prism.Ioc.ContainerLocator.Container.Resolve<GEditorModel>();

                        try
                        {
                            string keyEnvelopeBase64 = "";
                            Dictionary<string, string> dict = UrlUtil.ParseQueryString(obj);
                            // Both keys are read with the indexer, so a missing EncryptionCertSn
                            // or DigitalEnvelope throws KeyNotFoundException, and the catch turns
                            // that into a DecryptDigitalEnvelopeFailed event.
                            var certSn = dict["EncryptionCertSn"];
                            var digitalEnvelope = dict["DigitalEnvelope"];

                            // Dispatcher.Invoke runs the dialog call on the WPF UI thread and
                            // blocks until that delegate returns, so the success event is
                            // published only after the dialog call.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                this._containerProvider.Resolve<SlnService>().AlertDialogWindow(new CertificateQrCodeView(_containerProvider, "2".ToSafeInt(), dict));
                            });
                            var event1 = $"security://DecryptDigitalEnvelopeSucessed?EncryptionKey={keyEnvelopeBase64}";
                            // Every SecurityEvent subscriber receives this string, this handler
                            // included, so it also passes through the URL checks above.
                            _ea.GetEvent<SecurityEvent>().Publish(event1);
                        }
                        catch (Exception)
                        {
                            _ea.GetEvent<SecurityEvent>().Publish("security://DecryptDigitalEnvelopeFailed");
                        }

                    });
                }
                // 获取用户加密证书
                if (UrlUtil.IsUrlMatching(obj, "security://", "GetEncryptCert"))
                {
                    Dictionary<string, string> dict = UrlUtil.ParseQueryString(obj);
                    var slnService = _containerProvider.Resolve<SlnService>();
                    var encryptionKey = string.Empty;
                    {
                        // EncryptionKey is optional and stays empty when it is absent. The whole
                        // query dictionary goes to the dialog either way.
                        if (dict.ContainsKey("EncryptionKey"))
                        {
                            encryptionKey = dict["EncryptionKey"];
                        }
                    }
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        slnService.AlertDialogWindow(new CertificateQrCodeView(_containerProvider, "1".ToSafeInt(), dict));
                    });
                }
                // 申请二维码
                if (UrlUtil.IsUrlMatching(obj, "security://", "applyQrCode"))
                {
                    Dictionary<string, string> dict = UrlUtil.ParseQueryString(obj);
                    var slnService = _containerProvider.Resolve<SlnService>();
                    var data = string.Empty;
                    var pub_key = string.Empty;
                    {
                        if (dict.ContainsKey("text"))
                        {
                            data = dict["text"];
                            // pub_key is read only when text is present, and in that case it must
                            // be present too or the indexer throws.
                            pub_key = dict["pub_key"];
                        }
                    }
                    // This call does not go through the dispatcher. qrCodeType must be in the
                    // query or the indexer throws before any dialog is created, and nothing here
                    // catches that exception.
                    slnService.AlertDialogWindow(new CertificateQrCodeView(_containerProvider, dict["qrCodeType"].ToSafeInt(), dict));

                }
                // 跳转交易页面
                if (UrlUtil.IsUrlMatching(obj, "security://", "finishTradeChannel"))
                {
                    Dictionary<string, string> dict = UrlUtil.ParseQueryString(obj);
                    var slnService = _containerProvider.Resolve<SlnService>();
                    // status must be in the query or the indexer throws.
                    var status = dict["status"].ToSafeInt();
                }
            }
        }

        private async void OauthEventReceived(string obj)
        {
        }
    }
}
