/*
 * Drives a dialog that shows a QR code for a phone to scan, waits for the scan status, and reports
 * the outcome as SecurityEvent messages. The constructor sets the title and hints from the code
 * type and starts QrCode. Type 1 reads the scanner's certificates and publishes an SM2 digital
 * envelope of the supplied EncryptionKey. Type 2 uploads a stored envelope and publishes the key
 * the service returns. Expiry, rejected certificates and exceptions turn ShowRefresh on, and
 * RefreshCommand reruns QrCode with the stored qrCodeType and param; the close and mock commands
 * publish cancel or token messages and close windows through SlnService.
 */
using Selbero;
using Core;
using Core.Command;
using Core.Events;
using Core.Model;
using Core.Services;
using Core.UI.Pdf;
using Core.Utils;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using Security.Selbero.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Security.Selbero
{
    public class CertificateQrCodeViewModel : BindableBase
    {
        private IContainerProvider _containerProvider;
        private SlnService _slnService;
        private GEditorModel _gEditorModel;
        private int _qrCodeType;
        private Dictionary<string, string> _param;
        private string _title;
        private string _hints;
        private ImageSource imageSource;
        /// <summary>
        /// Loaded from a pack resource when the view model is created. QrCode's catch block draws
        /// this logo into the fallback QR image.
        /// </summary>
        private BitmapImage _logo = new BitmapImage(new Uri("pack://application:,,,/Security.Selbero;component/Images/qr_logo.png"));

        /// <summary>
        /// Code types 0, 1 and 2 each set a title and a hint; any other value leaves both null. The
        /// qrCodeType and param setters also raise change notices for RefreshCommand.
        /// </summary>
        public CertificateQrCodeViewModel(IContainerProvider containerProvider, int qrCodeType, Dictionary<string, string> param)
        {
            _containerProvider = containerProvider;
            _slnService = containerProvider.Resolve<SlnService>();
            _gEditorModel = containerProvider.Resolve<GEditorModel>();
            this.qrCodeType = qrCodeType;
            this.param = param;
            if (qrCodeType == 0)
            {
                Title = "在线打开标书文件";
                Hints = "请使用 招标代理项目负责人 扫码查看！";
            }
            else if (qrCodeType == 1)
            {
                Title = "加密文件";
                Hints = "互联互通APP扫描下方二维码加密并生成投标文件！";
            }
            else if (qrCodeType == 2)
            {
                Title = "解密文件";
                Hints = "请使用互联互通APP扫描下方二维码解密投标文件！";
            }
            // QrCode runs until its first await, and then the constructor returns without waiting
            // for it. Its bool result is never read, and exceptions inside it are handled by its
            // own catch block.
            QrCode(qrCodeType, param).GetAwaiter();
        }

        public int qrCodeType
        {
            get { return _qrCodeType; }
            set
            {
                if (_qrCodeType == value)
                    return;
                _qrCodeType = value;
                // This notice makes bindings read RefreshCommand again; its getter builds a new
                // RelayCommand on each read. RefreshHandler reads this value at the time it runs.
                RaisePropertyChanged(nameof(RefreshCommand));
                RaisePropertyChanged(nameof(qrCodeType));
            }
        }
        public Dictionary<string, string> param
        {
            get { return _param; }
            set
            {
                // Equals compares references here, so a different dictionary with the same entries
                // is still stored and raises both notices.
                if (Equals(_param, value))
                    return;
                _param = value;
                RaisePropertyChanged(nameof(RefreshCommand));
                RaisePropertyChanged(nameof(param));
            }
        }
        public bool IsDebug
        {
            get
            {
                return false;
            }
        }
        public string Title
        {
            get { return _title; }
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                    return;
                _title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }
        public string Hints
        {
            get { return _hints; }
            set
            {
                if (string.Equals(_hints, value, StringComparison.Ordinal))
                    return;
                _hints = value;
                RaisePropertyChanged(nameof(Hints));
            }
        }
        public ImageSource ImageSource
        {
            get { return imageSource; }
            set
            {
                if (Equals(imageSource, value))
                    return;
                imageSource = value;
                RaisePropertyChanged(nameof(ImageSource));
            }
        }
        public BitmapImage logo
        {
            get { return _logo; }
            set
            {
                if (Equals(_logo, value))
                    return;
                _logo = value;
                RaisePropertyChanged(nameof(logo));
            }
        }
        private DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// 加密证书二维码
        /// </summary>
        /// <param name="qrCodeType"></param>
        /// <param name="paramDict"></param>
        /// <returns></returns>
        public async Task<bool> QrCode(int qrCodeType, Dictionary<string, string> paramDict)
        {
            // A client is resolved on each call, and the same instance is cancelled on expiry,
            // rejection or failure. QrCode returns false when the type is neither 1 nor 2, when
            // the generate call returns null, or on any caught exception, so type 0 never shows an
            // image.
            var client = _containerProvider.Resolve<SelberoClient>();
            try
            {
                if (qrCodeType == 1)
                {
                    var resp = await client.GenerateMessageEncryptQRCodeAsync("messageEncrypt", "generateMessageEncryptQRCode");
                    if (resp != null)
                    {
                        var _ea = _containerProvider.Resolve<IEventAggregator>();

                        // The service returns the QR image as Base64; it is decoded to a bitmap
                        // and converted to a BitmapImage that the view can bind to.
                        ImageSource = Core.Utils.BitmapUtil.ToBitmapImage(Core.Utils.QrUtil.DecodeBitmapFromBase64(resp.Data.QrCodeImageBase64));

                        // Awaits the scan status for this Tid, passing 5 through to the client.
                        // Only "02", "03" and "04" are handled; any other status skips every
                        // branch and returns true, and the image stays on screen.
                        var respx = await client.QueryEncryptQRCodeStatusAsync(
                            resp.Data.Tid,
                            5,
                            "messageEncrypt",
                            "queryQRCodeScannedStatus"
                        );
                        // For "02" the code shows a warning with an empty callback, cancels the
                        // client, offers a refresh and returns false.
                        if (respx.Data.ScannedStatus.Equals("02"))
                        {
                            _slnService.Warning(() =>
                            {

                            }, "二维码过期，请重新扫码!", "系统提示");
                            client.Cancel();
                            ShowRefresh = true;
                            return false;
                        }
                        else if (respx.Data.ScannedStatus.Equals("03"))
                        {
                            var message = string.Empty;
                            var getUserEncryptCertResp = await client.GetUserEncryptCertAsync(resp.Data.Tid, "messageEncrypt", "getUserEncryptionCert");
                            // The envelope is built before the user-type check, so a certificate
                            // that fails to load throws here and goes to the catch block even for
                            // a user who would be rejected later. A missing EncryptionKey entry
                            // throws KeyNotFoundException, which also goes to the catch block.
                            var DigitalEnvelope = SM2Utils.EnvelopData(CertUtils.LoadCertificate2(getUserEncryptCertResp.Data.EncryptionCert), paramDict["EncryptionKey"]);
                            var EncryptCert = getUserEncryptCertResp.Data.EncryptionCert;
                            var SignCert = getUserEncryptCertResp.Data.SignatureCert;
                            var SignPubKey = "";
                            var EncryptPubKey = "";
                            var SignSerialNum = getUserEncryptCertResp.Data.SignatureCertSn;
                            var EncryptSerialNum = getUserEncryptCertResp.Data.EncryptionCertSn;
                            // "00" maps to SM2 and every other value maps to RSA. The decrypt
                            // branch maps the other way: SM2 becomes "00" and anything else
                            // becomes "01".
                            var CertAlgorithmType = getUserEncryptCertResp.Data.PublicKeyAlgorithm.Equals("00") ? "SM2" : "RSA";
                            var CaOrgCode = getUserEncryptCertResp.Data.CaOrgCode;
                            var OrgCode = getUserEncryptCertResp.Data.OrgCode;
                            var IdCardHash = getUserEncryptCertResp.Data.IdCardHash;
                            var UserType = getUserEncryptCertResp.Data.EncryptionUserType;
                            // Only user type "02" can continue. When the setting
                            // encryptionOrgCheck (default "1") equals "1", OrgName must match the
                            // bidding unit's name exactly, character for character.
                            if (getUserEncryptCertResp.Data.EncryptionUserType == "02")
                            {
                                if (Core.UI.Pdf.RegionCofigLocator.Get("encryptionOrgCheck", "1").Equals("1"))
                                {
                                    if (getUserEncryptCertResp.Data.OrgName.Equals(_gEditorModel.投标单位信息.单位名称) == false)
                                    {
                                        _slnService.Warning(() =>
                                        {
                                        }, "加密证书与投标企业不一致!", "系统提示");
                                        client.Cancel();
                                        ShowRefresh = true;
                                        return false;
                                    }
                                }
                            }
                            else
                            {
                                _slnService.Warning(() =>
                                {

                                }, "请使用企业证书加密!", "系统提示");
                                client.Cancel();
                                ShowRefresh = true;
                                return false;
                            }
                            // The dialog closes before the message is published. The message
                            // carries twelve query fields in the order of the format arguments,
                            // and SignPubKey and EncryptPubKey are always empty.
                            _slnService.CloseDialog();
                            message = string.Format("security://GetEncryptCertSucessed?EncryptCert={0}&SignCert={1}&SignPubKey={2}&EncryptPubKey={3}&SignSerialNum={4}&EncryptSerialNum={5}&CertAlgorithmType={6}&DigitalEnvelope={7}&CaOrgCode={8}&OrgCode={9}&IdCardHash={10}&UserType={11}", EncryptCert, SignCert, SignPubKey, EncryptPubKey, SignSerialNum, EncryptSerialNum, CertAlgorithmType, DigitalEnvelope, CaOrgCode, OrgCode, IdCardHash, UserType);
                            _ea.GetEvent<SecurityEvent>().Publish(message);
                        }
                        else if (respx.Data.ScannedStatus.Equals("04"))
                        {
                            _slnService.Warning(() =>
                            {
                                _ea.GetEvent<SecurityEvent>().Publish("security://Error");
                            }, "授权未成功，请重新扫码！", "系统提示");
                            ShowRefresh = true;
                        }
                        return true;
                    }
                    else { return false; }
                }
                else if (qrCodeType == 2)
                {
                    // paramDict must contain UserType, OrgCode and IdCardHash; a missing key
                    // throws KeyNotFoundException into the catch block.
                    var resp = await client.GenerateMessageDecryptQRCodeAsync(
                        paramDict["UserType"],
                        paramDict["OrgCode"],
                        paramDict["IdCardHash"],
                        "messageDecrypt",
                        "generateMessageDecryptQRCode"
                    );
                    if (resp != null)
                    {
                        var _ea = _containerProvider.Resolve<IEventAggregator>();

                        ImageSource = Core.Utils.BitmapUtil.ToBitmapImage(Core.Utils.QrUtil.DecodeBitmapFromBase64(resp.Data.QrCodeImageBase64));

                        var respx = await client.QueryDecryptQRCodeStatusAsync(
                             resp.Data.Tid,
                             5,
                             "messageDecrypt",
                             "queryQRCodeScannedStatus"
                        );
                        if (respx.Data.ScannedStatus.Equals("02"))
                        {
                            _slnService.Warning(() =>
                            {

                            }, "二维码过期，请重新扫码!", "系统提示");
                            client.Cancel();
                            ShowRefresh = true;
                            return false;
                        }
                        else if (respx.Data.ScannedStatus.Equals("03"))
                        {
                            var getDecryptUserInfo = await client.GetDecryptUserInfoAsync(
                                 resp.Data.Tid,
                                  "messageDecrypt",
                                 "getDecryptUserInfo"
                            );
                            // Uploads the stored envelope under a fresh GUID, using the access
                            // token from the user info. The keys CaOrgCode, DigitalEnvelope and
                            // CertAlgorithmType share names with fields of the type 1 success
                            // message.
                            await client.UploadEncryptKeyEnvelopeAsync(
                                resp.Data.Tid,
                                getDecryptUserInfo.Data.AccessToken,
                                Guid.NewGuid().ToString(),
                                paramDict["CaOrgCode"],
                                paramDict["EncryptionCertSn"],
                                paramDict["DigitalEnvelope"],
                                (paramDict["CertAlgorithmType"].Equals("SM2") ? "00" : "01"),
                                "messageDecrypt",
                                "uploadEncryptedKeyDataEnvelope"
                            );
                            var getDecryptedData = await client.GetDecryptedMessageAsync(
                                resp.Data.Tid,
                                 5,
                                "messageDecrypt",
                                "getDecryptedData"
                            );
                            if (getDecryptedData.Data[0].DecryptStatus == "0")
                            {
                                var EncryptionKey = getDecryptedData.Data[0].DecryptedKey;
                                _slnService.CloseDialog();
                                var message = string.Format("security://DecryptDigitalEnvelopeSucessed?EncryptionKey={0}", EncryptionKey);
                                _ea.GetEvent<SecurityEvent>().Publish(message);
                            }
                            else
                            {
                                _slnService.Warning(() =>
                                {
                                    _ea.GetEvent<SecurityEvent>().Publish("security://Error");
                                }, getDecryptedData.Data[0].DecryptStatusInfo, "系统提示");
                            }
                            // Returns true even when decryption reported a failure, and
                            // ShowRefresh stays off on that path.
                            return true;
                        }
                        else if (respx.Data.ScannedStatus.Equals("04"))
                        {
                            _slnService.Warning(() =>
                            {
                                _ea.GetEvent<SecurityEvent>().Publish("security://Error");
                            }, "授权未成功，请重新扫码！", "系统提示");
                            ShowRefresh = true;
                        }
                        return true;
                    }
                    else { return false; }
                }
                else { return false; }
            }
            catch (Exception ex)
            {
                // Replaces the last image with a QR code of the text Cancel with the logo drawn
                // in, so the earlier scan code is no longer shown.
                var bitmap = QrUtil.MakeQRCodeWithLogo("Cancel", BitmapUtil.BitmapImage2Bitmap(logo));
                ImageSource = Core.Utils.BitmapUtil.ToBitmapImage(bitmap);
                client.Cancel();
                ShowRefresh = true;
                Log.Error("生成二维码失败（QrCode）:", ex);
                return false;
            }
        }
        private void CloseHandler(object sender)
        {
            // This local SlnService hides the field of the same name. The cancel message is
            // published before the dialog closes, and the client is not cancelled here.
            var _slnService = _containerProvider.Resolve<SlnService>();
            var _ea = _containerProvider.Resolve<IEventAggregator>();
            _ea.GetEvent<SecurityEvent>().Publish("security://Cancel");
            _slnService.CloseDialog();
        }
        public RelayCommand CloseCommond
        {
            get
            {
                // Each read returns a new RelayCommand that wraps CloseHandler.
                return new RelayCommand(CloseHandler);
            }
        }
        private bool _showRefresh;

        public bool ShowRefresh
        {
            get { return _showRefresh; }
            set
            {
                if (_showRefresh == value)
                    return;
                _showRefresh = value;
                RaisePropertyChanged(nameof(ShowRefresh));
            }
        }
        private void RefreshHandler(object sender)
        {
            // Hides the refresh control first, then reruns QrCode with the stored type and
            // parameters without waiting. A new failure turns the control back on.
            ShowRefresh = false;
            QrCode(qrCodeType, param).GetAwaiter();
        }
        public RelayCommand RefreshCommand
        {
            get
            {
                return new RelayCommand(RefreshHandler);
            }
        }
        private void MokerHandler(object sender)
        {
            var _ea = _containerProvider.Resolve<IEventAggregator>();
            var message = string.Empty;
            // Publishes an oauth setToken message with the fixed token "mocker". It then queues a
            // call on the current thread's dispatcher that runs DispatcherUtil.Delay(500) and then
            // closes the full window.
            message = string.Format("oauth://setToken?token={0}", "mocker");
            _ea.GetEvent<OauthEvent>().Publish(message);

            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                DispatcherUtil.Delay(500);
                _slnService.CloseFullWindow();
            }));
        }
        public RelayCommand MockerCommond
        {
            get
            {
                return new RelayCommand(MokerHandler);
            }
        }
        private void UpdateHandler(object sender)
        {

        }
        public RelayCommand UpdateCommand
        {
            get
            {
                return new RelayCommand(UpdateHandler);
            }
        }
    }
}
