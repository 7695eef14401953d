/*
 * Builds closed polygon outlines for a diamond or four triangle directions inside a bounding box,
 * returned as GraphicsPath objects for drawing. The RectangleF overloads truncate the box to
 * integers and delegate to the integer version.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace FenmeRen
{
    abstract class VariousShape
    {
        /// <summary>
        /// Bit flags that combine with OR; All (0x0F) is the union of the four corners.
        /// </summary>
        internal enum RectangleCorners
        {
            None = 0x00000000,
            TopLeft = 0x00000001,
            TopRight = 0x00000002,
            BottomLeft = 0x00000004,
            BottomRight = 0x00000008,
            All = 0x0000000F,
        }
        /// <summary>
        /// Midpoints use integer division, so a width of 5 puts an apex at x + 2. Any shape not
        /// listed returns a path with a figure started but no points.
        /// </summary>
        static internal GraphicsPath Create(ShapeType shape, int x, int y, int width, int height)
        {
            GraphicsPath p = new GraphicsPath();

            p.StartFigure();

            switch (shape)
            {
                case ShapeType.Diamond:
                    p.AddPolygon(new Point[] {
                        new Point(x, y + height / 2),
                        new Point(x + width / 2, y),
                        new Point(x + width, y + height / 2),
                        new Point(x + width / 2, y + height) });
                    break;
                case ShapeType.TriangleUp:
                    p.AddPolygon(new Point[] {
                        new Point(x, y + height),
                        new Point(x + width, y + height),
                        new Point(x + width / 2, y) });
                    break;
                case ShapeType.TriangleDown:
                    p.AddPolygon(new Point[] {
                        new Point(x, y),
                        new Point(x + width, y),
                        new Point(x + width / 2, y + height) });
                    break;
                case ShapeType.TriangleLeft:
                    p.AddPolygon(new Point[] {
                        new Point(x + width, y),
                        new Point(x, y + height / 2),
                        new Point(x + width, y + height) });
                    break;
                case ShapeType.TriangleRight:
                    p.AddPolygon(new Point[] {
                        new Point(x, y),
                        new Point(x + width, y + height / 2),
                        new Point(x, y + height) });
                    break;
            }

            return p; 
        }

        static internal GraphicsPath Create(ShapeType shape, RectangleF rect)
        {
            // Casting truncates toward zero, so 10.9 becomes 10 and −0.5 becomes 0.
            return Create(shape, (int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
        }

        static internal GraphicsPath Create(RectangleF rect)
        {
            // With no shape given, a diamond is produced.
            return Create(ShapeType.Diamond, (int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
        }
    }
}
