using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using BidderEditor;
using BidderMaker.ViewModels;
using BidderMaker.Views;
using Core.Command;
using Core.Events;
using Core.Model;
using Core.Prism;
using Core.Services;
using Prism;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace BidderMaker
{
    /// <summary>
    /// The program's start: the shared singletons, the modules found beside the exe (in [Priority]
    /// order, for the app "Maker"), the shell window, and the update check.
    /// </summary>
    public partial class App : PrismApplication
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Makes the code-page encodings available to Encoding.GetEncoding. This happens before
            // base.OnStartup, so code that runs during startup can already use them.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            base.OnStartup(e);
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // As singletons, these give every module and view model that resolves them one shared
            // instance.
            containerRegistry.RegisterSingleton<GEditorModel>();
            containerRegistry.RegisterSingleton<GReaderModel>();
            containerRegistry.RegisterSingleton<GConfig>();
            containerRegistry.RegisterSingleton<SlnService>();
            containerRegistry.RegisterSingleton<IApplicationCommands, ApplicationCommands>();
            containerRegistry.RegisterSingleton<UpdateDownloadViewModel>();
            containerRegistry.RegisterForNavigation<UpdateDownloadView>();
        }

        protected override IEnumerable<IModule> CreateModules()
            => ModuleCatalog.FindModules(AppContext.BaseDirectory, "Maker").Select(t => (IModule)Container.Resolve(t)).ToList();

        protected override Window CreateShell()
        {
            // ShellView appears in MainRegion once the window creates that region.
            Container.Resolve<IRegionManager>().RegisterViewWithRegion("MainRegion", typeof(ShellView));
            return new MainWindow { DataContext = Container.Resolve<MainWindowViewModel>() };
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // The singleton is created before the publish, so if it subscribes in its constructor,
            // it receives the UpgradeEvent sent below.
            Container.Resolve<UpdateDownloadViewModel>();
            Container.Resolve<IEventAggregator>().GetEvent<UpgradeEvent>()
                .Publish($"update://getUpdateInfo?appId={Container.Resolve<GConfig>().AppId}");
        }
    }
}
