/*
 * Drives the program's modules against the running platform server through the event aggregator.
 * Each test subscribes for a reply, publishes a URL-style request and waits, then checks the
 * shared models and TestSlnService's recorded messages. Start registers the platform client under
 * its name before initializing the region and solution modules on a fresh container. The tests
 * cover login by password and SMS, section listing and detail, list filtering, update checks, and
 * fetching bidders' files into the project file.
 */
using System;
using System.ComponentModel;
using System.Formats.Tar;
using System.IO;
using System.Linq;
using System.Threading;
using BidderApi.Wanbao.Client;
using BidderEditor;
using BidderEditor.ViewModels;
using BidderMaker.ViewModels;
using BidderRegion.TalvoRia;
using Core.Api;
using Core.Events;
using Core.Model;
using Core.Services;
using Core.UI.Pdf;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Solution;
using Xunit;

namespace Tests
{
    /// <summary>The region's settings, with the platform at another address.</summary>
    class MovedRegion : TalvoRiaRegion
    {
        /// <summary>
        /// Only baseUrl moves; every other setting comes from the base region.
        /// </summary>
        public override string Get(string item, string def) => item == "baseUrl" ? "http://127.0.0.1:9" : base.Get(item, def);
    }

    public class PlatformTests
    {
        static PrismContainer Start()
        {
            PlatformStandIn.EnsureStarted();
            var container = Harness.NewContainer();
            container.RegisterSingleton<BaseBidApi, WanbaoBidApiClient>("WanbaoBidApiClient");
            // Only OnInitialized is run on each module, wiring it to this container.
            foreach (IModule module in new IModule[] { new TalvoRiaRegionModule(), new SolutionModule() }) module.OnInitialized(container);
            return container;
        }

        static void Publish<TEvent>(IContainerProvider c, string url) where TEvent : PubSubEvent<string>, new()
            => c.Resolve<IEventAggregator>().GetEvent<TEvent>().Publish(url);

        static WanbaoBidApiClient Api(IContainerProvider c) => (WanbaoBidApiClient)c.Resolve<BaseBidApi>("WanbaoBidApiClient");

        [Fact]
        public void NewProjectFromTheSectionList()
        {
            var c = Start();
            var api = Api(c);
            var sln = (TestSlnService)c.Resolve<SlnService>();
            // A wrong password returns false, and the error text reaches the user as a recorded
            // message.
            Assert.False(api.LoginByName("bidder01", "wrong", api.GetVerifyCode().Result).Result);
            Assert.Contains("用户名或密码错误", sln.Messages);

            // Subscribed before publishing, so the reply can't come before the wait starts.
            var listed = PlatformStandIn.Next<DataEvent>(c, "data://GetSectionListSucessed");
            Publish<OauthEvent>(c, $"oauth://LoginByName?Name=bidder01&Password=Passw0rd!&VerifyCode={api.GetVerifyCode().Result}");
            PlatformStandIn.Wait(listed);
            Assert.True(sln.ShowDialog);
            var model = c.Resolve<GEditorModel>();
            Assert.Equal(new[] { "BD-2026-001", "BD-2026-002" }, model.标段列表.Select(s => s.标段编号));

            var create = PlatformStandIn.Next<DataEvent>(c, "data://CreateSln");
            // Opening a section should publish CreateSln with its id and load a new project that
            // has a work folder.
            c.Resolve<ProjectListViewModel>().OpenCommand.Execute(model.标段列表[0]);
            Assert.Equal("data://CreateSln?sectionId=S2026001", PlatformStandIn.Wait(create));
            Assert.True(sln.CurrentSln.IsLoaded && Directory.Exists(sln.CurrentSln.WorkDir));

            // SolutionModule asks for the detail once its WPF menu refresh has run, which can't here:
            // the refresh is run by hand, after a project that needed no encryption.
            new BidderEditorModule().OnInitialized(c);
            var menus = c.Resolve<GConfig>().Menus;
            // Starting from 0 lets the test see the detail set NeedEncrypt to 1 and the second
            // menu's first item take the name 生成加密标书.
            model.项目信息.NeedEncrypt = 0;
            new SolutionModule().updateMenus(menus);
            var baseInfo = c.Resolve<BaseInfoViewModel>();
            var changed = new System.Collections.Generic.List<string>();
            // Records notifications to check that BaseInfoViewModel raises 标段名称 itself, not just
            // that the model changed.
            baseInfo.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            var detail = PlatformStandIn.Next<DataEvent>(c, "data://GetSectionDetailSucessed");
            Publish<DataEvent>(c, "data://GetSectionDetail?sectionId=S2026001");
            PlatformStandIn.Wait(detail);
            Assert.True(menus[0].Items.Single(m => m.Path == "BidOpenInfoView").Visible);
            Assert.True(menus[0].Items.Single(m => m.Path == "OutlineView").Visible);
            Assert.Equal("生成加密标书", menus[1].Items[0].Name);
            Assert.Equal("示例道路改造工程施工一标段", baseInfo.标段名称);
            Assert.Contains("标段名称", changed);
            Assert.Equal("示例道路改造工程", model.项目信息.项目名称);
            Assert.Equal(1, model.项目信息.NeedEncrypt);
            Assert.Equal("示例道路改造工程施工一标段", model.标段信息.标段名称);
            Assert.Equal("示例建设工程有限公司", model.投标单位信息.单位名称);
            Assert.Equal(new[] { "投标报价", "工期" }, model.开标信息.Select(x => x.名称));
            Assert.Equal(new[] { "明标", "明标", "暗标" }, model.文件组成.Select(x => x.类型));
            Assert.Equal(3, model.评审项目.Count);
            // The sizes are longs, so 50L and 10L keep the tuple types equal; int literals would
            // fail the comparison.
            Assert.Equal(("SM4", 50L, 10L), (model.EncryptAlgorithm, model.MaxFileSize, model.ToubuaohanFileSize));
        }

        [Fact]
        public void LoginBySmsCodeTheStandInSent()
        {
            var c = Start();
            var api = Api(c);
            // The send reply confirms the SMS went out before the outbox is read.
            var sent = PlatformStandIn.Next<OauthEvent>(c, "oauth://SendSmsSucessed");
            Publish<OauthEvent>(c, "oauth://SendSms?Phone=13800000001");
            PlatformStandIn.Wait(sent);
            // A code the server didn't send fails the login.
            Assert.False(api.LoginBySms("13800000001", "000000x").Result);

            var loggedIn = PlatformStandIn.Next<OauthEvent>(c, "oauth://LoginSucessed");
            Publish<OauthEvent>(c, $"oauth://LoginBySms?Phone=13800000001&VerifyCode={PlatformStandIn.SmsTo("13800000001")}");
            PlatformStandIn.Wait(loggedIn);
        }

        [Fact]
        public void SectionListQueryNeedsBothFiltersAndResetRestoresAll()
        {
            var c = Start();
            var model = c.Resolve<GEditorModel>();
            // The name filter matches 项目名称 and the number filter matches 项目编号.
            model.标段列表.Add(new 标段信息 { ID = "1", 标段名称 = "道路工程一标段", 标段编号 = "BD-001" });
            model.标段列表.Add(new 标段信息 { ID = "2", 标段名称 = "道路工程二标段", 标段编号 = "BD-002" });
            model.标段列表.Add(new 标段信息 { ID = "3", 标段名称 = "桥梁工程", 标段编号 = "QL-002" });
            var list = c.Resolve<ProjectListViewModel>();

            list.项目名称 = "道路";
            list.QueryCommand.Execute(null);
            Assert.Equal(new[] { "1", "2" }, list.标段列表.Select(s => s.ID));
            // Both filters then apply together: QL-002 matches 002 but not 道路, so only ID 2 is
            // left.
            list.项目编号 = "002";
            list.QueryCommand.Execute(null);
            Assert.Equal(new[] { "2" }, list.标段列表.Select(s => s.ID));
            list.ResetCommand.Execute(null);
            Assert.Equal(3, list.标段列表.Count);
            Assert.Equal(("", ""), (list.项目名称, list.项目编号));
        }

        [Fact]
        public void UpdateCheckShowsThePlatformsVersionOrFails()
        {
            var c = Start();
            var update = c.Resolve<UpdateDownloadViewModel>();
            var changed = new System.Collections.Generic.List<string>();
            ((INotifyPropertyChanged)update).PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // Both the success reply and the error reply begin with GetUpdateInfo, so this prefix
            // catches either; the request itself uses lower-case getUpdateInfo.
            var answer = PlatformStandIn.Next<UpgradeEvent>(c, "update://GetUpdateInfo");
            Publish<UpgradeEvent>(c, "update://getUpdateInfo?appId=bidder-maker");

            Assert.StartsWith("update://GetUpdateInfoSucessed?notice=修复若干问题", PlatformStandIn.Wait(answer));
            Assert.Equal("V1.0.1", update.version);
            Assert.Equal(PlatformStandIn.Url + "/files/MakerSetup.exe", update.updateUrl);
            Assert.False(update.forcedStatus);
            Assert.Contains("version", changed);
            Assert.True(c.Resolve<SlnService>().ShowBigContent);

            // The stand-in's installer carries no trusted signature: it is not run.
            var sln = (TestSlnService)c.Resolve<SlnService>();
            update.ConfirmCommond.Execute(null);
            // The install runs off the test thread, so this polls for the message for up to 200 ×
            // 50 ms, which is 10 s.
            for (var i = 0; i < 200 && !sln.Messages.Contains("安装包签名校验失败，已停止更新"); i++) Thread.Sleep(50);
            Assert.Contains("安装包签名校验失败，已停止更新", sln.Messages);
            // The failed check also turns ShowBigContent off again.
            Assert.False(sln.ShowBigContent);

            // At the moved address the same request must end in GetUpdateInfoError; the next
            // NewContainer puts the region back.
            RegionCofigLocator.Current = new MovedRegion();
            var failed = PlatformStandIn.Next<UpgradeEvent>(c, "update://GetUpdateInfoError");
            Publish<UpgradeEvent>(c, "update://getUpdateInfo?appId=bidder-maker");
            PlatformStandIn.Wait(failed);
        }

        [Fact]
        public void BiddersFilesAreFetchedCheckedAndAppendedToTheProject()
        {
            var c = Start();
            var api = Api(c);
            Assert.True(api.LoginByName("bidder01", "Passw0rd!", api.GetVerifyCode().Result).Result);
            // The project needs a saved file, since the fetched bidder files are expected as tar
            // entries in it, which Entries lists.
            var sln = c.Resolve<SlnService>().CurrentSln;
            sln.InitSln(null, true);
            sln.FullName = Path.Combine(TestPaths.NewTempDir(), "reader.wbbs");
            sln.Save();

            var finished = PlatformStandIn.Next<DataEvent>(c, "data://GetBidderInfoFinish");
            Publish<DataEvent>(c, "data://GetBidderInfo?sectionId=S2026001");
            PlatformStandIn.Wait(finished);
            var reader = c.Resolve<GReaderModel>();
            // Each bidder has one Chants entry, holding its price text in fieldDesc.
            Assert.Equal(new[] { "1280000", "1350000" }, reader.Current.Items.Select(i => i.Chants.Single().fieldDesc));
            Assert.All(reader.Current.Items, i => Assert.True(i.downloaded));
            var names = Entries(sln.FullName);
            Assert.Contains("S2026001/91110000MA01ABCD1X/投标文件.xml", names);
            Assert.Contains("S2026001/91110000MA02EFGH2Y/投标函.PDF", names);

            // This section's bidder file is expected not to download, so the test waits for the
            // section to appear and then for three retries.
            Publish<DataEvent>(c, "data://GetBidderInfo?sectionId=S2026002");
            for (var i = 0; i < 100 && !reader.标段列表.Any(s => s.ID == "S2026002"); i++) Thread.Sleep(50);
            var broken = reader.标段列表.Single(s => s.ID == "S2026002").Items.Single();
            for (var i = 0; i < 200 && broken.retryDownloadTime < 3; i++) Thread.Sleep(50);
            // The extra half second gives a fourth try time to show, so the count is checked as
            // exactly 3.
            Thread.Sleep(500);
            Assert.Equal(3, broken.retryDownloadTime);
            Assert.False(broken.downloaded);

            // A file the platform doesn't serve: its download is tried three times, not forever.
            var lost = new Core.Model.Reader.ReaderItem { bidderName = "示例建设工程有限公司", bidderLicenseNumber = "none", plaintextFileUrl = PlatformStandIn.Url + "/files/S2026001/none.tar", sectionId = "S2026001" };
            // Added to the section that was already fetched, which is then fetched again so its
            // URL gets tried.
            reader.标段列表.Single(s => s.ID == "S2026001").Items.Add(lost);
            Publish<DataEvent>(c, "data://GetBidderInfo?sectionId=S2026001");
            for (var i = 0; i < 200 && lost.retryDownloadTime < 3; i++) Thread.Sleep(50);
            Thread.Sleep(500);
            Assert.Equal(3, lost.retryDownloadTime);
        }

        static string[] Entries(string tar)
        {
            // Lists entry names in file order; the reader owns the stream and closes it on
            // dispose.
            using var reader = new TarReader(File.OpenRead(tar));
            var names = new System.Collections.Generic.List<string>();
            TarEntry entry;
            while ((entry = reader.GetNextEntry()) != null) names.Add(entry.Name);
            return names.ToArray();
        }
    }
}
