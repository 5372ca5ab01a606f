using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Core;
using Core.Command;
using Core.Events;
using Core.Model;
using Core.Prism;
using Core.Services;
using Core.UI.Nav;
using Core.Utils;

using Microsoft.Win32;

using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

using Solution.ViewModels;
using Solution.Views;

namespace Solution
{
    [Priority(100, "Maker")]
    public class SolutionModule : IModule
    {
        /// <summary>
        /// Set in OnInitialized. Every handler except updateMenus resolves its services through
        /// this field, so none of them may run before initialization.
        /// </summary>
        IContainerProvider _containerProvider;
        IEventAggregator _ea;
        IApplicationCommands ApplicationCommands;

        public void OnInitialized(IContainerProvider containerProvider)
        {
            _containerProvider = containerProvider;
            _ea = containerProvider.Resolve<IEventAggregator>();
            _ea.GetEvent<DataEvent>().Subscribe(DataEventReceived);
            _ea.GetEvent<OauthEvent>().Subscribe(OauthEventReceived);
            ApplicationCommands = containerProvider.Resolve<IApplicationCommands>();
            // The composite command's parameter reaches Open as the file path and Save as the
            // alert text. Both can-execute checks return true, so these children never disable the
            // composite commands.
            DelegateCommand<string> openCmd = new DelegateCommand<string>(Open, CanOpen);
            ApplicationCommands.OpenCommand.RegisterCommand(openCmd);
            DelegateCommand<string> saveCmd = new DelegateCommand<string>(Save, CanSave);
            ApplicationCommands.SaveCommand.RegisterCommand(saveCmd);

            DelegateCommand newSlnCmd = new DelegateCommand(NewSln, CanNewSln);
            ApplicationCommands.NewCommand.RegisterCommand(newSlnCmd);
        }

        /// <summary>
        /// Walks the menu tree depth-first. A child collection is handled by a recursive call
        /// before the special-menu checks run for the current item. The three special menus are
        /// looked up only in the collection at the current level, so a nested one is updated by the
        /// call made on its parent's Items. Callers in this class run it on the UI dispatcher.
        /// </summary>
        public void updateMenus(ObservableCollection<ItemMenu> Menus)
        {

            GEditorModel data = ContainerLocator.Container.Resolve<GEditorModel>();
            ItemMenu outlineViewMenu = null;
            ItemMenu BidderEncryptionViewMenu = null;
            ItemMenu BidOpenInfoViewMenu = null;
            // If two items at one level share a Path, the later one is the one updated.
            foreach (var item in Menus)
            {
                // Items with no Path, or with a Path not yet in NavLoaded, keep their current
                // Loaded flag.
                if (!String.IsNullOrEmpty(item.Path) && data.NavLoaded.ContainsKey(item.Path))
                {
                    item.Loaded = data.NavLoaded[item.Path].Loaded;
                    item.RefreshError();
                }
                if (item.HasItems)
                {
                    updateMenus(item.Items);
                }

                if (item.Path != null && item.Path.Equals("OutlineView"))
                {
                    outlineViewMenu = item;
                }
                if (item.Path != null && item.Path.Equals("BidderEncryptionView"))
                {
                    BidderEncryptionViewMenu = item;
                }
                if (item.Path != null && item.Path.Equals("BidOpenInfoView"))
                {
                    BidOpenInfoViewMenu = item;
                }
            }

            // Visibility is set in both directions, so the menu reappears once 评审项目 gains entries.
            // With a Count of 0 it is hidden, and with a Count of 3 it is shown.
            if (outlineViewMenu != null)
            {
                if (data.评审项目.Count == 0)
                {
                    outlineViewMenu.Visible = false;
                }
                else
                {
                    outlineViewMenu.Visible = true;
                }
            }
            // The caption follows NeedEncrypt both ways.
            if (BidderEncryptionViewMenu != null)
            {
                // Only exactly 0 gives the plain caption. Any other value, such as 1 or 2, gives
                // the encrypted one.
                if (data.项目信息.NeedEncrypt == 0)
                {
                    BidderEncryptionViewMenu.Name = "生成标书";
                }
                else
                {
                    BidderEncryptionViewMenu.Name = "生成加密标书";
                }
            }

            // Like the outline menu, this one is shown only while there is at least one 唱标 field.
            if (BidOpenInfoViewMenu != null)
            {
                if (data.开标信息.Count == 0)
                {
                    BidOpenInfoViewMenu.Visible = false;
                }
                else
                {
                    BidOpenInfoViewMenu.Visible = true;
                }
            }
        }

        /// <summary>
        /// Prepares the UI for the project now in CurrentSln. It resets the menus and NavLoaded,
        /// then copies data.json from the work directory into the shared GEditorModel instance, so
        /// holders of that instance see the loaded values. If the file is missing, nothing is
        /// copied. It reads CurrentSln.WorkDir, so it has to follow OpenSln or InitSln.
        /// </summary>
        public void AfterOpenSln()
        {
            SlnService slnService = _containerProvider.Resolve<SlnService>();
            GConfig config = _containerProvider.Resolve<GConfig>();
            config.resetMenus(config.Menus);
            GEditorModel data = _containerProvider.Resolve<GEditorModel>();
            // Clearing this stops updateMenus from restoring Loaded flags left over from the
            // previous project.
            data.NavLoaded.Clear();
            string json_file = Path.Combine(slnService.CurrentSln.WorkDir, "data.json");
            if (File.Exists(json_file))
            {
                GEditorModel fromJson = File.ReadAllText(json_file).DeserializeObjectFromJson_NJ<GEditorModel>();
                fromJson.CopyTo(data);
            }
            // Invoke blocks until the UI work is done. As a result, the menus are updated before
            // the dialog and full window are closed by the second call.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // This requires Menus[0] to have at least one child; otherwise the indexer throws
                // here.
                config.Menus[0].Items[0].Loaded = true;
                config.Menus[0].Items[0].IsSelected = true;
                updateMenus(config.Menus);
            });
            Application.Current.Dispatcher.Invoke(() =>
            {
                slnService.CloseDialog();
                slnService.CloseFullWindow();
            });
            mockData();
            // Only a project that already has a file name triggers the info update.
            if(!String.IsNullOrEmpty(slnService.CurrentSln.FullName))
            {
                ApplicationCommands.UpdateInfoCommand.Execute("b");
            }
        }

        private bool CanNewSln()
        {
            return true;
        }

        private void NewSln()
        {
            _ea.GetEvent<OauthEvent>().Publish("oauth://Login");
        }

        /// <summary>
        /// Returns true when the data was saved, and false when no project is loaded or the file
        /// dialog is cancelled. The alert text is compared with Boolean.TrueString, so only the
        /// exact text "True" shows the success message; "true", "False", null and empty stay
        /// silent. With showChoiceFile false, an unnamed project only gets data.json written, and
        /// the method returns true.
        /// </summary>
        private bool SaveAs(string alert="False",bool showChoiceFile=false)
        {
            GEditorModel data = _containerProvider.Resolve<GEditorModel>();
            string json = data.SerializeObjectToJson_NJ();
            SlnService slnService = _containerProvider.Resolve<SlnService>();
            if(slnService.CurrentSln.IsLoaded)
            {
                // data.json is written before any dialog appears, so it is updated even when the
                // dialog is later cancelled and false is returned.
                File.WriteAllText(Path.Combine(slnService.CurrentSln.WorkDir, "data.json"), json);
                if (String.IsNullOrEmpty(slnService.CurrentSln.FullName))
                {
                    //保存文件，而不是 fileBackup“另存为对话框”
                    if (!showChoiceFile)
                        return true;

                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    var filter = "保存文件|*.wbbs";
                    saveFileDialog.Title = "选择要保存的文件名";
                    saveFileDialog.Filter = filter;
                    saveFileDialog.ValidateNames = true;//验证用户输入是否是一个有效的Windows文件名
                    saveFileDialog.OverwritePrompt = false;//当用户保存文件时指定文件已存在，则显示警告。
                    // Suggests a name built from 标段名称 with characters invalid in file names
                    // removed.
                    saveFileDialog.FileName = $"(编辑保存文件){FileUtil.RemoveInvalidFileNameChars(data.标段信息.标段名称)}";
                    if (saveFileDialog.ShowDialog() == true)
                    {
                        // FullName is set before Save runs, so the project now counts as named and
                        // later saves take the direct branch without a dialog.
                        slnService.CurrentSln.FullName = saveFileDialog.FileName;
                        slnService.Loading(()=> {
                            slnService.CurrentSln.Save();
                        }, "正在保存文件,请稍候……");

                        if (!String.IsNullOrEmpty(alert)&& alert.Equals(Boolean.TrueString))
                        {
                            //提示保存成功
                            slnService.Success(() => {
                            }, "文件保存成功！", "系统提示", "知道了");
                        }

                        return true;
                    }
                    // Callers such as Open and CreateSln treat false as a cancel and stop.
                    return false;
                }
                else
                {
                    //直接保存
                    slnService.Loading(() => {
                        // A named project is saved in place without asking for a file.
                        slnService.CurrentSln.Save();
                    }, "正在保存文件,请稍候……");

                    if (!String.IsNullOrEmpty(alert) && alert.Equals(Boolean.TrueString))
                    {
                        //提示保存成功
                        slnService.Success(() => {

                        }, "文件保存成功！", "系统提示", "知道了");
                    }
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Always allows the file dialog for an unnamed project. The command parameter is passed
        /// through as the alert text.
        /// </summary>
        private void Save(string alert = null)
        {
            SaveAs(alert, true);
        }
        private bool CanSave(string alert)
        {
            return true;
        }

        private bool CanOpen(string path)
        {
            return true;

        }

        /// <summary>
        /// A failed open closes what was half opened and tells the user why. An empty path asks the
        /// user to pick a file with a dialog.
        /// </summary>
        private void doOpen(string path)
        {
            try
            {
                if (String.IsNullOrEmpty(path))
                {
                    // If the dialog is cancelled, nothing is opened and nothing is closed.
                    OpenFileDialog dlg = new OpenFileDialog();
                    var filter = "保存文件|*.wbbs";
                    dlg.Filter = filter;
                    if (dlg.ShowDialog() == true)
                    {
                        SlnService slnService = _containerProvider.Resolve<SlnService>();
                        slnService.Loading(() => {
                            slnService.OpenSln(dlg.FileName);

                            // AfterOpenSln reads CurrentSln.WorkDir and FullName, so it has to
                            // come after OpenSln.
                            AfterOpenSln();
                            mockData();
                        }, "正在准备文件,请稍候……");
                    }
                }
                else
                {
                    SlnService slnService = _containerProvider.Resolve<SlnService>();
                    slnService.Loading(() => {
                        slnService.OpenSln(path);

                        AfterOpenSln();

                        mockData();
                    }, "正在准备文件,请稍候……");

                }
            }
            catch(Exception ex)
            {
                Log.Error("打开文件失败", ex);
                SlnService slnService = _containerProvider.Resolve<SlnService>();
                // The catch sees only exceptions that propagate out of Loading. It closes whatever
                // was half opened before warning the user.
                slnService.CloseSln();
                slnService.Warning(() => { }, "打开文件失败：" + ex.Message, "系统提示", "知道了");
            }
        }

        /// <summary>
        /// When a project is open, the user must save first. If the save is cancelled, nothing is
        /// closed or opened. After a save, the given path is opened, or a file dialog is shown
        /// when it is empty.
        /// </summary>
        private void Open(string path)
        {
            SlnService slnService = _containerProvider.Resolve<SlnService>();
            if (slnService.CurrentSln.IsLoaded)
            {
                slnService.ConfirmWarning(() => {
                    //执行保存过程

                    if (SaveAs(String.Empty, true))
                    {
                        IRegionManager regionManager = _containerProvider.Resolve<IRegionManager>();
                        IRegion region = regionManager.Regions["ContentRegion"];

                        // Views in ContentRegion are removed before the project is closed, so none
                        // stays on screen for a closed project.
                        region.RemoveAll();
                        slnService.CloseSln();
                        doOpen(path);
                    }
                }, "请先保存当前文件，再打开其它投标文件！", "系统提示", "保存");
            }
            else
            {
                // With no project loaded there is nothing to save, so opening starts directly.
                doOpen(path);
            }
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Registers OpenView so that regions can navigate to it by its type name.
            containerRegistry.RegisterForNavigation<OpenView>();
        }
        private async void OauthEventReceived(string obj)
        {
            string url = obj;
            UrlUtil.IsUrlMatching(url, "oauth://", "LoginSucessed");
        }

        /// <summary>
        /// The two message checks are independent ifs, and each one compares the whole URL.
        /// </summary>
        private async void DataEventReceived(string obj)
        {
            string url = obj;
            if (UrlUtil.IsUrlMatching(url, "data://", "GetSectionDetailSucessed"))
            {
                // The section detail has filled the model: the step menus follow it.
                GConfig config = _containerProvider.Resolve<GConfig>();
                DispatcherUtil.OnUi(() => updateMenus(config.Menus));
            }
            if (UrlUtil.IsUrlMatching(url, "data://", "CreateSln"))
            {
                // The sectionId value is read only inside the try blocks below, so a failed lookup
                // there is logged instead of escaping.
                var dict = UrlUtil.ParseQueryString(url);
                SlnService slnService = _containerProvider.Resolve<SlnService>();
                // Both branches run InitSln, AfterOpenSln and the section request in that order.
                // Only the loaded-project branch also clears ContentRegion and resets the menus
                // before closing.
                if (slnService.CurrentSln.IsLoaded)
                {
                    // The current project is saved first, as Open does; if the save is cancelled,
                    // nothing is closed or created.
                    slnService.ConfirmWarning(() => {
                        if (!SaveAs(String.Empty, true))
                        {
                            return;
                        }

                        //执行新建解决方案
                        IRegionManager regionManager = _containerProvider.Resolve<IRegionManager>();
                        IRegion region = regionManager.Regions["ContentRegion"];

                        region.RemoveAll();

                        //菜单loaded属性重置
                        GConfig config = _containerProvider.Resolve<GConfig>();
                        // The menus are reset here before CloseSln, and AfterOpenSln resets them
                        // again after InitSln.
                        config.resetMenus(config.Menus);

                        //sln.cs 中会关闭之前的解决方案
                        slnService.CloseSln();

                        try
                        {

                            //参数(标段详情界面，创建时下载文件)
                            slnService.CurrentSln.InitSln(null, true);
                            //不打开已有解决方案的原因
                            AfterOpenSln();

                            _ea.GetEvent<DataEvent>().Publish("data://GetSectionDetail?sectionId=" + dict["sectionId"]);



                        }
                        catch (Exception ex)
                        {
                            // A failure is only logged. Unlike doOpen, nothing is closed and no
                            // warning is shown.
                            Log.Error("新建解决方案失败", ex);
                        }


                    }, "请先保存当前文件，再打开其它投标文件！", "系统提示", "保存");
                }
                else
                {
                    //执行新建解决方案

                    try
                    {

                        //参数(标段详情界面，创建时下载文件)
                        slnService.CurrentSln.InitSln(null, true);
                        //不打开已有解决方案的原因
                        AfterOpenSln();

                        // Same request as in the branch above, made for the newly initialised
                        // project.
                        _ea.GetEvent<DataEvent>().Publish("data://GetSectionDetail?sectionId=" + dict["sectionId"]);


                    }
                    catch (Exception ex)
                    {
                        Log.Error("新建解决方案失败", ex);
                    }
                }
            }
        }

        private void mockData()
        {
        }
    }
}
