using System;
using System.Collections.Generic;

namespace Core.Utils
{
    /// <summary>Events are URLs scheme://Action?k=v&amp;k2=v2; values travel verbatim, undecoded.</summary>
    public static class UrlUtil
    {
        public static bool IsUrlMatching(string url, string scheme, string action)
        {
            if (url == null || !url.StartsWith(scheme, StringComparison.Ordinal)) return false;
            var rest = url.Substring(scheme.Length);
            var q = rest.IndexOf('?');
            return (q < 0 ? rest : rest.Substring(0, q)) == action;
        }

        /// <summary>Splits at '&amp;' and at each pair's first '='; a key given twice keeps its last value.</summary>
        public static Dictionary<string, string> ParseQueryString(string url)
        {
            var result = new Dictionary<string, string>();
            var q = url?.IndexOf('?') ?? -1;
            if (q < 0) return result;
            foreach (var pair in url.Substring(q + 1).Split('&'))
            {
                if (pair.Length == 0) continue;
                var eq = pair.IndexOf('=');
                if (eq < 0) result[pair] = string.Empty;
                else result[pair.Substring(0, eq)] = pair.Substring(eq + 1);
            }
            return result;
        }
    }
}
