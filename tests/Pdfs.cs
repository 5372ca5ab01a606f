/*
 * Writes a real PDF with iTextSharp, one paragraph per page, after creating its folder, for tests
 * needing a valid file with a known page count.
 */
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Tests
{
    static class Pdfs
    {
        /// <summary>Writes a PDF of the given number of pages.</summary>
        public static string Make(string path, int pages)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var stream = File.Create(path))
            {
                var document = new Document();
                PdfWriter.GetInstance(document, stream);
                document.Open();
                for (var i = 1; i <= pages; i++)
                {
                    // The first page exists once the document opens, so NewPage runs only for
                    // later pages.
                    if (i > 1) document.NewPage();
                    document.Add(new Paragraph("page " + i));
                }
                document.Close();
            }
            return path;
        }
    }
}
