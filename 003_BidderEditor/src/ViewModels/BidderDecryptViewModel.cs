/*
 * Drives a screen that opens bid files. The user picks a .jmbs (encrypted) or .mwbs (unencrypted)
 * file, and the decrypt command unpacks it into Tmp. For .jmbs it reads Encrypt.xml, publishes a
 * SecurityEvent asking for the digital envelope to be decrypted, and waits for the reply in
 * SecurityEventReceived, which turns Tmp/EFile.enc into Tmp/EFile.tar with the returned key. Both
 * branches end in GetEFileData, which extracts EFile.tar into Tmp/EFile, parses the bid XML and
 * refills Chants and BiddingDocs. The algorithm and identity fields read from Encrypt.xml are
 * shared state that the later reply handler depends on.
 */
using Core.Command;
using Core.Events;
using Core.Model.Reader;
using Core.Services;
using Core.Utils;
using Core.Utils.Crypto;
using Microsoft.Win32;
using Prism.Events;
using Prism.Ioc;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using FileUtil = Core.Utils.FileUtil;

namespace BidderEditor.ViewModels
{
    public class BidderDecryptViewModel : Core.Model.NotifyModel
    {
        private SlnService _slnService;
        private IContainerProvider _containerProvider;
        private string selectedPath;
        public const string encFile = "Encrypt.enc"; //加密文件
        /// <summary>
        /// Both branches meet at this archive in Tmp: for .mwbs it comes straight out of the outer
        /// archive, for .jmbs it is produced by decryption.
        /// </summary>
        public const string tarFile = "EFile.tar";
        public const string encXml = "Encrypt.xml"; //加密描述文件
        public const string bidXml = "投标文件.xml";
        public const string eFileDir = "EFile"; //加密文件夹
        /// <summary>
        /// These extensions are compared with a lowercased Path.GetExtension result, so they must
        /// stay lowercase and keep the leading dot.
        /// </summary>
        private readonly string jmbs = ".jmbs";
        private readonly string mwbs = ".mwbs";
        /// <summary>
        /// Initial values only; each .jmbs decryption overwrites both fields with attributes read
        /// from Encrypt.xml before the reply handler reads the symmetric one.
        /// </summary>
        private string 对称加密算法类型 = "SM4";
        private string 非对称加密算法类型 = "SM2";
        private string 加密证书序列号 = "";
        private string 投标人社会统一信用代码 = "";

        private ObservableCollection<Chant> chants = new ObservableCollection<Chant>();
        private ObservableCollection<BiddingDoc> biddingDocs = new ObservableCollection<BiddingDoc>();
        private bool showDetail = true;
        private string fileName = "请选择投标文件";
        /// <summary>
        /// The container is kept so that IEventAggregator can be resolved each time a request is
        /// published or a subscription is removed.
        /// </summary>
        public BidderDecryptViewModel(IContainerProvider containerProvider)
        {
            _slnService = containerProvider.Resolve<SlnService>();
            _containerProvider = containerProvider;
            Core.UI.Pdf.SecurityLocator.initEncryptor();
        }

        public ObservableCollection<Chant> Chants
        {
            get => chants;
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check:
                // assigning the same instance raises no notification, while a new instance with
                // equal contents does.
                if (Equals(chants, value))
                {
                    return;
                }

                chants = value;
                OnPropertyChanged(nameof(Chants));
            }
        }

        public ObservableCollection<BiddingDoc> BiddingDocs
        {
            get => biddingDocs;
            set
            {
                if (Equals(biddingDocs, value))
                {
                    return;
                }

                biddingDocs = value;
                OnPropertyChanged(nameof(BiddingDocs));
            }
        }

        public bool ShowDetail
        {
            get => showDetail;
            set
            {
                if (showDetail == value)
                {
                    return;
                }

                showDetail = value;
                OnPropertyChanged(nameof(ShowDetail));
            }
        }

        /// <summary>
        ///     投标文件解密界面的关闭按钮点击执行方法
        /// </summary>
        private void CloseHandler(object sender)
        {
            ShowDetail = true;
            _slnService.CloseFullWindow();
        }

        /// <summary>
        /// The expression body builds a new RelayCommand on every read. Closing first resets
        /// ShowDetail so that the detail view is shown the next time the window opens.
        /// </summary>
        public RelayCommand CloseCommond => new RelayCommand(CloseHandler);

        private void FileSelectHandler(object sender)
        {
            try
            {
                // The filter offers the two extensions the decrypt handler understands; the
                // extension of the chosen file later picks the encrypted or the unencrypted
                // branch.
                var dlg = new OpenFileDialog()
                {
                    Filter = "投标加密文件 (*" + jmbs + ")|*" + jmbs + "|投标未加密文件 (*" + mwbs + ")|*" + mwbs
                };
                var result = dlg.ShowDialog();
                if (result == true)
                {
                    // Setting path also raises a change notification for BidderDecryptCommond, so
                    // anything bound to the command reads it again.
                    path = dlg.FileName;
                    FileName = Path.GetFileName(dlg.FileName);
                }
            }
            catch (Exception ex)
            {
                // A failure here is only logged, and path and FileName keep their earlier values.
                Log.Info(ex.Message, null);
            }
        }

        public RelayCommand FileSelectCommond => new RelayCommand(FileSelectHandler);

        private void FileOpLookHandler(object sender)
        {
            // sender is the command parameter, expected to be the BiddingDoc row being opened; a
            // null parameter does nothing.
            if (sender == null)
            {
                return;
            }

            var f = sender as BiddingDoc;

            // The document's relative filePath is resolved against Tmp/EFile and normalised. For
            // example, "..\\x.pdf" becomes Tmp\\x.pdf, which fails the prefix test below and is
            // not opened.
            string baseDir = Path.GetFullPath(Path.Combine(Tmp, eFileDir));
            string target = Path.GetFullPath(Path.Combine(baseDir, f.filePath));
            // A trailing separator is added so that a sibling folder such as Tmp\\EFile2 does not
            // pass as being inside Tmp\\EFile. The comparison ignores case, as Windows paths do.
            string basePrefix = baseDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) +
                                Path.DirectorySeparatorChar;
            if (!target.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // With UseShellExecute the file opens in whatever application the shell associates
            // with its extension.
            Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });
        }

        public RelayCommand OpLookCommand => new RelayCommand(FileOpLookHandler);

        public string FileName
        {
            get => fileName;
            set
            {
                if (string.Equals(fileName, value, StringComparison.Ordinal))
                {
                    return;
                }

                fileName = value;
                OnPropertyChanged(nameof(FileName));
            }
        }

        public string path
        {
            get => selectedPath;
            set
            {
                if (string.Equals(selectedPath, value, StringComparison.Ordinal))
                {
                    return;
                }

                selectedPath = value;
                OnPropertyChanged(nameof(BidderDecryptCommond));
                OnPropertyChanged(nameof(path));
            }
        }

        /// <summary>
        ///     临时目录
        /// </summary>
        public string Tmp
        {
            // Recomputed on every read, so unpacking, extraction and viewing agree only while the
            // WorkDir check gives the same answer. When WorkDir is missing, the tmp folder sits
            // under the system temp path instead.
            get
            {
                if (Directory.Exists(_slnService.CurrentSln.WorkDir))
                {
                    return Path.Combine(_slnService.CurrentSln.WorkDir, "tmp");
                }
                else
                {
                    return Path.Combine(Path.GetTempPath(), "tmp");
                }
            }
        }

        /// <summary>
        ///     待解密投标文件点击执行方法
        /// </summary>
        private void BidderDecryptHandler(object sender)
        {
            if (!File.Exists(path))
            {
                _slnService.Warning(() => { }, "请先选择加密投标文件，再点击解密投标文件按钮！", "系统提示", "知道了", null);
                return;
            }
            ShowDetail = true;
            //1.创建解压目录
            FileUtil.DirectoryCreate(Tmp, 5);

            //2.解压
            TarUtil.unstar(path, Tmp);
            //3.标书文件
            if (Path.GetExtension(path).ToLower().Equals(jmbs))
            {
                string encryptXmlFile = Path.Combine(Tmp, encXml);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(encryptXmlFile);
                // Each XPath below must match; SelectSingleNode returns null for a missing node,
                // and the next member access then throws.
                XmlElement encTool = (XmlElement)xmlDoc.SelectSingleNode("/Encrypt/文件数字信息");

                string digitalEnvelope = encTool.GetAttribute("数字信封");
                string pubkey = ((XmlElement)xmlDoc.SelectSingleNode("/Encrypt/加密公钥"))
                    .InnerText;
                string caOrgCode = ((XmlElement)xmlDoc.SelectSingleNode("/Encrypt/加密证书颁发机构"))
                    .InnerText;
                string orgCode = ((XmlElement)xmlDoc.SelectSingleNode("/Encrypt/证书单位代码"))
                    .InnerText;
                string idCardHash = ((XmlElement)xmlDoc.SelectSingleNode("/Encrypt/证书证件号哈希值"))
                    .InnerText;
                string useType = ((XmlElement)xmlDoc.SelectSingleNode("/Encrypt/证书用户类型"))
                    .InnerText;
                // Stored in fields rather than locals because SecurityEventReceived runs later and
                // chooses the decryptor from 对称加密算法类型.
                加密证书序列号 = ((XmlElement)xmlDoc.SelectSingleNode("/Encrypt/加密证书序列号"))
                    .InnerText;
                对称加密算法类型 = encTool.GetAttribute("对称加密算法类型");
                非对称加密算法类型 = encTool.GetAttribute("非对称加密算法类型");

                var bidderNode = (XmlElement)xmlDoc.SelectSingleNode("/Encrypt/投标单位");
                投标人社会统一信用代码 = bidderNode.GetAttribute("投标人社会统一信用代码");

                var events = _containerProvider.Resolve<IEventAggregator>();
                //发布解密数字信封的消息通知
                events.GetEvent<SecurityEvent>().Publish(
                    "security://DecryptDigitalEnvelope?DigitalEnvelope=" + digitalEnvelope +
                    "&CreditCode=" + 投标人社会统一信用代码 + "&Pubkey=" + pubkey + "&EncryptionCertSn=" + 加密证书序列号 +
                    "&CertAlgorithmType=" + 非对称加密算法类型 + "&CaOrgCode=" + caOrgCode + "&OrgCode=" + orgCode + "&IdCardHash=" +
                    idCardHash + "&UserType=" + useType
                );
                // The handler removes this subscription itself on an error, a failure or a success
                // reply.
                events.GetEvent<SecurityEvent>().Subscribe(SecurityEventReceived);
            }
            else
            {
                GetEFileData();
            }
        }

        /// <summary>
        /// Deletes and recreates Tmp/EFile before extracting, so documents from a previously opened
        /// bid file do not mix with the new ones.
        /// </summary>
        private void GetEFileData()
        {
            string tarFile = Path.Combine(Tmp, BidderDecryptViewModel.tarFile);
            string eFileDecDir = Path.Combine(Tmp, eFileDir);
            FileUtil.DirectoryDelete(eFileDecDir, 5);
            FileUtil.DirectoryCreate(eFileDecDir, 5);
            TarUtil.unstar(tarFile, eFileDecDir);

            //4.解析投标书文件
            XmlDocument xmlDocBid = new XmlDocument();
            xmlDocBid.Load(Path.Combine(eFileDecDir, BidderDecryptViewModel.bidXml));
            ParsingProInfo(xmlDocBid);
        }

        private void ParsingProInfo(XmlDocument xmlDoc)
        {
            // The collections are bound to the view, so they are cleared and refilled on the
            // dispatcher thread. The XmlDocument is captured and parsed there.
            Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                Chants.Clear();
                var chantsNode = (XmlElement)xmlDoc.SelectSingleNode("/项目信息/唱标信息");
                var bidderFileListNode = (XmlElement)xmlDoc.SelectSingleNode("/项目信息/文件列表");
                // Every child of the chant node must be an element, because the foreach casts each
                // node to XmlElement.
                foreach (XmlElement childNode in chantsNode.ChildNodes)
                {
                    //解析节点信息数据放入Binding的对象列表中
                    Chants.Add(
                        new Chant
                        {
                            fieldName = childNode.GetAttribute("唱标名称"),
                            fieldId = childNode.GetAttribute("唱标ID"),
                            fieldType = childNode.GetAttribute("唱标字段类型"),
                            fieldDesc = childNode.GetAttribute("唱标内容"),
                        });
                }

                BiddingDocs.Clear();
                foreach (XmlElement childNode in bidderFileListNode.ChildNodes)
                {
                    //解析节点信息数据放入Binding的对象列表中
                    BiddingDocs.Add(
                        new BiddingDoc
                        {
                            fileType = childNode.GetAttribute("文件类型"), //投标文件
                            fileId = childNode.GetAttribute("文件ID"),
                            fileNo = childNode.GetAttribute("序号"),
                            fileSecrecyType = childNode.GetAttribute("评审类型"),
                            fileName = childNode.GetAttribute("文件名称"),
                            filePath = childNode.GetAttribute("文件路径"),
                            fileHASH = childNode.GetAttribute("文件HASH"),
                            fileSize = childNode.GetAttribute("文件大小"),
                            ImportTime = childNode.GetAttribute("导入时间"),
                            SignState = childNode.GetAttribute("签章状态"),
                        });
                }
            });
        }

        #region 安全组件接收消息

        /// <summary>
        /// Messages other than the error, failure and success replies are ignored, and the
        /// subscription stays in place for them.
        /// </summary>
        private void SecurityEventReceived(string obj)
        {
            if (UrlUtil.IsUrlMatching(obj, "security://", "Error") ||
                UrlUtil.IsUrlMatching(obj, "security://", "DecryptDigitalEnvelopeFailed"))
            {
                // On an error or a failed decryption, the handler only unsubscribes: nothing is
                // extracted and the lists keep their earlier contents.
                var events = _containerProvider.Resolve<IEventAggregator>();
                if (events.GetEvent<SecurityEvent>().Contains(SecurityEventReceived))
                {
                    events.GetEvent<SecurityEvent>().Unsubscribe(SecurityEventReceived);
                }

                return;
            }

            if (UrlUtil.IsUrlMatching(obj, "security://", "DecryptDigitalEnvelopeSucessed"))
            {
                var queryDict = UrlUtil.ParseQueryString(obj);
                if (queryDict.ContainsKey("EncryptionKey"))
                {
                    // The key arrives Base64-encoded and is decoded into bytes for the CBC
                    // decryptor, together with the default IV.
                    string securityKey = queryDict["EncryptionKey"];
                    // This local name hides the class constant encFile; the file read here is
                    // EFile.enc in Tmp.
                    string encFile = Path.Combine(Tmp, "EFile.enc");
                    string tarFile = Path.Combine(Tmp, BidderDecryptViewModel.tarFile);
                    // Only the exact, case-sensitive values "SM4" and "AES" select a decryptor;
                    // any other value skips decryption and goes straight to GetEFileData.
                    if (对称加密算法类型.Equals("SM4"))
                    {
                        //4.开始解密
                        SM4FileUtil.DecryptCBC(encFile, tarFile, Convert.FromBase64String(securityKey),
                            CryptoDefine.GetDefaultIV());
                    }

                    if (对称加密算法类型.Equals("AES"))
                    {
                        //4.开始解密
                        AESFileUtil.DecryptCBC(encFile, tarFile, Convert.FromBase64String(securityKey),
                            CryptoDefine.GetDefaultIV());
                    }

                    GetEFileData();
                }

                // Unsubscribing after a success reply stops later SecurityEvent messages from
                // running this handler again; Contains is checked before Unsubscribe.
                var events = _containerProvider.Resolve<IEventAggregator>();
                if (events.GetEvent<SecurityEvent>().Contains(SecurityEventReceived))
                {
                    events.GetEvent<SecurityEvent>().Unsubscribe(SecurityEventReceived);
                }

                return;
            }
        }

        #endregion 安全组件接收消息

        /// <summary>
        ///     按钮点击执行方法
        /// </summary>
        public RelayCommand BidderDecryptCommond => new RelayCommand(BidderDecryptHandler);
    }
}
