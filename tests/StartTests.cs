/*
 * Covers module discovery and startup, and the step checks behind the editor's navigation menu.
 * ModuleCatalog finds the modules, which are resolved from a test container and initialized; after
 * that, GConfig holds the menu tree. BidderEditorModule.hasError reports, for each view, whether
 * its data in GEditorModel is incomplete. SolutionModule.updateMenus and ItemMenu turn model state
 * into menu visibility, names, Loaded and HasError. Each test builds its own container through
 * Harness, so no model or config is shared between tests.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using BidderEditor;
using BidderMaker.ViewModels;
using BidderRegion.TalvoRia;
using Core.Model;
using Core.Prism;
using Core.Services;
using Core.UI.Nav;
using Prism.Modularity;
using Security.Selbero;
using Solution;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void CatalogOrdersTheModulesAndTheirStartBuildsTheMenus()
        {
            var types = ModuleCatalog.FindModules(AppContext.BaseDirectory, "Maker");
            // The first two modules are compared after sorting by name, so their order relative to
            // each other is not fixed; the editor module and then the security module must follow.
            Assert.Equal(new[] { typeof(SolutionModule), typeof(TalvoRiaRegionModule) }, types.Take(2).OrderBy(t => t.Name));
            Assert.Equal(new[] { typeof(BidderEditorModule), typeof(SecurityModule) }, types.Skip(2));
            // For "Reader", only these two of the four types remain.
            Assert.Equal(new[] { typeof(TalvoRiaRegionModule), typeof(SecurityModule) }, ModuleCatalog.Order(types, "Reader"));

            var container = Harness.NewContainer();
            var modules = types.Select(t => (IModule)container.Resolve(t)).ToList();
            // The other modules' RegisterTypes register WPF views, which can't load here.
            new SecurityModule().RegisterTypes(container);
            // Menus are read only after every module's OnInitialized has run.
            foreach (var module in modules) module.OnInitialized(container);

            var menus = container.Resolve<GConfig>().Menus;
            Assert.Equal(new[] { "编制投标文件", "生成投标文件" }, menus.Select(m => m.Name));
            Assert.Equal(new[] { "项目基本信息", "填写唱标信息", "文件导入", "设置评审书签", "文件电子签章" }, menus[0].Items.Select(m => m.Name));
            Assert.Equal(new[] { "生成加密标书" }, menus[1].Items.Select(m => m.Name));
            Assert.Equal("BidderEncryptionView", menus[1].Items[0].Path);
        }

        static (BidderEditorModule, GEditorModel, GConfig) Editor()
        {
            var container = Harness.NewContainer();
            var editor = new BidderEditorModule();
            editor.OnInitialized(container);
            return (editor, container.Resolve<GEditorModel>(), container.Resolve<GConfig>());
        }

        [Fact]
        public void EachStepIsFlaggedUntilItsDataIsComplete()
        {
            var (editor, model, _) = Editor();
            var chant = new 开标信息 { 名称 = "投标报价", 数据类型 = "数字" };
            model.开标信息.Add(chant);
            // A 数字 entry is flagged while it has no 显示内容, and also while its text is not a number,
            // such as "一百"; "100.5" passes.
            Assert.True(editor.hasError("BidOpenInfoView"));
            chant.显示内容 = "一百";
            Assert.True(editor.hasError("BidOpenInfoView"));
            chant.显示内容 = "100.5";
            Assert.False(editor.hasError("BidOpenInfoView"));

            var open = new 文件组成 { 投标文件组成内容 = "投标函", 类型 = "明标" };
            var sealedPart = new 文件组成 { 投标文件组成内容 = "技术标", 类型 = "暗标", 导入状态 = "已导入", 签章状态 = "无需签章" };
            model.文件组成.Add(open);
            model.文件组成.Add(sealedPart);
            // The 明标 part is not yet imported, so the import step is flagged and the encryption
            // step is too. The signature step is not flagged, since no imported part is 未签章 yet.
            Assert.True(editor.hasError("FileImportView"));
            Assert.False(editor.hasError("SignatureView"));
            Assert.True(editor.hasError("BidderEncryptionView"));
            open.导入状态 = "已导入";
            open.签章状态 = "未签章";
            Assert.False(editor.hasError("FileImportView"));
            Assert.True(editor.hasError("SignatureView"));
            open.签章状态 = "已签章";
            Assert.False(editor.hasError("SignatureView"));

            var item = new 评审项目 { 评分项 = "商务", 评分子项 = "业绩", 书签设置结果 = "未设置" };
            model.评审项目.Add(item);
            // An item whose 书签设置结果 is "未设置" is flagged only once specifyPosition is set, and while
            // it is flagged the encryption step is flagged as well.
            Assert.False(editor.hasError("OutlineView"));
            item.specifyPosition = true;
            Assert.True(editor.hasError("OutlineView"));
            Assert.True(editor.hasError("BidderEncryptionView"));
            // A result that names a file with a page in brackets clears both flags.
            item.书签设置结果 = "投标函.PDF[3] ";
            Assert.False(editor.hasError("OutlineView"));
            Assert.False(editor.hasError("BidderEncryptionView"));
            // A view name that has no rule counts as having an error.
            Assert.True(editor.hasError("NoSuchView"));
        }

        [Fact]
        public void UpdateMenusFollowsTheProject()
        {
            var (editor, model, config) = Editor();
            var steps = config.Menus[0].Items;
            var outline = steps.Single(m => m.Path == "OutlineView");
            var chants = steps.Single(m => m.Path == "BidOpenInfoView");
            var encryption = config.Menus[1].Items[0];
            var solution = new SolutionModule();

            // NeedEncrypt 0 renames the last step to "生成标书", and 1 sets it back to "生成加密标书".
            model.项目信息.NeedEncrypt = 0;
            // Each menu's Loaded comes from the model's NavLoaded entry for its path, so a path
            // with no entry stays not loaded.
            model.NavLoaded["FileImportView"] = new NavLoaded { Loaded = true };
            // With no 评审项目 and no 开标信息, the OutlineView and BidOpenInfoView steps are hidden.
            solution.updateMenus(config.Menus);
            Assert.False(outline.Visible);
            Assert.False(chants.Visible);
            Assert.Equal("生成标书", encryption.Name);
            Assert.True(steps.Single(m => m.Path == "FileImportView").Loaded);
            Assert.False(outline.Loaded);

            model.评审项目.Add(new 评审项目 { 评分项 = "商务", 评分子项 = "业绩" });
            model.开标信息.Add(new 开标信息 { 名称 = "投标报价" });
            model.项目信息.NeedEncrypt = 1;
            solution.updateMenus(config.Menus);
            Assert.True(outline.Visible);
            Assert.True(chants.Visible);
            Assert.Equal("生成加密标书", encryption.Name);
        }

        [Fact]
        public void AMenuShowsItsErrorMarkOnceLoaded()
        {
            var (_, model, config) = Editor();
            var import = config.Menus[0].Items.Single(m => m.Path == "FileImportView");
            model.文件组成.Add(new 文件组成 { 投标文件组成内容 = "投标函" });
            var raised = 0;
            import.PropertyChanged += (s, e) => raised += e.PropertyName == nameof(ItemMenu.HasError) ? 1 : 0;

            // HasError stays false until the menu is loaded, even though the part is not imported.
            Assert.False(import.HasError);
            import.Loaded = true;
            // Setting Loaded both turns HasError on and records the load in the model's NavLoaded.
            Assert.True(import.HasError);
            Assert.True(model.NavLoaded["FileImportView"].Loaded);
            model.文件组成[0].导入状态 = "已导入";
            import.RefreshError();
            // RefreshError recomputes the mark after the model change. A raised count of 2 means
            // one HasError notification when the mark turned on and one when it turned off.
            Assert.False(import.HasError);
            Assert.Equal(2, raised);

            // The mark a binding shows follows a step corrected while shown, once the user leaves it.
            var chants = config.Menus[0].Items.Single(m => m.Path == "BidOpenInfoView");
            model.开标信息.Add(new 开标信息 { 名称 = "投标报价", 数据类型 = "数字" });
            bool? shown = null;
            chants.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(ItemMenu.HasError)) shown = chants.HasError; };
            // Selecting the step raises HasError with true while its 数字 entry is empty.
            chants.IsSelected = true;
            Assert.True(shown);
            model.开标信息[0].显示内容 = "100";
            chants.IsSelected = false;
            // The fix made while the step was selected shows only once the step is deselected,
            // which raises HasError again with false.
            Assert.False(shown);
        }

        [Fact]
        public void OpenWorkFolderOpensTheProjectsWorkDir()
        {
            var container = Harness.NewContainer();
            var sln = container.Resolve<SlnService>();
            sln.CurrentSln.InitSln(null, true);
            var bin = TestPaths.NewTempDir();
            var opened = Path.Combine(bin, "opened");
            // A fake xdg-open placed first on PATH writes its first argument to a file, which
            // records what the command asked to open.
            File.WriteAllText(Path.Combine(bin, "xdg-open"), $"#!/bin/sh\necho \"$1\" > {opened}\n");
            File.SetUnixFileMode(Path.Combine(bin, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            var path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                container.Resolve<MainWindowViewModel>().OpenTmpCommand.Execute(null);
                // The opener may run in the background, so the file is polled up to 50 times at
                // 100 ms, about 5 seconds.
                for (var i = 0; i < 50 && !File.Exists(opened); i++) System.Threading.Thread.Sleep(100);
                Assert.Equal(sln.CurrentSln.WorkDir, File.ReadAllText(opened).Trim());
            }
            finally
            {
                // PATH is process-wide, so it is restored even when an assertion fails.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }
    }
}
