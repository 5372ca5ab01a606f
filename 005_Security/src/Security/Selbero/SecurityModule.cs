using Core.Prism;
using Core.Security;
using Core.UI.Pdf;
using Prism.Ioc;
using Prism.Modularity;

namespace Security.Selbero
{
    /// <summary>Creates the encryptor that answers security:// events, and registers the CAShare sign browser.</summary>
    [Priority(300)]
    public class SecurityModule : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IEncryptor, SelberoEncryptor>();
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            SecurityLocator.initEncryptor();
            SignBrowerLocator.Register(new CAShareSignBrowser(containerProvider));
        }
    }
}
