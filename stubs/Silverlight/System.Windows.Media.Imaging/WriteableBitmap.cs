// Stand-in for Silverlight 5: bitmaps, written from this project's callers. Nothing renders here, so a
// WriteableBitmap is a blank bitmap of the requested size (or of the element's size) whose pixels code
// can read and write.
using System;

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }

        public int PixelHeight { get; protected set; }
    }

    public sealed class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            this.PixelWidth = pixelWidth;
            this.PixelHeight = pixelHeight;
            this.Pixels = new int[pixelWidth * pixelHeight];
        }

        /// <summary>A blank bitmap of the element's (transformed) size.</summary>
        public WriteableBitmap(UIElement element, Transform transform) : this(Size(element, transform).X, Size(element, transform).Y)
        {
        }

        static Point2 Size(UIElement element, Transform transform)
        {
            Size s = element.DesiredSize;
            Rect r = transform == null ? new Rect(0, 0, s.Width, s.Height) : transform.TransformBounds(new Rect(0, 0, s.Width, s.Height));
            return new Point2 { X = (int)Math.Ceiling(r.Width), Y = (int)Math.Ceiling(r.Height) };
        }

        struct Point2
        {
            public int X;
            public int Y;
        }

        /// <summary>The pixels, row by row, as premultiplied ARGB.</summary>
        public int[] Pixels { get; private set; }

        /// <summary>Drawing an element needs a renderer: the pixels stay as they are.</summary>
        public void Render(UIElement element, Transform transform)
        {
        }

        public void Invalidate()
        {
        }
    }
}
