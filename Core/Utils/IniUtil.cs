using System;
using System.IO;

namespace Core.Utils
{
    public static class IniUtil
    {
        /// <summary>Reads key=value lines; def when the file or the key is absent.</summary>
        public static string Get(string file, string key, string def)
        {
            if (!File.Exists(file)) return def;
            foreach (var raw in File.ReadAllLines(file))
            {
                var line = raw.Trim();
                var eq = line.IndexOf('=');
                if (eq > 0 && line.Substring(0, eq).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(eq + 1).Trim();
            }
            return def;
        }
    }
}
