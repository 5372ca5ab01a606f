using BidderApi.Wanbao.Client;
using BidderApi.Wanbao.Model.Resp;
using Core.Api;
using Core.Command;
using Core.Events;
using Core.Model;
using Core.Model.Reader;
using Core.Prism;
using Core.Services;
using Core.UI.Nav;
using Core.UI.Pdf;
using Core.Utils;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;

namespace BidderRegion.TalvoRia
{
    [Priority(100)]
    public class TalvoRiaRegionModule : IModule
    {
        /// <summary>
        /// Both fields are set in OnInitialized before any handler is subscribed, so every handler
        /// can rely on them.
        /// </summary>
        IContainerProvider _containerProvider;
        IEventAggregator _ea;

        public void OnInitialized(IContainerProvider containerProvider)
        {
            _containerProvider = containerProvider;
            _ea = _containerProvider.Resolve<IEventAggregator>();
            // No ThreadOption is given, so Prism calls each handler on the thread that publishes.
            _ea.GetEvent<DataEvent>().Subscribe(DataEventReceived);
            _ea.GetEvent<OauthEvent>().Subscribe(OauthEventReceived);
            _ea.GetEvent<UpgradeEvent>().Subscribe(UpgradeEventReceived);

            IApplicationCommands applicationCommands = _containerProvider.Resolve<IApplicationCommands>();
            var breakChainCommand = new DelegateCommand(NewSln, CanNewSln);
            // The command joins the shared NewCommand composite, with NewSln and CanNewSln as its
            // execute and can-execute delegates.
            applicationCommands.NewCommand.RegisterCommand(breakChainCommand);
        }

        /// <summary>
        /// Each branch is tested on its own. The success messages published here come back into
        /// this same handler through the aggregator, which is how a login reaches the LoginSucessed
        /// branch at the end.
        /// </summary>
        private async void OauthEventReceived(string obj)
        {
            if (UrlUtil.IsUrlMatching(obj, "oauth://", "SendSms"))
            {
                var p = UrlUtil.ParseQueryString(obj);
                var api = _containerProvider.Resolve<BaseBidApi>("WanbaoBidApiClient") as WanbaoBidApiClient;
                bool ret = await api.SendSms(p["Phone"]);
                // Only a true result publishes the success message. On false nothing is published,
                // so the caller gets no reply.
                if (ret)
                {
                    _containerProvider.Resolve<IEventAggregator>().GetEvent<OauthEvent>().Publish("oauth://SendSmsSucessed");
                }
            }
            if (UrlUtil.IsUrlMatching(obj, "oauth://", "Login"))
            {
                var p = UrlUtil.ParseQueryString(obj);
                var searvice = _containerProvider.Resolve<SlnService>();
                searvice.AlertDialogWindow("LoginView");
            }
            if (UrlUtil.IsUrlMatching(obj, "oauth://", "LoginBySms"))
            {
                var p = UrlUtil.ParseQueryString(obj);
                var api = _containerProvider.Resolve<BaseBidApi>("WanbaoBidApiClient") as WanbaoBidApiClient;
                bool ret = await api.LoginBySms(p["Phone"], p["VerifyCode"]);
                if (ret)
                {
                    // This publish re-enters the handler and hits the LoginSucessed branch below,
                    // which opens the project list.
                    _containerProvider.Resolve<IEventAggregator>().GetEvent<OauthEvent>().Publish("oauth://LoginSucessed");
                }
            }
            if (UrlUtil.IsUrlMatching(obj, "oauth://", "LoginByName"))
            {
                var p = UrlUtil.ParseQueryString(obj);
                var api = _containerProvider.Resolve<BaseBidApi>("WanbaoBidApiClient") as WanbaoBidApiClient;
                bool ret = await api.LoginByName(p["Name"], p["Password"], p["VerifyCode"]);
                if (ret)
                {
                    _containerProvider.Resolve<IEventAggregator>().GetEvent<OauthEvent>().Publish("oauth://LoginSucessed");
                }
            }

            if (UrlUtil.IsUrlMatching(obj, "oauth://", "LoginSucessed"))
            {
                // This branch is reached from outside and from both login branches above. It moves
                // on to DataEventReceived's GetSectionList branch.
                var searvice = _containerProvider.Resolve<SlnService>();
                searvice.AlertDialogWindow("ProjectListView");
                _ea.GetEvent<DataEvent>().Publish($"data://GetSectionList");
            }
        }

        /// <summary>
        /// Fetches update info for the appId in the query and republishes its fields as a query
        /// string. Any exception from the call or from reading the response becomes
        /// GetUpdateInfoError instead.
        /// </summary>
        private async void UpgradeEventReceived(string obj)
        {
            if (UrlUtil.IsUrlMatching(obj, "update://", "getUpdateInfo"))
            {
                var p = UrlUtil.ParseQueryString(obj);
                var appId=p["appId"];

                var model = _containerProvider.Resolve<GEditorModel>();
                var api = _containerProvider.Resolve<BaseBidApi>("WanbaoBidApiClient") as WanbaoBidApiClient;
                try
                {
                    UpdateInfoResp updateInfo = await api.GetUpdateInfo(appId);

                    string notice = updateInfo.notice;
                    string version = updateInfo.version;
                    int updateType=updateInfo.updateType;
                    string downloadUrl = updateInfo.downloadUrl;
                    string updateAt  =updateInfo.updateAt;
                    int forceStatus =  updateInfo.forceStatus;
                    // The outgoing keys differ from the response fields: downloadUrl goes out as
                    // updateUrl and forceStatus as forcedStatus, so listeners must read those
                    // keys.
                    _ea.GetEvent<UpgradeEvent>().Publish($"update://GetUpdateInfoSucessed?notice={notice}&version={version}&updateType={updateType}&updateUrl={downloadUrl}&updateAt={updateAt}&forcedStatus={forceStatus}");
                }
                catch (Exception)
                {
                    var searvice = _containerProvider.Resolve<SlnService>();
                    _ea.GetEvent<UpgradeEvent>().Publish($"update://GetUpdateInfoError");
                }
            }
        }

        /// <summary>
        /// Serialises appends to the solution file across the three workers and their retry tasks.
        /// Only one of them can write the file and then delete its unpacked folder at a time.
        /// </summary>
        object SavingLocker = new object();
        private async void DataEventReceived(string obj)
        {
            if (UrlUtil.IsUrlMatching(obj, "data://", "GetSectionDetail"))
            {
                var model = _containerProvider.Resolve<GEditorModel>();
                var p = UrlUtil.ParseQueryString(obj);
                var id = p["sectionId"];

                // The section id is stored on the editor model before the fetch, so it stays set
                // even if the fetch fails.
                model.项目信息.ID = id;
                var api = _containerProvider.Resolve<BaseBidApi>("WanbaoBidApiClient") as WanbaoBidApiClient;
                try
                {
                    await api.GetSectionDetail(id);
                    _ea.GetEvent<DataEvent>().Publish("data://GetSectionDetailSucessed");
                }
                catch (Exception)
                {
                    var searvice = _containerProvider.Resolve<SlnService>();
                    // Both callbacks do the same thing. Whichever one fires deletes the current
                    // solution file, clears the temp cache and ends the process with code -1.
                    searvice.Warning(() =>
                    {
                        FileUtil.FileDelete(searvice.CurrentSln.FullName, 5);
                        SlnService.TryClearTempCache();
                        System.Environment.Exit(-1);
                    }, "获取标段信息失败，请确认后重试。", "系统提示", "知道了", () =>
                    {
                        FileUtil.FileDelete(searvice.CurrentSln.FullName, 5);
                        SlnService.TryClearTempCache();
                        System.Environment.Exit(-1);
                    });
                }
            }
            if (UrlUtil.IsUrlMatching(obj, "data://", "GetSectionList"))
            {
                var p = UrlUtil.ParseQueryString(obj);

                var model = _containerProvider.Resolve<GReaderModel>();
                var config=_containerProvider.Resolve<GConfig>();
                var api = _containerProvider.Resolve<BaseBidApi>("WanbaoBidApiClient") as WanbaoBidApiClient;
                // If this call throws, the success message below is not published.
                await api.GetSectionList();

                _ea.GetEvent<DataEvent>().Publish($"data://GetSectionListSucessed");
            }
            if (UrlUtil.IsUrlMatching(obj, "data://", "GetBidderInfo"))
            {
                var dict = UrlUtil.ParseQueryString(obj);
                var api = _containerProvider.Resolve<BaseBidApi>("WanbaoBidApiClient") as WanbaoBidApiClient;
                var config = _containerProvider.Resolve<GConfig>();
                var searvice = _containerProvider.Resolve<SlnService>();
                var model = _containerProvider.Resolve<GReaderModel>();

                // Current ends up as the last section in the list with a matching id. If no
                // section matches, it stays null and the block below creates one.
                model.SectionId = dict["sectionId"];
                model.Current = null;
                foreach (var item in model.标段列表)
                {
                    if (item.ID.Equals(model.SectionId))
                    {
                        model.Current = item;
                    }
                }

                //线上工作目录
                var workDir = Path.Combine(searvice.CurrentSln.WorkDir, dict["sectionId"]);
                var tmpDir = searvice.CurrentSln.WorkDirTemp;
                // The server detail is fetched on every request. It is used only when Current is
                // new or has no items yet.
                BidderFileInfoList info = await api.GetSectionBidderDetail(dict["sectionId"]);
                if (model.Current == null)
                {
                    // An unknown section is built from the server's name and code and added to the
                    // list. If info is null, those two values stay null.
                    model.Current = new Section()
                    {
                        ID = dict["sectionId"],
                        标段名称 = info?.sectionName,
                        标段编号 = info?.sectionCode
                    };
                    model.标段列表.Add(model.Current);
                }

                // When there are no items yet, both menus and items are built from the server
                // list. When items already exist, only the menus are rebuilt from them, which
                // keeps each item's downloaded flag and retry count.
                if (model.Current.Items.Count == 0)
                {
                    if (info == null)
                    {
                        // After this message the code still falls through to the queue below. With
                        // no items, all three workers start with null and end at the completion
                        // check without doing anything.
                        _ea.GetEvent<DataEvent>().Publish($"data://DownLoadError");
                    }
                    else if (info.bidderFileInfoList.Count > 0)
                    {
                        //添加菜单标段树
                        config.Menus.Clear();
                        // Each bidder yields one menu entry, which opens MutiPdfView with the
                        // licence number as its parameter and uses the anonymous code as its
                        // alias. It also yields one ReaderItem carrying the same licence number.
                        for (int i = 0; i < info.bidderFileInfoList.Count; i++)
                        {
                            BidderFileInfo item = info.bidderFileInfoList[i];

                            //添加菜单标段树
                            config.Menus.Add(new ItemMenu(_containerProvider, item.bidderName, "MutiPdfView", $"bidderLicenseNumber={item.bidderLicenseNumber}", null)
                            {
                                Menus = config.Menus,
                                Alias = item.anonymityBidCode,
                            });

                            //更新数据模型

                            ReaderItem readerItem = new ReaderItem();
                            readerItem.bidderName = item.bidderName;
                            readerItem.bidderLicenseNumber = item.bidderLicenseNumber;
                            readerItem.anonymityBidCode = item.anonymityBidCode;
                            readerItem.plaintextFileUrl = item.plainFileUrl;
                            readerItem.sectionId = dict["sectionId"];
                            readerItem.sectionName = info.sectionName;

                            model.Current.Items.Add(readerItem);
                        }
                    }
                }
                else
                {
                    config.Menus.Clear();
                    for (int i = 0; i < model.Current.Items.Count; i++)
                    {
                        var item = model.Current.Items[i];
                        //添加菜单标段树
                        config.Menus.Add(new ItemMenu(_containerProvider, item.bidderName, "MutiPdfView", $"bidderLicenseNumber={item.bidderLicenseNumber}", null)
                        {
                            Menus = config.Menus,
                            Alias = item.anonymityBidCode,
                        });
                    }
                }

                //下载+解压
                var queue = new ConcurrentQueue<ReaderItem>(model.Current.Items);
                // The flag is cleared before new workers start, because every worker step returns
                // early while it is set.
                cancle = false;
                var readerItem1 = (ReaderItem)null;
                // Three workers each take one item here and pull more from the same queue as they
                // finish. Example: with two items, the third worker starts with null and goes
                // straight to the completion check.
                queue.TryDequeue(out readerItem1);
                // None of the tasks is awaited, so this handler returns while the downloads run.
                Task.Run(() => Downloadfile(workDir, tmpDir, queue, readerItem1));
                var readerItem2 = (ReaderItem)null;
                queue.TryDequeue(out readerItem2);
                Task.Run(() => Downloadfile(workDir, tmpDir, queue, readerItem2));
                var readerItem3 = (ReaderItem)null;
                queue.TryDequeue(out readerItem3);
                Task.Run(() => Downloadfile(workDir, tmpDir, queue, readerItem3));
            }
        }

        /// <summary>
        /// Runs one step of a worker. A null item means the queue is empty, and the worker only
        /// checks for overall completion. Otherwise the step reuses an already-unpacked folder or
        /// downloads the tar, and either way ends by taking the next item from the queue.
        /// </summary>
        private void Downloadfile(string workDir,string tmpDir, ConcurrentQueue<ReaderItem> queue,ReaderItem item)
        {
            if(cancle)
                return;

            var model = _containerProvider.Resolve<GReaderModel>();
            if (item != null)
            {
                string dirname = Path.Combine(workDir, item.bidderLicenseNumber);
                // An item counts as ready if its flag is set or its folder already holds the
                // manifest. After a fresh download the folder is deleted once appended, so on
                // later requests the flag is what selects this path.
                if (item.downloaded || (Directory.Exists(dirname) && File.Exists(Path.Combine(dirname, "投标文件.xml"))))
                {
                    // If only the flag is set and the folder is gone, parsing is skipped and the
                    // item is reported as finished.
                    if (Directory.Exists(dirname))
                    {
                        item.downloaded = true;
                        XmlDocument xml = new XmlDocument();
                        xml.Load(Path.Combine(dirname, "投标文件.xml"));
                        var ret = ParsingProInfo(xml, item, dirname);
                        if (!ret)
                        {
                            item.downloaded = false;
                            // The retry count is shared by the cached-folder path and the download
                            // path. Starting from 0, the first two failures give 1 and 2 and
                            // schedule another try; the third gives 3 and warns instead.
                            item.retryDownloadTime++;
                            FileUtil.DirectoryDelete(dirname, 5);
                            if (item.retryDownloadTime < 3)
                            {
                                // The retry task takes this worker's place: once it finishes the
                                // item, it carries on with the queue.
                                Task.Run(() => Downloadfile(workDir, tmpDir, queue, item));
                            }
                            else
                            {
                                // After a warning this worker takes no further items, and the
                                // warning's confirm callback exits the process.
                                WarnCheckFailed(item);
                            }
                            return;
                        }
                    }
                    // The finish message goes out before the next item is taken.
                    _ea.GetEvent<DataEvent>().Publish($"data://DownBidderFinish?bidderLicenseNumber={item.bidderLicenseNumber}");

                    //已经下载完毕,直接开始下一个下载
                    var readerItem = (ReaderItem)null;
                    queue.TryDequeue(out readerItem);
                    Task.Run(() => Downloadfile(workDir, tmpDir, queue, readerItem));
                    return;
                }

                // The tar path joins section id and licence number. Example: section "S1" and
                // licence "L9" give "S1-L9.tar" in tmpDir.
                var tarpath = Path.Combine(tmpDir, item.sectionId + "-" + item.bidderLicenseNumber + ".tar");
                // The item is passed as the callback's sender, so readerItem inside the callback
                // is this same item. All remaining work for the item happens in the callback.
                DownloadFileUtil.DownloadFile(item.plaintextFileUrl, tarpath, item
                    , (int progress, string size, bool completed, object sender) =>
                    {
                        ReaderItem readerItem = (sender as ReaderItem);
                        string tarPath = Path.Combine(tmpDir, item.sectionId + "-" + readerItem.bidderLicenseNumber + ".tar");
                        string unTarPath = Path.Combine(workDir, readerItem.bidderLicenseNumber);
                        //下载  
                        if (!completed)
                        {
                            _ea.GetEvent<DataEvent>().Publish($"data://DownLoadProgress?bidderName={readerItem.bidderName}&progress={progress}&sectionName={readerItem.sectionName}&size={size}&bidderLicenseNumber={readerItem.bidderLicenseNumber}&completed={completed}");
                        }
                        else//下载完成
                        {
                            // A download that reports completion below 100 counts as a failed try
                            // and goes through the same three-try rule.
                            if (progress != 100)
                            {
                                item.retryDownloadTime++;
                                if (item.retryDownloadTime < 3)
                                {
                                    Task.Run(() => Downloadfile(workDir, tmpDir, queue, item));
                                }
                                else
                                {
                                    WarnCheckFailed(item);
                                }
                                return;
                            }

                            //解压
                            var ret = false;
                            // Unpacking, loading the manifest and checking it share one try block.
                            // Any exception leaves ret false and is treated as a failed check.
                            try
                            {
                                TarUtil.unstar(tarPath, unTarPath);
                                XmlDocument xmlDocument1 = new XmlDocument();
                                xmlDocument1.Load(Path.Combine(unTarPath, "投标文件.xml"));
                                ret = ParsingProInfo(xmlDocument1, item, unTarPath);
                            }
                            catch (Exception ex)
                            {
                                Log.Error("解压标书文件失败：" + tarPath, ex);
                            }
                            if (!ret)
                            {
                                item.retryDownloadTime++;
                                // The tar is deleted so the retry downloads it again. The unpacked
                                // folder is left in place, so if it still holds a manifest, the
                                // next try takes the cached-folder path and parses it again.
                                FileUtil.FileDelete(tarPath, 5);
                                if (item.retryDownloadTime < 3)
                                {
                                    Task.Run(() => Downloadfile(workDir, tmpDir, queue, item));
                                }
                                else
                                {
                                    WarnCheckFailed(item);
                                }                                
                                return;
                            }

                            //保存
                            FileUtil.FileDelete(tarPath, 5);

                            //保存实时修改信息
                            SlnService searvice = _containerProvider.Resolve<SlnService>();
                            // With no solution file name, nothing is appended and the unpacked
                            // folder stays in the work directory.
                            if (!string.IsNullOrEmpty(searvice.CurrentSln.FullName))
                            {
                                lock (SavingLocker)
                                {
                                    // The folder is written into the solution file and then
                                    // removed inside the same lock, so two workers never
                                    // interleave these steps.
                                    TarUtil.AppendPath(searvice.CurrentSln.WorkDir, unTarPath, searvice.CurrentSln.FullName);

                                    //更新完成后删除临时文件，以免校验时产生问题
                                    FileUtil.DirectoryDelete(unTarPath, 5);
                                }
                            }

                            // The flag is set only after saving, so the completion check never
                            // counts an item that is still being written.
                            item.downloaded = true;
                            _ea.GetEvent<DataEvent>().Publish($"data://DownBidderFinish?bidderLicenseNumber={readerItem.bidderLicenseNumber}");
                            var readerItem1 = (ReaderItem)null;
                            queue.TryDequeue(out readerItem1);
                            // The next item is started directly rather than on a new task, so it
                            // runs on the callback's thread.
                            Downloadfile(workDir, tmpDir, queue, readerItem1);
                        }
                    });
            }
            else
            {
                // The loop returns at the first item not yet downloaded, so only a worker arriving
                // after every item is flagged goes on.
                for (int i = 0; i < model.Current.Items.Count; i++)
                {
                    var rdItem = model.Current.Items[i];
                    if (!rdItem.downloaded)
                        return;
                }
                // This guards Menus[0]: with an empty item list there is no menu access and no
                // finish message.
                if (model.Current.Items.Count > 0)
                {
                    var config = _containerProvider.Resolve<GConfig>();
                    config.Menus[0].Loaded = true;
                    config.Menus[0].IsSelected = true;

                    _ea.GetEvent<DataEvent>().Publish($"data://GetBidderInfoFinish");
                }
            }
        }

        /// <summary>A bidder's file failed its download or its check three times: the user is told, and the program ends.</summary>
        private void WarnCheckFailed(ReaderItem item)
        {
            // The warning is marshalled to the UI thread because callers run on download tasks.
            Application.Current.Dispatcher.Invoke(delegate
            {
                var searvice = _containerProvider.Resolve<SlnService>();
                searvice.Warning(() =>
                {
                    System.Environment.Exit(0);
                }, $"{item.bidderName}  标书文件校验不通过，请确认后重新下载！", "系统提示", "知道了", null);
            });
        }

        /// <summary>
        /// Rebuilds the item's chant list and document list from the manifest. It returns false if
        /// either element is missing or a listed file is absent under unTarPath. The lists are
        /// cleared first, so a retry does not duplicate entries. On false, the lists keep whatever
        /// was read before the failure.
        /// </summary>
        private bool ParsingProInfo(XmlDocument xmlDoc, ReaderItem readerItem, string unTarPath)
        {
            GReaderModel model = _containerProvider.Resolve<GReaderModel>();

            readerItem.Chants.Clear();
            readerItem.BiddingDocs.Clear();

            XmlElement xmlChants = (XmlElement)xmlDoc.SelectSingleNode("/项目信息/唱标信息");
            XmlElement xmlItems = (XmlElement)xmlDoc.SelectSingleNode("/项目信息/文件列表");

            if (xmlChants != null && xmlChants.ChildNodes != null)
            {
                foreach (XmlElement xmlChant in xmlChants.ChildNodes)
                {
                    readerItem.Chants.Add(new Chant()
                    {
                        fieldName = xmlChant.GetSafeAttribute("字段名称"),
                        fieldId = xmlChant.GetSafeAttribute("字段ID"),
                        fieldType = xmlChant.GetSafeAttribute("字段类型"),
                        fieldDesc = xmlChant.GetSafeAttribute("字段描述")
                    });
                }
            }
            else 
            {
                return false;
            }

            if (xmlItems != null && xmlItems.ChildNodes != null)
            {
                foreach (XmlElement xmlItem in xmlItems.ChildNodes)
                {
                    readerItem.BiddingDocs.Add(new BiddingDoc()
                    {
                        fileType = xmlItem.GetSafeAttribute("文件类型"),
                        fileId = xmlItem.GetSafeAttribute("文件ID"),
                        fileNo = xmlItem.GetSafeAttribute("序号"),
                        fileSecrecyType = xmlItem.GetSafeAttribute("评审类型"),
                        fileName = xmlItem.GetSafeAttribute("文件名称"),
                        filePath = xmlItem.GetSafeAttribute("文件路径"),
                        fileHASH = xmlItem.GetSafeAttribute("文件HASH"),
                        fileSize = xmlItem.GetSafeAttribute("文件大小"),
                        ImportTime = xmlItem.GetSafeAttribute("导入时间"),
                        SignState = xmlItem.GetSafeAttribute("签章状态")
                    });
                    // File paths are checked relative to the unpacked folder. The document is
                    // added before this check, so on failure it stays in the list.
                    if (!File.Exists(Path.Combine(unTarPath, xmlItem.GetSafeAttribute("文件路径"))))
                    {
                        return false;
                    }
                    // Any document whose 评审类型 is 暗标 sets the flag on the current section. Nothing
                    // here ever clears it.
                    if (xmlItem.GetSafeAttribute("评审类型").Equals("暗标"))
                    {
                        model.Current.暗标 = true;
                    }
                }
            }
            else
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Read at the start of each worker step and reset to false whenever bidder info is
        /// requested.
        /// </summary>
        bool cancle = false;

        /// <summary>
        /// Prism calls this before OnInitialized. The API client is registered as a named
        /// singleton, so every Resolve by that name in the handlers returns the same instance.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            RegionCofigLocator.Current = new TalvoRiaRegion();
            containerRegistry.RegisterSingleton<BaseBidApi, WanbaoBidApiClient>("WanbaoBidApiClient");
            containerRegistry.RegisterForNavigation<Views.LoginView>();
        }

        private bool CanNewSln()
        {
            return true;
        }

        private void NewSln()
        {
        }
    }
}
