// Stand-in for Syncfusion.Pdf: the document, its pages and page settings, the page template
// docked at the bottom of every page, and saving. What is drawn on a page is recorded by its
// PdfGraphics and replayed onto PDFsharp pages when the document is saved, when the page count
// for the page number fields is known.
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf
{
    public class PdfDocument
    {
        const string TrialNotice = "Unlicensed trial version: no licence key has been registered for the PDF library.";

        public PdfDocument()
        {
            Pages = new PdfPageCollection(this);
        }

        public PdfPageSettings PageSettings { get; } = new PdfPageSettings();
        public PdfPageCollection Pages { get; }
        public PdfDocumentTemplate Template { get; } = new PdfDocumentTemplate();

        public void Save(Stream stream)
        {
            var output = new PdfSharp.Pdf.PdfDocument();
            var noticeFont = new PdfStandardFont(PdfFontFamily.Helvetica, 8);
            var count = Pages.pages.Count;
            for (int i = 0; i < count; i++)
            {
                var page = Pages.pages[i];
                var outputPage = output.AddPage();
                outputPage.Width = XUnit.FromPoint(page.size.Width);
                outputPage.Height = XUnit.FromPoint(page.size.Height);
                using (var gfx = XGraphics.FromPdfPage(outputPage))
                {
                    page.Graphics.Replay(gfx, PdfPage.Margin, PdfPage.Margin, i + 1, count);
                    if (Template.Bottom != null)
                    {
                        Template.Bottom.Graphics.Replay(gfx, PdfPage.Margin, PdfPage.Margin + page.GetClientSize().Height, i + 1, count);
                    }
                    // SyncfusionLicenseProvider accepts no key, so every page carries the notice.
                    gfx.DrawString(TrialNotice, noticeFont.xfont, XBrushes.Black, PdfPage.Margin, PdfPage.Margin / 2, XStringFormats.TopLeft);
                }
            }
            output.Save(stream, false);
        }

        public void Close(bool completely)
        {
            Pages.pages.Clear();
            Template.Bottom = null;
        }
    }

    public class PdfPageSettings
    {
        public SizeF Size { get; set; } = PdfPageSize.A4;
    }

    public static class PdfPageSize
    {
        public static readonly SizeF A4 = new SizeF(595, 842);
    }

    public class PdfPageCollection
    {
        readonly PdfDocument document;
        internal readonly List<PdfPage> pages = new List<PdfPage>();

        internal PdfPageCollection(PdfDocument document)
        {
            this.document = document;
        }

        public PdfPage this[int index] => pages[index];

        /// <summary>
        /// The page takes the document's page size at the time it is added.
        /// </summary>
        public PdfPage Add()
        {
            var page = new PdfPage(document, document.PageSettings.Size);
            pages.Add(page);
            return page;
        }
    }

    public class PdfPage
    {
        internal const float Margin = 40;

        readonly PdfDocument document;
        internal readonly SizeF size;

        internal PdfPage(PdfDocument document, SizeF size)
        {
            this.document = document;
            this.size = size;
            Graphics = new PdfGraphics(GetClientSize);
        }

        /// <summary>
        /// Its origin is the top-left corner of the client area, inside the margins.
        /// </summary>
        public PdfGraphics Graphics { get; }

        /// <summary>
        /// The page size less the margins on every side and less the height of the bottom template.
        /// </summary>
        public SizeF GetClientSize()
        {
            var bottom = document.Template.Bottom;
            return new SizeF(size.Width - 2 * Margin, size.Height - 2 * Margin - (bottom == null ? 0 : bottom.Bounds.Height));
        }
    }

    public class PdfDocumentTemplate
    {
        /// <summary>
        /// Drawn at the bottom of the client area of every page.
        /// </summary>
        public PdfPageTemplateElement Bottom { get; set; }
    }

    public class PdfPageTemplateElement
    {
        public PdfPageTemplateElement(RectangleF bounds)
        {
            Bounds = bounds;
            Graphics = new PdfGraphics(() => new SizeF(bounds.Width, bounds.Height));
        }

        public RectangleF Bounds { get; }
        public PdfGraphics Graphics { get; }
    }
}
