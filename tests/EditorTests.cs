/*
 * Drives the editor's shared model and view models with a fresh container per test, covering a
 * project saved and reopened, opening-field validation, import size hints and file checks,
 * deleting an imported part, outline grouping with PDF bookmarks, and comparing and applying
 * platform data. Every test resolves GEditorModel from Harness.NewContainer, so the view models
 * read and change the same instance the test fills. FileImportViewModel is found by its full name
 * through reflection, and Import and Get wrap that. The last test needs PlatformStandIn running
 * before the client logs in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using BidderApi.Wanbao.Client;
using BidderEditor.ViewModels;
using Core.Api;
using Core.Model;
using Core.Services;
using Core.Utils;
using Prism.Ioc;
using Xunit;

namespace Tests
{
    public class EditorTests
    {
        [Fact]
        public void NewProjectSavedAndReopenedHoldsTheSameDataAndFiles()
        {
            // A new container per test, so the model and services start empty.
            var c = Harness.NewContainer();
            var sln = c.Resolve<SlnService>();
            var model = c.Resolve<GEditorModel>();
            // Starts a project with no file: the asserts expect both work folders to exist and
            // FullName to stay null until a save target is set.
            sln.CurrentSln.InitSln(null, true);
            Assert.True(Directory.Exists(sln.CurrentSln.WorkDir) && Directory.Exists(sln.CurrentSln.WorkDirTemp));
            Assert.Null(sln.CurrentSln.FullName);
            model.标段信息.标段名称 = "一标段";
            model.开标信息.Add(new 开标信息 { ID = "C1", 名称 = "投标报价", 数据类型 = "数字", 显示内容 = "100" });
            var part = new 文件组成 { ID = "F1", 投标文件组成内容 = "投标函", 导入状态 = "已导入", 文件路径 = "投标文件组成/投标函.PDF", 文件名称 = "投标函.PDF" };
            // PageSetDictionary maps a page number to the bookmark keys set on that page; this
            // entry must come back after reopening.
            part.PageSetDictionary[2] = new List<string> { "商务_业绩" };
            model.文件组成.Add(part);
            model.NavLoaded["BaseInfoView"] = new NavLoaded { Loaded = true };
            // A real two-page PDF at the part's relative path, so the reopened folder is checked
            // for a valid PDF and not just a name.
            Pdfs.Make(Path.Combine(sln.CurrentSln.WorkDir, part.文件路径), 2);

            // As SolutionModule saves: data.json into the work folder, then the work folder into the file.
            File.WriteAllText(Path.Combine(sln.CurrentSln.WorkDir, "data.json"), model.SerializeObjectToJson_NJ());
            // Save needs FullName, and the file gets its own new temp folder.
            sln.CurrentSln.FullName = Path.Combine(TestPaths.NewTempDir(), "项目.wbbs");
            sln.CurrentSln.Save();
            var file = sln.CurrentSln.FullName;
            var oldDir = sln.CurrentSln.WorkDir;
            // Kept so Assert.Same can show that CopyTo fills the existing 文件组成 collection instead
            // of replacing it.
            var shared = model.文件组成;

            // Reopening is expected to unpack into a new work folder and to delete the old one.
            sln.OpenSln(file);
            Assert.NotEqual(oldDir, sln.CurrentSln.WorkDir);
            Assert.False(Directory.Exists(oldDir));
            // The reopened data.json becomes a new model whose values are copied onto the
            // registered singleton.
            File.ReadAllText(Path.Combine(sln.CurrentSln.WorkDir, "data.json")).DeserializeObjectFromJson_NJ<GEditorModel>().CopyTo(model);
            Assert.Same(shared, model.文件组成);
            Assert.Equal("一标段", model.标段信息.标段名称);
            Assert.Equal("100", model.开标信息.Single().显示内容);
            Assert.Equal(new[] { "商务_业绩" }, model.文件组成.Single().PageSetDictionary[2]);
            Assert.True(model.NavLoaded["BaseInfoView"].Loaded);
            Assert.True(Itext5Util.IsPDF(Path.Combine(sln.CurrentSln.WorkDir, "投标文件组成/投标函.PDF")));

            sln.CloseSln();
            Assert.False(sln.CurrentSln.IsLoaded);
            // After CloseSln, clearing the temp cache must leave TempFolder empty, so no work
            // folder may still be held.
            SlnService.TryClearTempCache();
            Assert.Empty(Directory.GetFileSystemEntries(SlnService.TempFolder));
        }

        [Fact]
        public void ChantValuesAreValidatedAndTheStepFollows()
        {
            var c = Harness.NewContainer();
            var model = c.Resolve<GEditorModel>();
            var price = new 开标信息 { 名称 = "投标报价", 数据类型 = "数字", 显示内容 = "100" };
            var period = new 开标信息 { 名称 = "工期", 数据类型 = "文本", 显示内容 = "90日历天" };
            model.开标信息.Add(price);
            model.开标信息.Add(period);
            // HasError is read live: later edits to the items change it with no command run.
            var vm = c.Resolve<BidOpenInfoViewModel>();
            Assert.False(vm.HasError);

            // A single space counts as empty; the message is the item's 名称 followed by the
            // empty-value text.
            period.显示内容 = " ";
            Assert.Equal("工期不能为空", ((System.ComponentModel.IDataErrorInfo)period)["显示内容"]);
            Assert.True(vm.HasError);
            period.显示内容 = "90日历天";
            Assert.False(vm.HasError);
            // With 数据类型 "数字", text that isn't a number fails, and Validate gives the message for
            // one property directly.
            price.显示内容 = "约一百万";
            Assert.Equal("投标报价必须是数字", price.Validate("显示内容"));
            Assert.True(vm.HasError);
        }

        /// <summary>
        /// Sets up a loaded project and returns the container, shared model, service, the reflected
        /// FileImportViewModel and its Type, for Get and reflected commands.
        /// </summary>
        static (IContainerProvider, GEditorModel, SlnService, object, Type) Import()
        {
            var c = Harness.NewContainer();
            var sln = c.Resolve<SlnService>();
            sln.CurrentSln.InitSln(null, true);
            var type = typeof(OutlineViewModel).Assembly.GetType("BidderEditor.ViewModels.FileImportViewModel");
            return (c, c.Resolve<GEditorModel>(), sln, c.Resolve(type), type);
        }

        /// <summary>
        /// A property name the type lacks makes GetProperty return null, and the call then throws
        /// NullReferenceException.
        /// </summary>
        static string Get(object vm, Type type, string name) => (string)type.GetProperty(name).GetValue(vm);

        [Fact]
        public void ImportHintsAndFileChecks()
        {
            var (_, model, sln, vm, type) = Import();
            // MaxFileSize is in MB while part sizes are bytes: 10 MB + 5 MB shows as "15.00 MB"
            // used, and 50 - 15 leaves "35.00 MB" allowed.
            model.MaxFileSize = 50;
            model.文件组成.Add(new 文件组成 { 投标文件组成内容 = "投标函", FileSize = 10 * 1024 * 1024 });
            model.文件组成.Add(new 文件组成 { 投标文件组成内容 = "商务标", FileSize = 5 * 1024 * 1024 });
            Assert.Equal("15.00 MB", Get(vm, type, "FileSize"));
            Assert.Equal("50.00 MB", Get(vm, type, "MaxFileSize"));
            Assert.Equal("35.00 MB", Get(vm, type, "AllowFileSize"));

            // Text saved under a .pdf name fails IsPDF while a real PDF passes, so the check reads
            // content, not the extension.
            var text = Path.Combine(sln.CurrentSln.WorkDir, "假.pdf");
            File.WriteAllText(text, "not a pdf");
            var pdf = Pdfs.Make(Path.Combine(sln.CurrentSln.WorkDir, "真.pdf"), 1);
            Assert.False(Itext5Util.IsPDF(text));
            Assert.True(Itext5Util.IsPDF(pdf));
            Assert.False(Itext5Util.IsSignature(pdf));
        }

        [Fact]
        public void DeletingAPartResetsItAndRebuildsTheBookmarkSummaries()
        {
            var (c, model, sln, vm, type) = Import();
            // Part a starts imported and signed, with a size and import turned off; the delete
            // must return each of these to its not-imported value.
            var a = new 文件组成 { 投标文件组成内容 = "投标函", 文件名称 = "A.PDF", 文件路径 = "A.PDF", 导入状态 = "已导入", 签章状态 = "已签章", 签章数量 = 1, FileSize = 9, ImportIsEnable = false };
            var b = new 文件组成 { 投标文件组成内容 = "商务标", 文件名称 = "B.PDF", 文件路径 = "B.PDF", 导入状态 = "已导入" };
            // Keyed as SettingOutlineViewModel.DoSetBookMark stores them.
            a.PageSetDictionary[3] = new List<string> { "商务_业绩" };
            b.PageSetDictionary[2] = new List<string> { "商务_业绩", "商务_资质" };
            b.PageSetDictionary[7] = new List<string> { "商务_业绩" };
            model.文件组成.Add(a);
            model.文件组成.Add(b);
            // Before the delete, A and B are listed. Afterwards A is gone, and B is rebuilt from
            // its dictionary: key 商务_业绩 sits on pages 2 and 7, giving "B.PDF[2,7] " even though
            // the old text named only page 7.
            var performance = new 评审项目 { 评分项 = "商务", 评分子项 = "业绩", 书签设置结果 = "A.PDF[3] B.PDF[7] " };
            // No part holds a 技术_方案 key, so this item becomes 未设置, which shows that every item is
            // rebuilt, not just those that named A.
            var other = new 评审项目 { 评分项 = "技术", 评分子项 = "方案", 书签设置结果 = "旧" };
            model.评审项目.Add(performance);
            model.评审项目.Add(other);
            Pdfs.Make(Path.Combine(sln.CurrentSln.WorkDir, "A.PDF"), 3);
            // A backup copy beside the file; the delete must remove both.
            File.Copy(Path.Combine(sln.CurrentSln.WorkDir, "A.PDF"), Path.Combine(sln.CurrentSln.WorkDir, "A.PDFbak"));

            ((ICommand)type.GetProperty("DeleteFileCommand").GetValue(vm)).Execute(a);

            Assert.False(File.Exists(Path.Combine(sln.CurrentSln.WorkDir, "A.PDF")) || File.Exists(Path.Combine(sln.CurrentSln.WorkDir, "A.PDFbak")));
            Assert.Equal(("未导入", "无", 0, 0L, true, "无"), (a.导入状态, a.签章状态, a.签章数量, a.FileSize, a.ImportIsEnable, a.文件名称));
            Assert.Empty(a.PageSetDictionary);
            Assert.Equal("B.PDF[2,7] ", performance.书签设置结果);
            Assert.Equal("未设置", other.书签设置结果);
        }

        [Fact]
        public void OutlineGroupsReviewItemsAndBookmarksReplaceAPagesPoints()
        {
            var c = Harness.NewContainer();
            var model = c.Resolve<GEditorModel>();
            model.评审项目.Add(new 评审项目 { 评分项 = "商务", 评分子项 = "资质" });
            model.评审项目.Add(new 评审项目 { 评分项 = "技术", 评分子项 = "方案" });
            model.评审项目.Add(new 评审项目 { 评分项 = "商务", 评分子项 = "业绩" });
            // Groups follow first appearance (商务 before 技术) and are numbered from 1; children
            // don't keep insertion order, since 资质 was added before 业绩 but comes after it.
            var outline = c.Resolve<OutlineViewModel>();
            outline.Init();
            Assert.Equal(new[] { "商务", "技术" }, outline.评审项.Select(g => g.评分项));
            Assert.Equal(new[] { "1", "2" }, outline.评审项.Select(g => g.ID));
            Assert.Equal(new[] { "业绩", "资质" }, outline.评审项[0].Children.Select(x => x.评分子项));
            Assert.False(outline.HasError);
            // Item 2 is 商务/业绩. With specifyPosition on, a 未设置 result makes the outline report an
            // error, and a set result such as "A.PDF[2] " clears it.
            var placed = model.评审项目[2];
            placed.specifyPosition = true;
            placed.书签设置结果 = "未设置";
            Assert.True(outline.HasError);
            placed.书签设置结果 = "A.PDF[2] ";
            Assert.False(outline.HasError);

            // The bookmark steps run on a separate four-page PDF outside any project.
            var pdf = Pdfs.Make(Path.Combine(TestPaths.NewTempDir(), "A.PDF"), 4);
            // As SettingOutlineViewModel sets a page: the page's old points go, the ticked ones are written.
            PdfUtil.AddBookMark(pdf, "评分点", "业绩", 2);
            PdfUtil.AddBookMark(pdf, "评分点", "资质", 3);
            // Removing at page 2 drops only 业绩. 资质 on page 3 stays, and 方案 is appended after it,
            // so children follow insertion order, not page order.
            PdfUtil.RemoveBookMark(pdf, "评分点", 2);
            PdfUtil.AddBookMark(pdf, "评分点", "方案", 2);
            using var reader = new iTextSharp.text.pdf.PdfReader(pdf);
            // SimpleBookmark returns the top-level bookmarks as dictionaries. The points are the
            // Kids of 评分点, each with a Title and a Page string holding the page number and fit
            // mode, such as "3 Fit".
            var points = (IList<System.util.INullValueDictionary<string, object>>)iTextSharp.text.pdf.SimpleBookmark.GetBookmark(reader).Single(b => Equals(b["Title"], "评分点"))["Kids"];
            Assert.Equal(new[] { "资质 3 Fit", "方案 2 Fit" }, points.Select(b => $"{b["Title"]} {b["Page"]}"));
        }

        [Fact]
        public void PlatformChangesAreListedAndApplied()
        {
            PlatformStandIn.EnsureStarted();
            var c = Harness.NewContainer();
            c.RegisterSingleton<BaseBidApi, WanbaoBidApiClient>("WanbaoBidApiClient");
            var api = (WanbaoBidApiClient)c.Resolve<BaseBidApi>("WanbaoBidApiClient");
            Assert.True(api.LoginByName("bidder01", "Passw0rd!", api.GetVerifyCode().Result).Result);
            // The edits below index into the model data this detail call leaves behind.
            api.GetSectionDetail("S2026001").Wait();
            var model = c.Resolve<GEditorModel>();
            // Renames and type changes should count as 有更新. The 导入状态 below and the 显示内容 value are
            // local input and should not.
            model.标段信息.标段名称 = "旧名称";
            model.文件组成[1].投标文件组成内容 = "旧商务标";
            model.文件组成[0].导入状态 = "已导入";
            model.开标信息[1].数据类型 = "数字";
            model.开标信息[0].显示内容 = "100";
            model.评审项目[0].评分子项 = "旧业绩";
            // Items whose IDs the platform doesn't send show up as extra rows at the end, with
            // their old names and a null Src.
            model.文件组成.Add(new 文件组成 { ID = "gone-part", 投标文件组成内容 = "附件" });
            model.开标信息.Add(new 开标信息 { ID = "gone-field", 名称 = "工期", 数据类型 = "数字" });
            model.评审项目.Add(new 评审项目 { ItemId = "gone-item", 评分项 = "信誉", 评分子项 = "获奖" });

            var vm = c.Resolve<UpdateInfoViewModel>();
            vm.GetBidSectionDetail().Wait();
            // Each list follows the model's order, so index 3 in the document and review lists is
            // the extra local item.
            Assert.Equal(new[] { "无更新", "无更新", "有更新", "无更新" }, vm.ProjectInfoDiffs.Select(d => d.ChangedState));
            Assert.Equal(new[] { "无更新", "有更新", "无更新", "有更新" }, vm.BiddingDocDiffs.Select(d => d.ChangedState));
            Assert.Equal(new[] { "无更新", "有更新", "有更新" }, vm.ChantDiffs.Select(d => d.ChangedState));
            Assert.Equal(new[] { "有更新", "无更新", "无更新", "有更新" }, vm.ReviewItemDiffs.Select(d => d.ChangedState));
            Assert.Equal(("gone-part", "附件", null), (vm.BiddingDocDiffs[3].fileId, vm.BiddingDocDiffs[3].OldName, vm.BiddingDocDiffs[3].Src));
            Assert.Equal(("gone-field", "工期", null), (vm.ChantDiffs[2].fileId, vm.ChantDiffs[2].OldName, vm.ChantDiffs[2].Src));
            Assert.Equal(("gone-item", "信誉", "获奖", null), (vm.ReviewItemDiffs[3].fileId, vm.ReviewItemDiffs[3].OldName, vm.ReviewItemDiffs[3].OldSubName, vm.ReviewItemDiffs[3].Src));
            Assert.True(model.DataNeedUpdate);

            // Applying takes back the platform's names and types and drops the extra items, but
            // keeps local 导入状态 and 显示内容.
            vm.UpdateCommand.Execute(null);
            Assert.False(model.DataNeedUpdate);
            Assert.Equal("示例道路改造工程施工一标段", model.标段信息.标段名称);
            Assert.Equal(new[] { "投标函", "商务标", "技术标" }, model.文件组成.Select(f => f.投标文件组成内容));
            Assert.Equal("已导入", model.文件组成[0].导入状态);
            Assert.Equal(("文本", "100"), (model.开标信息[1].数据类型, model.开标信息[0].显示内容));
            Assert.Equal("类似业绩", model.评审项目[0].评分子项);
            Assert.DoesNotContain(model.开标信息, x => x.ID == "gone-field");
            Assert.DoesNotContain(model.评审项目, x => x.ItemId == "gone-item");
        }
    }
}
