// Stand-in for Syncfusion.Pdf.Graphics: graphics, templates, fonts, brushes, pens, bitmaps and the
// page number fields, drawing with PDFsharp. A PdfGraphics records each drawing call (with the
// pen, brush and font as they are at the call) and replays the calls when the document is saved;
// a template is replayed wherever it was placed, clipped to its own size.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.WPFonts;
using Syncfusion.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public class PdfGraphics
    {
        readonly List<Action<XGraphics, int, int>> commands = new List<Action<XGraphics, int, int>>();
        readonly Func<SizeF> clientSize;

        internal PdfGraphics(Func<SizeF> clientSize)
        {
            this.clientSize = clientSize;
        }

        public SizeF ClientSize => clientSize();

        /// <summary>
        /// One line of text with its top-left corner at the point.
        /// </summary>
        public void DrawString(string s, PdfFont font, PdfBrush brush, PointF point)
        {
            // PDFsharp refuses null text; it fails here, at the call, not later when saving.
            if (s == null)
            {
                throw new ArgumentNullException(nameof(s));
            }
            var xbrush = new XSolidBrush(brush.color);
            Add((gfx, number, count) => gfx.DrawString(s, font.xfont, xbrush, point.X, point.Y, XStringFormats.TopLeft));
        }

        /// <summary>
        /// Text wrapped at word boundaries to the rectangle's width, one line under the other, as
        /// many lines as the rectangle's height holds.
        /// </summary>
        public void DrawString(string s, PdfFont font, PdfBrush brush, RectangleF layoutRectangle)
        {
            var xbrush = new XSolidBrush(brush.color);
            var lines = font.Wrap(s, layoutRectangle.Width);
            var lineHeight = font.xfont.GetHeight();
            Add((gfx, number, count) =>
            {
                for (int i = 0; i < lines.Count && (i + 1) * lineHeight <= layoutRectangle.Height; i++)
                {
                    gfx.DrawString(lines[i], font.xfont, xbrush, layoutRectangle.X, layoutRectangle.Y + i * lineHeight, XStringFormats.TopLeft);
                }
            });
        }

        public void DrawLine(PdfPen pen, PointF point1, PointF point2)
        {
            var xpen = new XPen(pen.color, pen.Width);
            Add((gfx, number, count) => gfx.DrawLine(xpen, point1.X, point1.Y, point2.X, point2.Y));
        }

        public void DrawImage(PdfImage image, float x, float y, float width, float height)
        {
            Add((gfx, number, count) => gfx.DrawImage(image.ximage, x, y, width, height));
        }

        public void DrawPdfTemplate(PdfTemplate template, PointF location)
        {
            Add((gfx, number, count) =>
            {
                var state = gfx.Save();
                gfx.TranslateTransform(location.X, location.Y);
                gfx.IntersectClip(new XRect(0, 0, template.width, template.Height));
                template.Graphics.Replay(gfx, 0, 0, number, count);
                gfx.Restore(state);
            });
        }

        internal void Add(Action<XGraphics, int, int> command)
        {
            commands.Add(command);
        }

        /// <summary>
        /// Draws the recorded calls with this graphics' origin at (x, y) of gfx.
        /// </summary>
        internal void Replay(XGraphics gfx, double x, double y, int pageNumber, int pageCount)
        {
            var state = gfx.Save();
            gfx.TranslateTransform(x, y);
            foreach (var command in commands)
            {
                command(gfx, pageNumber, pageCount);
            }
            gfx.Restore(state);
        }
    }

    public class PdfTemplate
    {
        internal readonly float width;

        public PdfTemplate(float width, float height)
        {
            this.width = width;
            Height = height;
            Graphics = new PdfGraphics(() => new SizeF(width, height));
        }

        public PdfGraphics Graphics { get; }
        public float Height { get; }
    }

    public enum PdfFontFamily
    {
        Helvetica
    }

    public enum PdfFontStyle
    {
        Regular,
        Bold
    }

    public enum PdfDashStyle
    {
        Solid
    }

    public abstract class PdfFont
    {
        static readonly XGraphics measure = XGraphics.CreateMeasureContext(new XSize(595, 842), XGraphicsUnit.Point, XPageDirection.Downwards);

        internal readonly XFont xfont;

        internal PdfFont(byte[] fontData, float size)
        {
            xfont = new XFont(FontResolver.Register(fontData), size);
        }

        /// <summary>
        /// The width of the text on one line and the font's line height.
        /// </summary>
        public SizeF MeasureString(string text)
        {
            return new SizeF((float)measure.MeasureString(text, xfont).Width, (float)xfont.GetHeight());
        }

        /// <summary>
        /// The size of the text wrapped to the width: its widest line, and the line height times
        /// the number of lines.
        /// </summary>
        public SizeF MeasureString(string text, float width)
        {
            var lines = Wrap(text, width);
            return new SizeF((float)lines.Max(l => measure.MeasureString(l, xfont).Width), (float)(lines.Count * xfont.GetHeight()));
        }

        /// <summary>
        /// Breaks the text at spaces into lines no wider than the width; a word wider than the
        /// width stays whole on a line of its own.
        /// </summary>
        internal List<string> Wrap(string text, float width)
        {
            var lines = new List<string>();
            var line = "";
            foreach (var word in text.Split(' '))
            {
                var longer = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && measure.MeasureString(longer, xfont).Width > width)
                {
                    lines.Add(line);
                    line = word;
                }
                else
                {
                    line = longer;
                }
            }
            lines.Add(line);
            return lines;
        }
    }

    public class PdfTrueTypeFont : PdfFont
    {
        public PdfTrueTypeFont(Stream fontStream, float size) : base(Read(fontStream), size)
        {
        }

        /// <summary>
        /// The export hands one stream to two fonts, so the stream is read from its start.
        /// </summary>
        static byte[] Read(Stream fontStream)
        {
            var bytes = new MemoryStream();
            fontStream.Position = 0;
            fontStream.CopyTo(bytes);
            return bytes.ToArray();
        }
    }

    /// <summary>
    /// PDFsharp embeds every font it draws and has no built-in Helvetica, so Helvetica is drawn
    /// with the sans-serif faces that come with PDFsharp (PdfSharp.WPFonts).
    /// </summary>
    public class PdfStandardFont : PdfFont
    {
        public PdfStandardFont(PdfFontFamily fontFamily, float size, PdfFontStyle style = PdfFontStyle.Regular)
            : base(style == PdfFontStyle.Bold ? FontDataHelper.SegoeWPBold : FontDataHelper.SegoeWP, size)
        {
        }
    }

    /// <summary>
    /// Serves PDFsharp the bytes of the fonts created here, each distinct font under its own name.
    /// </summary>
    class FontResolver : IFontResolver
    {
        static readonly FontResolver instance = new FontResolver();
        readonly List<byte[]> faces = new List<byte[]>();

        static FontResolver()
        {
            GlobalFontSettings.FontResolver = instance;
        }

        internal static string Register(byte[] fontData)
        {
            lock (instance.faces)
            {
                var index = instance.faces.FindIndex(f => f.SequenceEqual(fontData));
                if (index < 0)
                {
                    instance.faces.Add(fontData);
                    index = instance.faces.Count - 1;
                }
                return "font" + index;
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            return new FontResolverInfo(familyName);
        }

        public byte[] GetFont(string faceName)
        {
            lock (faces)
            {
                return faces[int.Parse(faceName.Substring(4))];
            }
        }
    }

    public abstract class PdfBrush
    {
        internal XColor color;
    }

    public class PdfSolidBrush : PdfBrush
    {
        public PdfSolidBrush(PdfColor color)
        {
            this.color = color.color;
        }

        internal PdfSolidBrush(XColor color)
        {
            this.color = color;
        }
    }

    public struct PdfColor
    {
        internal readonly XColor color;

        public PdfColor(Color color)
        {
            this.color = XColor.FromArgb(color.A, color.R, color.G, color.B);
        }
    }

    public static class PdfBrushes
    {
        public static PdfBrush Black => new PdfSolidBrush(XColors.Black);
        public static PdfBrush Red => new PdfSolidBrush(XColors.Red);
    }

    /// <summary>
    /// Solid is the only dash style, so lines are drawn solid.
    /// </summary>
    public class PdfPen
    {
        internal readonly XColor color;

        public PdfPen(PdfBrush brush)
        {
            color = brush.color;
        }

        public float Width { get; set; } = 1;
        public PdfDashStyle DashStyle { get; set; }
    }

    public abstract class PdfImage
    {
        internal XImage ximage;
    }

    public class PdfBitmap : PdfImage
    {
        public PdfBitmap(Stream stream)
        {
            ximage = XImage.FromStream(stream);
        }
    }

    public abstract class PdfAutomaticField
    {
        internal readonly PdfFont font;

        internal PdfAutomaticField(PdfFont font)
        {
            this.font = font;
        }

        internal abstract string GetValue(int pageNumber, int pageCount);
    }

    public class PdfPageNumberField : PdfAutomaticField
    {
        public PdfPageNumberField(PdfFont font) : base(font)
        {
        }

        internal override string GetValue(int pageNumber, int pageCount)
        {
            return pageNumber.ToString();
        }
    }

    public class PdfPageCountField : PdfAutomaticField
    {
        public PdfPageCountField(PdfFont font) : base(font)
        {
        }

        internal override string GetValue(int pageNumber, int pageCount)
        {
            return pageCount.ToString();
        }
    }

    /// <summary>
    /// Formats the values of its fields into its text ({0}, {1}, ...) for each page it is drawn on.
    /// </summary>
    public class PdfCompositeField : PdfAutomaticField
    {
        readonly PdfBrush brush;
        readonly string text;
        readonly PdfAutomaticField[] fields;

        public PdfCompositeField(PdfFont font, PdfBrush brush, string text, params PdfAutomaticField[] list) : base(font)
        {
            this.brush = brush;
            this.text = text;
            fields = list;
        }

        /// <summary>
        /// Its size is the box the text is laid out in where it is drawn.
        /// </summary>
        public RectangleF Bounds { get; set; }

        internal override string GetValue(int pageNumber, int pageCount)
        {
            return string.Format(text, fields.Select(f => (object)f.GetValue(pageNumber, pageCount)).ToArray());
        }

        public void Draw(PdfGraphics graphics, PointF location)
        {
            var xbrush = new XSolidBrush(brush.color);
            var box = new XRect(location.X, location.Y, Bounds.Width, Bounds.Height);
            graphics.Add((gfx, number, count) => gfx.DrawString(GetValue(number, count), font.xfont, xbrush, box, XStringFormats.TopLeft));
        }
    }
}
