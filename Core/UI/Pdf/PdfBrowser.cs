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
            if (!File.Exists(FilePath)) return;
            var count = Itext5Util.PageCount(FilePath);
            sumatraPDFControl.LoadFile(FilePath, count, toFirstPage || Page < 1 || Page > count ? 1 : Page);
        }

        public bool CloseFile()
        {
            FilePath = null;
            sumatraPDFControl.CloseFile();
            return true;
        }
    }
}
