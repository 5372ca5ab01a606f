/*
 * Registers the bidder editor's views with Prism and builds two menu groups whose entries point at
 * those views by name. Prism calls RegisterTypes first, which registers each view for navigation.
 * It then calls OnInitialized, which adds the menus to the shared GConfig, places SignView in
 * SignRegion and hooks the update-info command. Most entries carry a lambda that calls hasError
 * with the same view name, so the names passed to ItemMenu, the branches in hasError and the
 * registered view names must all match.
 */
using Core.Command;
using Core.Model;
using Core.Prism;
using Core.Services;
using Core.UI.Nav;
using Prism.Commands;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using BidderEditor.Views;

namespace BidderEditor
{
    [Priority(200,"Maker")]
    public class BidderEditorModule : IModule
    {
        /// <summary>
        /// Kept from OnInitialized so hasError can resolve GEditorModel whenever a menu check runs;
        /// it is null until OnInitialized, so hasError cannot be called before then.
        /// </summary>
        IContainerProvider _containerProvider;
        public void OnInitialized(IContainerProvider containerProvider)
        {
            _containerProvider = containerProvider;
            var regionManager = containerProvider.Resolve<IRegionManager>();
            GConfig config =containerProvider.Resolve<GConfig>();
            ItemMenu itemMenu1 = new ItemMenu(_containerProvider, "编制投标文件");
            config.Menus.Add(itemMenu1);

            itemMenu1.Items.Add(new ItemMenu(_containerProvider, "项目基本信息", "BaseInfoView"));
            // The lambda defers the call, so hasError reads the editor model as it stands when
            // ItemMenu invokes it, not as it was at startup.
            itemMenu1.Items.Add(new ItemMenu(_containerProvider, "填写唱标信息", "BidOpenInfoView", () => hasError("BidOpenInfoView")));
            itemMenu1.Items.Add(new ItemMenu(_containerProvider, "文件导入", "FileImportView", () => hasError("FileImportView")));
            itemMenu1.Items.Add(new ItemMenu(_containerProvider, "设置评审书签", "OutlineView", () => hasError("OutlineView")));
            itemMenu1.Items.Add(new ItemMenu(_containerProvider, "文件电子签章", "SignatureView", () => hasError("SignatureView")));

            ItemMenu itemMenu = new ItemMenu(_containerProvider, "生成投标文件");
            config.Menus.Add(itemMenu);
            itemMenu.Items.Add(new ItemMenu(_containerProvider, "生成加密标书", "BidderEncryptionView",() => hasError("BidderEncryptionView")));

            regionManager.RegisterViewWithRegion("SignRegion", nameof(BidderEditor.Views.SignView));

            var slnService = containerProvider.Resolve<SlnService>();
            // slnService is resolved once and captured; the command ignores its string argument
            // and always opens UpdateInfoView full-window.
            containerProvider.Resolve<IApplicationCommands>().UpdateInfoCommand.RegisterCommand(
                new DelegateCommand<string>(_ => slnService.FullWindow(nameof(UpdateInfoView), true)));
        }

        /// <summary>
        /// Returns true while the page named by path still has problems; empty collections give
        /// false in every branch, and a path matching no branch returns true.
        /// </summary>
        public bool hasError(string path)
        {
            var editorModel = _containerProvider.Resolve<GEditorModel>();
            // Validate runs on every item even after one has failed, because the call comes before
            // the accumulation and the loop never breaks.
            if ("BidOpenInfoView" == path)
            {
                bool open = false;
                foreach (开标信息 info in editorModel.开标信息)
                {
                    info.Validate("显示内容");
                    open = open || info.HasError;
                }
                return open;
            }
            else if ("FileImportView" == path)
            {
                bool file = false;
                foreach (文件组成 file2 in editorModel.文件组成)
                {
                    file2.Validate("导入状态");
                    file = file || file2.HasError;

                }
                return file;
            }
            else if ("OutlineView" == path)
            {

                bool outline = false;
                foreach (评审项目 评审项目 in editorModel.评审项目)
                {
                    // An item counts only when specifyPosition is true and 书签设置结果 is null, empty
                    // or "未设置"; "未设置" with specifyPosition false is not flagged.
                    outline = outline || (string.IsNullOrEmpty(评审项目.书签设置结果) ||
                                          评审项目.书签设置结果.Equals("未设置")) && 评审项目.specifyPosition;
                }
                return outline;
            }
            else if ("SignatureView" == path)
            {
                bool signView = false;
                for (int j = 0; j < editorModel.文件组成.Count; j++)
                {
                    文件组成 item = editorModel.文件组成[j];
                    // Equals is called on 类型, 导入状态 and 签章状态, so each must be non-null; only
                    // imported 明标 items are checked here.
                    if(item.类型.Equals("明标") && item.导入状态.Equals("已导入"))
                    {
                        if (item.签章状态.Equals("无") || item.签章状态.Equals("未签章"))
                        {
                            signView = true;
                        }
                    }
                    
                }
                return signView;
            }
            else if ("BidderEncryptionView" == path)
            {
                // Combines the four page checks without calling Validate, so HasError reflects
                // whatever the last validation left on each item.
                bool open = false;
                foreach (开标信息 info in editorModel.开标信息)
                {
                    open = open || info.HasError;
                }

               
                bool file = false;
                foreach (文件组成 file2 in editorModel.文件组成)
                {
                    file = file || file2.HasError;
                }

                bool signView = false;
                for (int j = 0; j < editorModel.文件组成.Count; j++)
                {
                    文件组成 item = editorModel.文件组成[j];

                    // Unlike the SignatureView branch, any 明标 item counts here, whatever its 导入状态.
                    if (item.类型.Equals("明标"))
                    {
                        if (item.签章状态.Equals("无") || item.签章状态.Equals("未签章"))
                        {
                            signView = true;
                        }
                    }
                }



                bool outline = false;
                foreach (评审项目 评审项目 in editorModel.评审项目)
                {
                    outline = outline || (string.IsNullOrEmpty(评审项目.书签设置结果) ||
                                          评审项目.书签设置结果.Equals("未设置")) && 评审项目.specifyPosition;
                }


                return open || file || outline || signView;
            }
            return true;
        }

        /// <summary>
        /// Views registered without a name are keyed by class name, which is the string the menus
        /// and hasError use; the two nameof calls give that same key.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {

            containerRegistry.RegisterForNavigation<BidderEditor.Views.BaseInfoView>();
            containerRegistry.RegisterForNavigation<BidderEditor.Views.BidOpenInfoView>();
            containerRegistry.RegisterForNavigation<BidderEditor.Views.FileImportView>();
            containerRegistry.RegisterForNavigation<BidderEditor.Views.OutlineView>();
            containerRegistry.RegisterForNavigation<BidderEditor.Views.SignatureView>();
            containerRegistry.RegisterForNavigation<BidderEditor.Views.SettingOutlineView>();
            containerRegistry.RegisterForNavigation<BidderEditor.Views.BidderEncryptionView>();
            containerRegistry.RegisterForNavigation<BidderEditor.Views.BidderDecryptView>(nameof(BidderDecryptView));
            containerRegistry.RegisterForNavigation<BidderEditor.Views.ProjectListView>(nameof(ProjectListView));
            containerRegistry.RegisterForNavigation<BidderEditor.Views.UpdateInfoView>();
            containerRegistry.RegisterForNavigation<BidderEditor.Views.SignView>();
        }

        
    }
}
