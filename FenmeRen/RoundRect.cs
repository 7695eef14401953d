/*
 * A rectangle with rounded corners: an Ellipse's box, handles and bitmap printing, with a
 * rectangle outline whose corners are arcs of a quarter of the shorter side.
 */
using System;
using System.Drawing.Drawing2D;

namespace FenmeRen
{
    [Serializable]
    public class RoundRect : Ellipse
    {
        public RoundRect()
        {
            Name = "RoundRect";
        }

        public RoundRect(float x, float y, float width, float height)
            : base(x, y, width, height)
        {
            Name = "RoundRect";
        }

        internal override void AddOutline(GraphicsPath path, float width, float height)
        {
            float d = Math.Min(width, height) / 2f;
            path.StartFigure();
            path.AddArc(0, 0, d, d, 180, 90);
            path.AddArc(width - d, 0, d, d, 270, 90);
            path.AddArc(width - d, height - d, d, d, 0, 90);
            path.AddArc(0, height - d, d, d, 90, 90);
            path.CloseFigure();
        }
    }
}
