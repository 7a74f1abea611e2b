// Stand-in for DevExpress XtraPdfViewer (no registry serves it), written from WelroRex's callers (OfferShowForm): a
// viewer that shows the pages of a PDF file one under the other, rendered through the Docnet.Core package (PDFium),
// and prints them. No DevExpress code is used.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Docnet.Core;
using Docnet.Core.Models;

namespace DevExpress.XtraPdfViewer
{
    public class PdfViewer : UserControl
    {
        private readonly FlowLayoutPanel pagesPanel;
        private readonly List<Bitmap> pages = new List<Bitmap>();

        public PdfViewer()
        {
            pagesPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                BackColor = Color.DimGray
            };
            Controls.Add(pagesPanel);
        }

        /// <summary>The file shown, null when none.</summary>
        public string DocumentFilePath { get; private set; }

        public int PageCount => pages.Count;

        /// <summary>Reads the PDF and shows its pages (rendered at 96 dpi from the PDF's points).</summary>
        public void LoadDocument(string path)
        {
            CloseDocument();
            using (var reader = DocLib.Instance.GetDocReader(path, new PageDimensions(1.0)))
            {
                // Each page is rendered once, at load, to a bitmap at the fixed 96/72 scale and
                // kept in memory. For example, a 612-point-wide page becomes 816 pixels wide.
                // Unlike the DevExpress viewer, this stub offers no zoom.
                for (var i = 0; i < reader.GetPageCount(); i++)
                {
                    using (var pageReader = reader.GetPageReader(i))
                    {
                        var width = pageReader.GetPageWidth();
                        var height = pageReader.GetPageHeight();
                        pages.Add(RenderPage(path, i, width, height));
                    }
                }
            }
            DocumentFilePath = path;
            foreach (var page in pages)
                pagesPanel.Controls.Add(new PictureBox { Image = page, SizeMode = PictureBoxSizeMode.AutoSize, Margin = new Padding(8) });
        }

        private static Bitmap RenderPage(string path, int index, int pointsWidth, int pointsHeight)
        {
            var width = Math.Max(1, pointsWidth * 96 / 72);
            var height = Math.Max(1, pointsHeight * 96 / 72);
            using (var reader = DocLib.Instance.GetDocReader(path, new PageDimensions(width, height)))
            using (var pageReader = reader.GetPageReader(index))
            {
                var w = pageReader.GetPageWidth();
                var h = pageReader.GetPageHeight();
                var bgra = pageReader.GetImage();
                var bitmap = new Bitmap(w, h, PixelFormat.Format32bppArgb);
                using (var g = Graphics.FromImage(bitmap)) g.Clear(Color.White);
                var page = new Bitmap(w, h, PixelFormat.Format32bppArgb);
                var data = page.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                try
                {
                    for (var y = 0; y < h; y++)
                        Marshal.Copy(bgra, y * w * 4, IntPtr.Add(data.Scan0, y * data.Stride), w * 4);
                }
                finally
                {
                    page.UnlockBits(data);
                }
                // PDFium leaves the paper transparent: lay the page on white
                using (var g = Graphics.FromImage(bitmap)) g.DrawImage(page, 0, 0, w, h);
                page.Dispose();
                return bitmap;
            }
        }

        /// <summary>Sends the pages to the default printer, one page image per sheet.</summary>
        public void Print()
        {
            if (pages.Count == 0) return;
            using (var document = new PrintDocument { DocumentName = DocumentFilePath })
            {
                var next = 0;
                document.PrintPage += (s, e) =>
                {
                    var image = pages[next++];
                    var area = e.MarginBounds;
                    var scale = Math.Min((float)area.Width / image.Width, (float)area.Height / image.Height);
                    e.Graphics.DrawImage(image, area.Left, area.Top, image.Width * scale, image.Height * scale);
                    e.HasMorePages = next < pages.Count;
                };
                document.Print();
            }
        }

        /// <summary>Shows nothing and lets go of the file.</summary>
        public void CloseDocument()
        {
            foreach (Control c in pagesPanel.Controls) c.Dispose();
            pagesPanel.Controls.Clear();
            foreach (var page in pages) page.Dispose();
            pages.Clear();
            DocumentFilePath = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) CloseDocument();
            base.Dispose(disposing);
        }
    }
}
