// Stand-in for Syncfusion.Drawing: the point, size, rectangle and colour types the PDF export passes
// to the PDF stand-in. Units are points.
namespace Syncfusion.Drawing
{
    public struct PointF
    {
        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; }
        public float Y { get; }
    }

    public struct SizeF
    {
        public SizeF(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; }
        public float Height { get; }

        public static SizeF operator +(SizeF a, SizeF b)
        {
            return new SizeF(a.Width + b.Width, a.Height + b.Height);
        }
    }

    public struct RectangleF
    {
        public RectangleF(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public float X { get; }
        public float Y { get; }
        public float Width { get; }
        public float Height { get; }
    }

    public struct Color
    {
        internal readonly byte A, R, G, B;

        internal Color(byte a, byte r, byte g, byte b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        public static Color Black => new Color(255, 0, 0, 0);
    }
}
