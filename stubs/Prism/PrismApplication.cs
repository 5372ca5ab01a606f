// Stand-in for Prism's application base (Prism is not served here): builds the container, the
// shared region manager and event aggregator, the modules of the catalog, and the shell.
using System.Collections.Generic;
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace Prism
{
    public abstract class PrismApplication : Application
    {
        protected PrismContainer Container { get; } = new PrismContainer();

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ContainerLocator.SetContainer(Container);
            Container.RegisterSingleton<IEventAggregator, EventAggregator>();
            Container.RegisterSingleton<IRegionManager, RegionManager>();
            RegisterTypes(Container);
            var modules = CreateModules();
            // Unlike Prism, modules register before the shell is built and initialize before
            // InitializeShell.
            foreach (var module in modules)
                module.RegisterTypes(Container);
            var shell = CreateShell();
            foreach (var module in modules)
                module.OnInitialized(Container);
            InitializeShell(shell);
            OnInitialized();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract IEnumerable<IModule> CreateModules();

        protected abstract Window CreateShell();

        protected virtual void InitializeShell(Window shell)
        {
            MainWindow = shell;
        }

        protected virtual void OnInitialized()
        {
            MainWindow?.Show();
        }
    }
}
