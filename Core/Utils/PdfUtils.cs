using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.util;
using iTextSharp.text.pdf;

namespace Core.Utils
{
    public static class Itext5Util
    {
        public static bool IsPDF(string path)
        {
            try
            {
                using var reader = new PdfReader(path);
                return reader.NumberOfPages > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsSignature(string path) => SignatureCount(path) > 0;

        public static int SignatureCount(string path)
        {
            try
            {
                using var reader = new PdfReader(path);
                return reader.AcroFields.GetSignatureNames().Count;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static int PageCount(string path)
        {
            try
            {
                using var reader = new PdfReader(path);
                return reader.NumberOfPages;
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }

    /// <summary>Bookmarks under a parent outline entry, each pointing at a page.</summary>
    public static class PdfUtil
    {
        public static void AddBookMark(string file, string parent, string title, int page)
        {
            Rewrite(file, outlines =>
            {
                var node = outlines.FirstOrDefault(o => Equals(o["Title"], parent));
                if (node == null)
                {
                    node = new NullValueDictionary<string, object> { ["Title"] = parent, ["Action"] = "GoTo", ["Page"] = "1 Fit" };
                    outlines.Add(node);
                }
                if (!node.TryGetValue("Kids", out var kids) || !(kids is IList<INullValueDictionary<string, object>>))
                    node["Kids"] = kids = new List<INullValueDictionary<string, object>>();
                ((IList<INullValueDictionary<string, object>>)kids).Add(new NullValueDictionary<string, object>
                {
                    ["Title"] = title, ["Action"] = "GoTo", ["Page"] = $"{page} Fit",
                });
            });
        }

        public static void RemoveBookMark(string file, string parent, int page)
        {
            Rewrite(file, outlines =>
            {
                var node = outlines.FirstOrDefault(o => Equals(o["Title"], parent));
                if (node != null && node.TryGetValue("Kids", out var kids) && kids is IList<INullValueDictionary<string, object>> list)
                    foreach (var kid in list.Where(k => PageOf(k) == page).ToList()) list.Remove(kid);
            });
        }

        static int PageOf(INullValueDictionary<string, object> bookmark)
            => bookmark.TryGetValue("Page", out var page) ? ((string)page).Split(' ')[0].ToSafeInt() : 0;

        static void Rewrite(string file, Action<IList<INullValueDictionary<string, object>>> change)
        {
            var tmp = file + ".tmp";
            using (var reader = new PdfReader(file))
            {
                var outlines = SimpleBookmark.GetBookmark(reader) ?? new List<INullValueDictionary<string, object>>();
                change(outlines);
                using var output = File.Create(tmp);
                var stamper = new PdfStamper(reader, output);
                stamper.Outlines = outlines;
                stamper.Close();
            }
            File.Move(tmp, file, true);
        }
    }
}
