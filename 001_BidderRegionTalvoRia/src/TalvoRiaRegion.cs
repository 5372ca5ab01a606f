/*
 * Supplies this region's settings to the host. Get reads keys from an INI file that sits next to
 * the executing assembly, with the same path and an .ini extension. Logo returns a WPF pack URI
 * for an embedded image, and Title returns an empty string.
 */
using Core.Security;
using Core.Utils;
using System.IO;
using System.Reflection;

namespace BidderRegion.TalvoRia
{
    public class TalvoRiaRegion : IRegionCofing
    {
        public override string Get(string item, string def)
        {
            return IniUtil.Get(Ini, item, def);
        }

        public override string Logo()
        {
            return "pack://application:,,,/BidderRegion.TalvoRia;component/Images/logo.png";
        }

        public override string Title()
        {
            return "";
        }

        static string Ini = System.IO.Path.ChangeExtension(System.Reflection.Assembly.GetExecutingAssembly().Location, "ini");
    }
}
