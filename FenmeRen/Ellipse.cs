/*
 * An ellipse inside the box of a rectangle. It is placed, hit-tested, moved and resized by its
 * eight handles as QRectangle is, and drawn with a pen HStroke thick. No printer command draws an
 * ellipse, so it prints as a bitmap, the way ObliqueLine prints.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace FenmeRen
{
    [Serializable]
    public class Ellipse : QRectangle
    {
        public Ellipse()
        {
            Name = "Ellipse";
        }

        public Ellipse(float x, float y, float width, float height)
        {
            Name = "Ellipse";
            SetRectangle(x, y, width, height);
        }

        /// <summary>
        /// Adds the outline of the shape, inside a box of the given size at the origin.
        /// </summary>
        internal virtual void AddOutline(GraphicsPath path, float width, float height)
        {
            path.AddEllipse(0f, 0f, width, height);
        }

        private GraphicsPath Outline(float x, float y, float pen)
        {
            var path = new GraphicsPath();
            AddOutline(path, Math.Max(_WidthInPixel - pen, 1f), Math.Max(_HeightInPixel - pen, 1f));
            var matrix = new Matrix();
            matrix.Translate(x + pen / 2f, y + pen / 2f);
            path.Transform(matrix);
            return path;
        }

        private float PenWidth
        {
            get { return Math.Max(_HStrokeInPixel, 1); }
        }

        public override void Draw(Graphics g)
        {
            using (var pen = new Pen(qColor, PenWidth))
            using (GraphicsPath path = Outline(_XInPixel, _YInPixel, PenWidth))
                g.DrawPath(pen, path);
        }

        internal override string MyToString(float x, float y)
        {
            return "";
        }

        internal override bool PrintMyToString()
        {
            return PrintMyToString(0F, 0F);
        }

        internal override bool PrintMyToString(float x, float y)
        {
            var image = new Bitmap(Math.Max(_WidthInPixel, 1), Math.Max(_HeightInPixel, 1), System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            using (Graphics offScreenDC = Graphics.FromImage(image))
            using (var pen = new Pen(Color.Black, PenWidth))
            using (GraphicsPath path = Outline(0, 0, PenWidth))
            {
                offScreenDC.Clear(Color.White);
                offScreenDC.DrawPath(pen, path);
            }
            Bitmap aBit = ImageAccess.AnyBitmapTo1Bits(image);
            return PrintJob.SendBitmapToPrinter((int)Math.Round(x) + _XInPixel, (int)Math.Round(y) + _YInPixel, aBit, 1);
        }

        internal override bool PrintToStringDBase(System.Data.DataRow row, float x, float y)
        {
            return PrintMyToString(x, y);
        }
    }
}
