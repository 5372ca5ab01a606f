// Stand-in for the SumatraPDF viewer control, a renderer that is not rebuilt here: it shows which
// file and page are open, turns pages with the mouse wheel or the arrow keys and raises PageChanged.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SumatraPDF
{
    public class SumatraPDFControl : Control
    {
        public class PageChangedEventArgs : EventArgs
        {
            public PageChangedEventArgs(int page) => Page = page;

            public int Page { get; }
        }

        int _page;

        public event EventHandler<PageChangedEventArgs> PageChanged;

        public string FilePath { get; private set; }

        public int PageCount { get; set; }

        public int CurrentPage
        {
            get => _page;
            set
            {
                if (_page == value) return;
                _page = value;
                Invalidate();
                PageChanged?.Invoke(this, new PageChangedEventArgs(value));
            }
        }

        /// <summary>Opens path on page; reopening the file shown on the page shown raises no PageChanged.</summary>
        public void LoadFile(string path, int pageCount, int page = 1)
        {
            if (path != FilePath) _page = 0;
            FilePath = path;
            PageCount = pageCount;
            CurrentPage = File.Exists(path) ? page : 0;
        }

        public void CloseFile()
        {
            FilePath = null;
            CurrentPage = 0;
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            Turn(e.Delta < 0 ? 1 : -1);
            base.OnMouseWheel(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Down || e.KeyCode == Keys.PageDown) Turn(1);
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.PageUp) Turn(-1);
            base.OnKeyDown(e);
        }

        void Turn(int by)
        {
            var page = CurrentPage + by;
            if (FilePath != null && page >= 1 && page <= PageCount) CurrentPage = page;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(Color.White);
            var text = FilePath == null ? "" : $"{Path.GetFileName(FilePath)}  {CurrentPage}/{PageCount}";
            e.Graphics.DrawString(text, Font, Brushes.Black, 10, 10);
        }
    }
}
