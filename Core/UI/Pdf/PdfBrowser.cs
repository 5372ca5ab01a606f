using System.IO;
using System.Windows.Forms;
using Core.Utils;
using SumatraPDF;

namespace Core.UI.Pdf
{
    /// <summary>Shows a PDF in the SumatraPDF control; Page is the page shown.</summary>
    public class PdfBrowser : UserControl
    {
        public PdfBrowser()
        {
            sumatraPDFControl = new SumatraPDFControl { Dock = DockStyle.Fill };
            Controls.Add(sumatraPDFControl);
        }

        public SumatraPDFControl sumatraPDFControl { get; }

        public string FilePath { get; private set; }

        public int Page => sumatraPDFControl.CurrentPage;

        public bool OpenFile(string file, bool toFirstPage = true)
        {
            if (!File.Exists(file)) return false;
            FilePath = file;
            sumatraPDFControl.LoadFile(file, Itext5Util.PageCount(file));
            return true;
        }

        /// <summary>Opens the file again, staying on the page unless toFirstPage.</summary>
        public void Reload(bool toFirstPage)
        {
            var page = Page;
            if (!OpenFile(FilePath)) return;
            if (!toFirstPage && page <= sumatraPDFControl.PageCount) sumatraPDFControl.CurrentPage = page;
        }

        public bool CloseFile()
        {
            FilePath = null;
            sumatraPDFControl.CloseFile();
            return true;
        }
    }
}
