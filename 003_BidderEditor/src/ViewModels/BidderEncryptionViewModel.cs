/*
 * Builds the bidder's upload package. 标书Data gathers project, section, bidder, bid-opening,
 * file-list, certificate and machine hardware values as the model for the XML templates.
 * BidderEncryptionViewModel keeps four error flags over the shared model collections and ORs them
 * into HasError. Its command generates a key, asks for an output folder, then takes one of two
 * paths. When encryption is needed, it publishes a SecurityEvent request and continues in
 * SecurityEventReceived. Otherwise it packs the files directly. Encryptioning is the shared run
 * flag: it is set at the start and cleared on success, failure, cancel or a missing file, which
 * ends the wait loop inside the loading call.
 */
using BidderEditor;
using Core;
using Core.Command;
using Core.Common;
using Core.Events;
using Core.Model;
using Core.Services;
using Core.Utils;
using Core.Utils.Crypto;
using Core.ViewModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Security.Policy;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace BidderEditor.ViewModels
{
    /// <summary>
    /// Most properties read the model or the hardware on every access. A template rendered from
    /// this object therefore sees the values current at render time, not at construction.
    /// </summary>
    internal class 标书Data : Core.Utils.DataInterface
    {

        /// <summary>
        /// Hashes every listed file found under the solution work directory with SM3 and stores the
        /// Base64 digest on the item. A file that is absent is skipped here and reported later by
        /// CopyFile. A null 文件路径 combines to the work directory itself, for which File.Exists is
        /// false.
        /// </summary>
        public 标书Data(GEditorModel gModel,GConfig gConfig,SlnService slnService)
        {
            _gmodel = gModel;
            _gConfig = gConfig;
            foreach (var item in 文件组成)
            {
                var file = Path.Combine(slnService.CurrentSln.WorkDir, item.文件路径 ?? "");
                if (File.Exists(file))
                {
                    item.Hash = Convert.ToBase64String(SM3.HashFile(file));
                }
            }
        }
        GEditorModel _gmodel;

        GConfig _gConfig;
        public string SoftVersion { get;  set; } = SlnService.Version;
        public string DataVersion { get; set; } = "1.0.1";
        public string EncryptCert { get; set; }
        public string CaOrgCode { get; set; }
        public string SignCert { get; set; }
        public string SignPubKey { get; set; }
        public string EncryptPubKey { get; set; }
        public string SignSerialNum { get; set; }
        public string EncryptSerialNum { get; set; }
        public string CertAlgorithmType { get; set; }
        /// <summary>
        /// The timestamp is produced on each read in yyyy-MM-dd HH:mm:ss form, so two reads can
        /// differ.
        /// </summary>
        public virtual string 生成时间 { get { return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); } }
        /// <summary>
        /// Mirrors CertAlgorithmType. It stays null until a certificate reply fills it, and on the
        /// unencrypted path it stays null for good.
        /// </summary>
        public string 非对称加密算法类型 { get { return CertAlgorithmType; } }
        public string 对称加密算法类型 { get { return _gmodel.EncryptAlgorithm; } }
       
        public string EFileTarHash { get; set; }
        public string EFileEncHash { get; set; }

        public string 证书单位代码 { get; set; }
        public string 证书证件号哈希值 { get; set; }
        public string 证书用户类型 { get; set; }
        public string 数字信封 { get; set; }
        public string 项目名称 { get { return _gmodel.项目信息.项目名称; } }
        public string 项目编号 { get { return _gmodel.项目信息.项目编号; } }
        public string 项目ID { get { return _gmodel.项目信息.ID; } }
        public string 标段编码 { get { return _gmodel.标段信息.标段编号; } }
        public string 标段名称{ get { return _gmodel.标段信息.标段名称; } }
        public string 标段ID { get { return _gmodel.标段信息.ID; } }
        public string 单位名称 { get { return _gmodel.投标单位信息.单位名称; } }
        public string 信用代码 { get { return _gmodel.投标单位信息.信用代码; } }
        public string 用户类型 { get { return _gmodel.投标单位信息.用户类型; } }
        public ObservableCollection<开标信息> 唱标 { get { return _gmodel.开标信息; } }
        public ObservableCollection<文件组成> 文件组成 { get { return _gmodel.文件组成; } }
        /// <summary>
        /// The Hardware instance is static and so shared by every 标书Data. The properties below call
        /// it on each read.
        /// </summary>
        public static HardwareAtom Hardware { get; set; } = new HardwareAtom();

        /// <summary>
        /// These short names return the same values as the more specific properties further down.
        /// </summary>
        public virtual string CPU { get { return CPU功能编码; }  }
        public virtual string 内存序列号 { get { return 内存硬件编码; } }
        public virtual string 主板 { get { return 主板型号; } }
        public virtual string BIOS { get { return 主板BIOS; } }
        public virtual string 网卡 { get { return MAC地址; } }

        public virtual string CPU型号 { get { return Hardware.CPUCaption(); } }
        public virtual string CPU功能编码 { get { return Hardware.CPU_ProcessorId(); } }
        public virtual string 内存型号 { get { return Hardware.MemoryCaptionStr(); } }
        public virtual string 内存硬件编码 { get { return Hardware.MemorySerialStr(); } }
        public virtual string 主板型号 { get { return Hardware.BoardCaption(); } }
        public virtual string 主板硬件编码 { get { return Hardware.BoardID(); } }
        public virtual string 主板BIOS { get { return Hardware.BIOS(); } }
        public virtual string 网卡型号 { get { return Hardware.NetworkCaptionStr(true); } }
        public virtual string MAC地址 { get { return Hardware.MacStr(true); } }
        public virtual string IP地址 { get { return Hardware.IPStr(); } }
        /// <summary>
        /// Joins caption, build number and serial with single spaces.
        /// </summary>
        public virtual string 操作系统 { get { return Hardware.WindowsCaption() + " " + Hardware.WindowsBuildNumber() + " " + Hardware.WindowsSerial(); } }
        public virtual string 计算机名称 { get { return Hardware.ComputerName(); } }
        public virtual string 硬盘型号 { get { return Hardware.DiskNameStr(); } }
        public virtual string 硬盘硬件编码 { get { return Hardware.DiskIDStr(); } }

        public virtual string 软件安装码 { get { return _gConfig.AppId; } }


    }

    public class BidderEncryptionViewModel : RegionViewModelBase
    {

        GConfig _gConfig;

        GEditorModel _gmodel;
        SlnService _slnService;
        IContainerProvider _containerProvider;
        /// <summary>
        /// Created anew on each run. It is sent Base64-encoded in the certificate request, used to
        /// encrypt EFile.tar, and written to the .wbkey file.
        /// </summary>
        byte[] _encryptionKey;

        /// <summary>
        /// Rebuilt on each run. The certificate reply writes its fields into this instance before
        /// the templates are rendered from it.
        /// </summary>
        标书Data _标书Data;

        /// <summary>
        /// The timestamped output folder. Both packaging paths write into it, and the success
        /// dialog opens it.
        /// </summary>
        string 文件路径;

        bool hasError;

        /// <summary>
        /// Subscribes to item changes on the three shared collections, then computes each flag with
        /// the same rule its handler uses later.
        /// </summary>
        public BidderEncryptionViewModel(IContainerProvider containerProvider) : base(containerProvider)
        {
            _gmodel = containerProvider.Resolve<GEditorModel>();
            _gConfig = containerProvider.Resolve<GConfig>();
            _slnService = containerProvider.Resolve<SlnService>();
            _containerProvider = containerProvider;
            评审项.ItemPropertyChanged += 评审项_ItemPropertyChanged;
            开标信息.ItemPropertyChanged += 开标信息_ItemPropertyChanged;
            投标文件组成.ItemPropertyChanged += 投标文件组成_ItemPropertyChanged;

            开标信息HasError = false;
            foreach (var info in 开标信息)
            {
                开标信息HasError = 开标信息HasError || info.HasError;
            }

            文件组成HasError = false;

            foreach (var item in 投标文件组成)
            {
                文件组成HasError = 文件组成HasError || item.HasError;
            }
            签章状态HasError = false;
            for (int i = 0; i < _gmodel.文件组成.Count; i++)
            {
                文件组成 file = _gmodel.文件组成[i];
                // One file whose signature state is "无" or "未签章" is enough to set the flag.
                if (file.签章状态.Equals("无") || file.签章状态.Equals("未签章"))
                {
                    签章状态HasError = true;
                }
            }

            评审项HasError = false;
            foreach (var info in 评审项)
            {
                // An item counts as an error only when specifyPosition is true and the result is
                // empty or "未设置". An item marked "未设置" with specifyPosition false does not count.
                评审项HasError = 评审项HasError || ((string.IsNullOrEmpty(info.书签设置结果) || info.书签设置结果.Equals("未设置")) && info.specifyPosition) ;
            }
        }

        /// <summary>
        /// The getter recomputes the OR of the four flags on each read and caches it in hasError.
        /// The setter only raises the change notification.
        /// </summary>
        [JsonIgnore]
        public override bool HasError
        {
            get
            {
                hasError = 开标信息HasError || 文件组成HasError || 签章状态HasError || 评审项HasError;
                return hasError;
            }
            set
            {
                if (hasError == value)
                {
                    return;
                }
                RaisePropertyChanged(nameof(HasError));
            }
        }


        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {

            // A change to any name that contains HasError, such as "评审项HasError", also notifies
            // HasError, so bindings see the combined flag change. Excluding HasError itself stops
            // the notification from triggering itself again.
            if (args.PropertyName.Contains("HasError") && !args.PropertyName.Equals("HasError"))
            {
                RaisePropertyChanged(nameof(HasError));
            }
            base.OnPropertyChanged(args);

        }

        bool _开标信息HasError;
        bool _文件组成HasError;
        bool _签章状态HasError;
        bool _评审项HasError;

        public bool 开标信息HasError
        {
            get
            {
                return _开标信息HasError;
            }
            set
            {
                if (_开标信息HasError == value)
                {
                    return;
                }
                _开标信息HasError = value;
                // HasError is raised directly here and again through the override when the
                // specific name is raised next.
                OnPropertyChanged(nameof(HasError));
                OnPropertyChanged(nameof(开标信息HasError));
            }
        }

        private void 开标信息_ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // As with the other flags, it is rebuilt from every entry rather than the sender
            // alone.
            if (e.PropertyName.Equals("HasError"))
            {
                开标信息HasError = false;
                foreach (var info in 开标信息)
                {
                    开标信息HasError = 开标信息HasError || info.HasError;
                }
            }
        }

        public bool 文件组成HasError 
        {
            get
            {
                return _文件组成HasError;
            }
            set
            {
                if (_文件组成HasError == value)
                {
                    return;
                }
                _文件组成HasError = value;
                OnPropertyChanged(nameof(HasError));
                OnPropertyChanged(nameof(文件组成HasError));
            }
        }

        public bool 签章状态HasError
        {
            get
            {
                return _签章状态HasError;
            }
            set
            {
                if (_签章状态HasError == value)
                {
                    return;
                }
                _签章状态HasError = value;
                OnPropertyChanged(nameof(HasError));
                OnPropertyChanged(nameof(签章状态HasError));
            }
        }

        private void 投标文件组成_ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var co = sender.GetHashCode();
            if (e.PropertyName.Equals("HasError"))
            {
                文件组成HasError = false;
                foreach (var item in 投标文件组成)
                {
                    文件组成HasError = 文件组成HasError || item.HasError;
                }
            }
            // The signature check runs on a 签章状态 change even when HasError is unchanged. It walks
            // _gmodel.文件组成, the same collection the 投标文件组成 getter returns.
            if (e.PropertyName.Equals("签章状态"))
            {
                签章状态HasError = false;
                for (int i = 0; i < _gmodel.文件组成.Count; i++)
                {
                    文件组成 file = _gmodel.文件组成[i];
                    if (file.签章状态.Equals("无") || file.签章状态.Equals("未签章"))
                    {
                        签章状态HasError = true;
                    }
                }
            }
        }

        public bool 评审项HasError
        {
            get
            {
                return _评审项HasError;
            }
            set
            {
                if (_评审项HasError == value)
                {
                    return;
                }
                _评审项HasError = value;
                OnPropertyChanged(nameof(HasError));
                OnPropertyChanged(nameof(评审项HasError));
            }
        }

        private void 评审项_ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to 书签设置结果 triggers recomputation.
            if (e.PropertyName.Equals("书签设置结果"))
            {
                评审项HasError = false;
                foreach (var item in 评审项)
                {
                    评审项HasError = 评审项HasError || ((string.IsNullOrEmpty(item.书签设置结果) || item.书签设置结果.Equals("未设置")) && item.specifyPosition);
                }
            }
        }


        public ItemsChangeObservableCollection<评审项目> 评审项
        {
            get { return _gmodel.评审项目; }
            set
            {
                if (Equals(评审项, value))
                {
                    return;
                }
                _gmodel.评审项目 = value;
                // Has评审项 depends on the replaced collection's count, so it is notified before the
                // collection itself.
                OnPropertyChanged(nameof(Has评审项));
                OnPropertyChanged(nameof(评审项));
            }
        }
        public bool Has评审项
        {
            get
            {
                // This is derived from the count on each read. The setter only raises the
                // notification.
                return 评审项.Count > 0;
            }
            set
            {
                if (Has评审项 == value)
                {
                    return;
                }
                OnPropertyChanged(nameof(Has评审项));
            }
        }

        public ItemsChangeObservableCollection<文件组成> 投标文件组成
        {
            get { return _gmodel.文件组成; }
            set
            {
                if (Equals(投标文件组成, value))
                {
                    return;
                }
                _gmodel.文件组成 = value;
                OnPropertyChanged(nameof(投标文件组成));
            }
        }
        
        public ItemsChangeObservableCollection<开标信息> 开标信息
        {
            get { return _gmodel.开标信息; }
            set {
                if (Equals(开标信息, value))
                {
                    return;
                }
                _gmodel.开标信息 = value;
                OnPropertyChanged(nameof(开标信息));


            }
        }

        public RelayCommand EncryptionCommand
        {
            get
            {
                // Each read builds a new command whose CanExecute is always true. Raising
                // EncryptionCommand from Encryptioning makes bindings fetch a fresh one. Re-entry
                // is blocked by the Encryptioning check in Encryption.
                return new RelayCommand(Encryption, () => { return true; });
            }
        }

        bool showLogin;
        public bool ShowLogin
        {
            get
            {
                return showLogin;
            }
            set
            {
                if (showLogin == value)
                {
                    return;
                }
                showLogin = value;
                OnPropertyChanged(nameof(ShowLogin));
            }
        }

        bool encryptioning;

        public bool Encryptioning
        {
            get
            {
                return encryptioning;
            }
            set
            {
                if (encryptioning == value)
                {
                    return;
                }
                encryptioning = value;
                OnPropertyChanged(nameof(EncryptionCommand));
                OnPropertyChanged(nameof(Encryptioning));
            }
        }

        private void Encryption(object parameter)
        {
            // A second click while a run is active does nothing.
            if (Encryptioning)
            {
                return;
            }
            Encryptioning = true;

            var _ea = _containerProvider.Resolve<IEventAggregator>();
            // The handler unsubscribes only after a reply arrives. This check keeps a later run
            // from adding it a second time, for example after the folder dialog was cancelled.
            if (_ea.GetEvent<SecurityEvent>().Contains(SecurityEventReceived))
            {

            }
            else
            {
                _ea.GetEvent<SecurityEvent>().Subscribe(SecurityEventReceived);
            }

            // Hashes the listed files now, before any output is produced.
            _标书Data = new 标书Data(_gmodel, _gConfig, _slnService);

            ShowLogin = true;

            // An empty algorithm, "SM4" and "AES" all call GenerateKey(128).
            if (string.IsNullOrEmpty(_gmodel.EncryptAlgorithm))
            {
                _encryptionKey = CryptoDefine.GenerateKey(128);
            }
            else
            {

                if (_gmodel.EncryptAlgorithm.Equals("SM4"))
                {
                    _encryptionKey = CryptoDefine.GenerateKey(128);
                }

                if (_gmodel.EncryptAlgorithm.Equals("AES"))
                {
                    _encryptionKey = CryptoDefine.GenerateKey(128);
                }
            }

            FolderBrowserDialog folderBrowser = new FolderBrowserDialog();

            // 设置选择的文件夹起始目录
            folderBrowser.RootFolder = System.Environment.SpecialFolder.Desktop;

            // 显示文件夹选择对话框
            DialogResult result = folderBrowser.ShowDialog();

            // 判断是否点击了确定按钮
            if (result == DialogResult.OK)
            {
                // 获取选择的文件夹路径
                文件路径 = folderBrowser.SelectedPath;
                // The output folder is the sanitized section name followed by the current time as
                // yyyyMMddHHmmss in parentheses. A new folder is made on each run.
                文件路径 = Path.Combine(文件路径, FileUtil.SanitizeFileName(_gmodel.标段信息.标段名称) + "(" + DateTime.Now.ToString("yyyyMMddHHmmss") + ")");
                if (!Directory.Exists(文件路径))
                {
                    Directory.CreateDirectory(文件路径);
                }
                if (_gmodel.项目信息.NeedEncrypt == 1)
                {
                    // Publishes the certificate request carrying the Base64 key. It then polls
                    // Encryptioning every 100 ms, so the loading display stays up until
                    // SecurityEventReceived finishes or reports failure.
                    _slnService.Loading(() =>
                    {
                        _ea.GetEvent<SecurityEvent>().Publish("security://GetEncryptCert?EncryptionKey=" + Base64Util.Base64EncodeByte(_encryptionKey));
                        while (Encryptioning)
                        {
                            Thread.Sleep(100);
                        }
                    }, "正在生成投标文件,请稍候……");
                }
                else
                {
                    _slnService.Loading(() =>
                    {
                        try
                        {
                            // Any exception from copying, rendering or packing goes to GenFailed.
                            // That clears Encryptioning, which lets the loop below exit.
                            genUnEncrypt(_标书Data);
                        }
                        catch (Exception ex)
                        {
                            GenFailed(ex);
                        }
                        while (Encryptioning)
                        {
                            Thread.Sleep(100);
                        }
                    }, "正在生成投标文件,请稍候……");
                }
            }
            else
            {
                // A cancelled folder dialog ends the run. The SecurityEvent subscription is left
                // in place for the next run.
                Encryptioning = false;
            }
        }

        private void SecurityEventReceived(string obj)
        {

            // Error, cancel and failure replies remove the handler and clear the run flag, which
            // releases the polling loop in Encryption.
            if (UrlUtil.IsUrlMatching(obj, "security://", "Error")
                || UrlUtil.IsUrlMatching(obj, "security://", "Cancel")
                || UrlUtil.IsUrlMatching(obj, "security://", "GetEncryptCertFailed"))
            {
                var _ea = _containerProvider.Resolve<IEventAggregator>();
                if (_ea.GetEvent<SecurityEvent>().Contains(SecurityEventReceived))
                {
                    _ea.GetEvent<SecurityEvent>().Unsubscribe(SecurityEventReceived);
                }
                
                Encryptioning = false;
            }

            if (UrlUtil.IsUrlMatching(obj, "security://", "GetEncryptCertSucessed"))
            {
                // Each query parameter is copied onto the matching 标书Data property, so the later
                // Encrypt.xml rendering can read the certificate values.
                var query = UrlUtil.ParseQueryString(obj);


                _标书Data.EncryptCert = query["EncryptCert"];
                _标书Data.SignCert = query["SignCert"];
                _标书Data.SignPubKey = query["SignPubKey"];
                _标书Data.EncryptPubKey = query["EncryptPubKey"];
                _标书Data.SignSerialNum = query["SignSerialNum"];
                _标书Data.EncryptSerialNum = query["EncryptSerialNum"];
                _标书Data.CertAlgorithmType = query["CertAlgorithmType"];
                _标书Data.CaOrgCode = query["CaOrgCode"];

                _标书Data.证书单位代码 = query["OrgCode"];
                _标书Data.证书证件号哈希值 = query["IdCardHash"];
                _标书Data.证书用户类型 = query["UserType"];
                _标书Data.数字信封 = query["DigitalEnvelope"];

                try
                {
                    // The handler is unsubscribed after this call whether or not packaging
                    // succeeded, because GenFailed handles the exception.
                    Encryption1(null);
                }
                catch (Exception ex)
                {
                    GenFailed(ex);
                }
                var _ea = _containerProvider.Resolve<IEventAggregator>();

                _ea.GetEvent<SecurityEvent>().Unsubscribe(SecurityEventReceived);
            }
        }

        /// <summary>A generation step failed: the user is told, and a new generation can start.</summary>
        private void GenFailed(Exception ex)
        {
            Log.Error("生成投标文件失败", ex);
            Encryptioning = false;
            _slnService.Warning(() => { }, "生成投标文件失败：" + ex.Message, "系统提示", "知道了");
        }

        /// <summary>
        /// Order matters here. Files are copied into 标书/EFile, and 投标文件.xml is rendered beside
        /// them. EFile is then tarred, hashed, encrypted and hashed again. Only then is Encrypt.xml
        /// rendered, so both hashes are already on _标书Data. If CopyFile fails, it returns early,
        /// and the warning's callback clears Encryptioning.
        /// </summary>
        private void Encryption1(object parameter)
        {
            if (!CopyFile())
            {
                return;
            }
            Gen投标文件(_标书Data);

            if (_gmodel.项目信息.NeedEncrypt == 1)
            {
                //对投标文件压缩成tar格式


                string path = Path.Combine(_slnService.CurrentSln.WorkDir, "标书", "EFile");;
                string tarName = Path.Combine(_slnService.CurrentSln.WorkDir, "标书", "TAR", "EFile.tar");
                string encFile = Path.Combine(_slnService.CurrentSln.WorkDir, "标书", "ENC", "EFile.enc");
                FileUtil.DirectoryCreate(Path.Combine(_slnService.CurrentSln.WorkDir, "标书", "TAR"));
                FileUtil.DirectoryCreate(Path.Combine(_slnService.CurrentSln.WorkDir, "标书", "ENC"));

                TarUtil.tar(path, tarName);
                // The hash is taken of the plain tar before encryption. EFileEncHash below covers
                // the encrypted output.
                _标书Data.EFileTarHash = Base64Util.Base64EncodeByte(SM3.HashFile(tarName));

                // An empty algorithm falls to SM4, matching the default used when the key was
                // generated.
                if (string.IsNullOrEmpty(_gmodel.EncryptAlgorithm) || _gmodel.EncryptAlgorithm.Equals("SM4"))
                {
                    SM4FileUtil.EncryptCBC(tarName, encFile, _encryptionKey, CryptoDefine.GetDefaultIV());
                }
                else if (_gmodel.EncryptAlgorithm.Equals("AES"))
                {
                    AESFileUtil.EncryptCBC(tarName, encFile, _encryptionKey, CryptoDefine.GetDefaultIV());
                }
                _标书Data.EFileEncHash = Base64Util.Base64EncodeByte(SM3.HashFile(encFile));
                genEncrypt(_标书Data);


            }
        }

        /// <summary>
        /// The unencrypted path: copies the files, renders 投标文件.xml, and tars 标书/EFile straight
        /// into the .jmbs file. No key file is written.
        /// </summary>
        private void genUnEncrypt(标书Data data)
        {
            if (!CopyFile())
            {
                return;
            }


            Gen投标文件(_标书Data);

            var _ea = _containerProvider.Resolve<IEventAggregator>();
            {
                TarUtil.tar(Path.Combine(_slnService.CurrentSln.WorkDir, "标书", "EFile"), Path.Combine(文件路径, "(投标上传文件)" + FileUtil.SanitizeFileName(_gmodel.标段信息.标段名称) + ".jmbs"));
                // The flag is cleared before the success message is queued, so the loading loop
                // ends first. InvokeAsync runs the delayed success dialog on the application's
                // dispatcher.
                Encryptioning = false;
                // 延迟2秒后再执行操作
                TimeSpan delay = TimeSpan.FromSeconds(2);
                System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
                {
                    await Task.Delay(delay);
                    _slnService.Success(() =>
                    {

                        // 打开文件夹
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = 文件路径,
                            UseShellExecute = true,
                            Verb = "open"
                        });


                    }, "投标文件已生成成功 请到保存位置查看加投标文件！", "系统提示", "打开文件夹");
                });
            }


        }

        /// <summary>
        /// The template is read line by line and joined without line breaks before rendering.
        /// Encrypt.xml is rendered into 标书/TAR and copied into 标书/ENC, so ENC holds EFile.enc and
        /// Encrypt.xml when it is tarred into the .jmbs file.
        /// </summary>
        private void genEncrypt(标书Data data)
        {

            System.IO.StreamReader reader = new System.IO.StreamReader(System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/BidderEditor;component/Template/Encrypt.xml", UriKind.RelativeOrAbsolute)).Stream);
            string xml = string.Empty;
            while (reader.Peek() != -1)
            {
                xml += reader.ReadLine();
                Console.WriteLine(xml);
            }
            reader.Close();

            RunCompile(xml, Path.Combine(_slnService.CurrentSln.WorkDir, "标书", "TAR", "Encrypt.xml"), data);

            FileUtil.FileCopy(Path.Combine(_slnService.CurrentSln.WorkDir, "标书", "TAR", "Encrypt.xml"), Path.Combine(_slnService.CurrentSln.WorkDir, "标书", "ENC", "Encrypt.xml"));

            var _ea = _containerProvider.Resolve<IEventAggregator>();
            {

                //对加密文件(标书/ENC/EFile.enc + 标书/ENC/Encrypt.xml)压缩成tar格式

                TarUtil.tar(Path.Combine(_slnService.CurrentSln.WorkDir, "标书", "ENC"), Path.Combine(文件路径, "(投标上传文件)" + FileUtil.SanitizeFileName(_gmodel.标段信息.标段名称) + ".jmbs"));

                // The Base64 key is written beside the upload package as a separate .wbkey file.
                File.WriteAllText(Path.Combine(文件路径, "(开标解密密钥)" + FileUtil.SanitizeFileName(_gmodel.标段信息.标段名称) + ".wbkey"), Base64Util.Base64EncodeByte(_encryptionKey));


                Encryptioning = false;
                // 延迟2秒后再执行操作
                TimeSpan delay = TimeSpan.FromSeconds(2);
                System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
                {
                    await Task.Delay(delay);
                    _slnService.Success(() =>
                    {

                        // 打开文件夹
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = 文件路径,
                            UseShellExecute = true,
                            Verb = "open"
                        });


                    }, "投标文件已加密成功 请到保存位置查看加密后的投标文件！", "系统提示", "打开文件夹");
                });
            }


        }

        /// <summary>
        /// Copies each listed file into 标书/EFile under its 文件名称. It stops at the first missing file
        /// and shows a warning whose callback clears Encryptioning. Files copied before that point
        /// stay where they are.
        /// </summary>
        private bool CopyFile()
        {
            foreach (var item in _标书Data.文件组成)
            {
                var file = Path.Combine(_slnService.CurrentSln.WorkDir, item.文件路径 ?? "");
                if (File.Exists(file))
                {
                    FileUtil.FileCopy(file, Path.Combine(_slnService.CurrentSln.WorkDir, "标书", "EFile", item.文件名称));
                }
                else
                {
                    _slnService.Warning(() => { Encryptioning = false; }, item.文件名称 + "不存在，请检查保存文件！", "系统提示", "知道了");
                    return false;
                }
            }
            return true;
        }

        private void Gen投标文件(标书Data data)
        {
            // Rendered from the same 标书Data instance. Its hardware and timestamp properties are
            // therefore read at this moment.
            System.IO.StreamReader reader = new System.IO.StreamReader(System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/BidderEditor;component/Template/投标文件.xml", UriKind.RelativeOrAbsolute)).Stream);
            string xml = string.Empty;
            while (reader.Peek() != -1)
            {
                xml += reader.ReadLine();
                Console.WriteLine(xml);
            }
            reader.Close();
            RunCompile(xml, Path.Combine(_slnService.CurrentSln.WorkDir, "标书", "EFile", "投标文件.xml"), data);
        }



        /// <summary>
        /// Creates the destination folder if needed and renders the template with the model. The
        /// result is parsed as XML, so output that is not well-formed throws from LoadXml. It is
        /// written as UTF-8 without a byte-order mark. The extension type is passed to the engine
        /// unchanged.
        /// </summary>
        public void RunCompile(string source, string dest, Core.Utils.DataInterface model, Type extension = default)
        {
            if (!Directory.Exists(Path.GetDirectoryName(dest)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(dest));
            }
            string result = XmlEngineUtil.RunCompile(source, Encoding.UTF8, model, extension);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(result);
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UTF8Encoding(false);
            XmlWriter writer = XmlWriter.Create(dest, settings);
            doc.Save(writer);
            writer.Close();
        }
    }
}
