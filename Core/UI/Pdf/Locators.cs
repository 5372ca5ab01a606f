using System.Collections.Generic;
using System.Linq;
using Core.Security;
using Prism.Ioc;

namespace Core.UI.Pdf
{
    /// <summary>The current region's settings.</summary>
    public static class RegionCofigLocator
    {
        public static IRegionCofing Current { get; set; }

        public static string Get(string key, string def) => Current == null ? def : Current.Get(key, def);
    }

    /// <summary>The encryptor that answers security:// events, created once from the container.</summary>
    public static class SecurityLocator
    {
        static readonly object Lock = new object();

        public static IEncryptor Current { get; private set; }

        public static void initEncryptor()
        {
            lock (Lock)
            {
                if (Current == null && ContainerLocator.Container != null)
                    Current = ContainerLocator.Container.Resolve<IEncryptor>();
            }
        }
    }

    /// <summary>The registered sign browsers and the one chosen by key.</summary>
    public static class SignBrowerLocator
    {
        public static List<ISignBrowser> SignBrowsers { get; } = new List<ISignBrowser>();

        public static string CurrentSignBrowser { get; set; }

        public static int BrowserCount => SignBrowsers.Count;

        public static ISignBrowser Current =>
            SignBrowsers.FirstOrDefault(b => b.GetKey() == CurrentSignBrowser) ?? SignBrowsers.FirstOrDefault();

        public static void Register(ISignBrowser browser)
        {
            if (!SignBrowsers.Any(b => b.GetKey() == browser.GetKey()))
                SignBrowsers.Add(browser);
        }
    }

    /// <summary>A way to sign the bid's PDFs, shown in the signature step.</summary>
    public interface ISignBrowser
    {
        string GetKey();
        string GetName();
        string GetIcon();

        /// <summary>The element that shows the open file.</summary>
        object View { get; }

        bool OpenFile(string path);
        bool CloseFile();
        bool NeedExternalSignBtn();
        bool NeedExternalBatchSignBtn();
        bool NeedSaveBtn();
        void Sign();
        void SignAll();
        void Save();
        bool HasSign();
        int SignCount();
    }
}
