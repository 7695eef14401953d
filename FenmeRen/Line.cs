/*
 * Models a filled rectangle that also serves as a horizontal or vertical line, kept as X, Y, Width
 * and Height in design units and turned into pixels through GraphicShape.ConvertFactor for drawing
 * and for printer commands. Canvas editing runs through HitTest, which checks the handles from
 * GetHandle before the body, and then MoveHandleTo or Move, which change the bounds and call
 * Invalidate to drop the cached hit-test geometry that CreateObjects rebuilds lazily. The Width
 * and Height setters also store each new size in the qwidthStatic-style fields, which the
 * shape-only constructor reads, so a newly placed line repeats the last size set. The command
 * constructor reads inclusive corner coordinates and picks the shape from the aspect ratio, and
 * MyToString writes the same corner form for EZPL or an origin-and-size form otherwise.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.ComponentModel;

namespace FenmeRen
{
    [Serializable]
    public class Line : GraphicShape
    {
        /// <summary>
        /// Builds a new RectangleF from the fields on each get, so changing the returned value does
        /// not move the shape; the setter goes through the Width and Height setters, so the
        /// remembered default sizes change as well.
        /// </summary>
        protected RectangleF rectangle
        {
            get
            {
                return new RectangleF(X, Y, Width, Height);
            }

            set
            {
                X = value.X;
                Y = value.Y;
                Width = value.Width;
                Height = value.Height;
            }
        }

        /// <summary>
        /// Does the same as the rectangle setter without building a RectangleF; MoveHandleTo uses
        /// it, and the Width and Height setters still update the remembered sizes.
        /// </summary>
        protected void SetRectangle(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// MoveHandleTo can leave a negative Width or Height when an edge is dragged past the
        /// opposite one, and this writes back what QRectangle.GetNormalizedRectangle returns for
        /// the current bounds.
        /// </summary>
        public override void Normalize()
        {
            rectangle = QRectangle.GetNormalizedRectangle(rectangle);
        }
        /// <summary>
        /// An 'e' (exclusive-or) line is previewed in inv_color and any other operation in qColor;
        /// the fill uses the rounded pixel values, so what is drawn matches the numbers MyToString
        /// prints.
        /// </summary>
        public override void Draw(Graphics g)
        {
            
            Brush brush;
            if (Operation == 'e')
            {
                brush = new SolidBrush(inv_color);
                g.FillRectangle(brush, this._XInPixel, this._YInPixel, this._WidthInPixel, this._HeightInPixel);
            }
            else
            {
                brush = new SolidBrush(qColor);
                g.FillRectangle(brush, this._XInPixel, this._YInPixel, this._WidthInPixel, this._HeightInPixel);
            }
            brush.Dispose();
        }
        #region "For Mouse Handle Only"

        const int HandleSize = 8;
        /// <summary>
        /// HitTest loops from 1 to this count, so it also decides how many handles can be grabbed.
        /// </summary>
        public override int HandleCount
        {
            get
            {
                if (lineShape == LineShape.FillRect)
                    return 8;
                else
                    return 2;
            }
        }
        /// <summary>
        /// Rectangle handles are numbered clockwise from the top-left: 1 top-left, 2 top-middle, 3
        /// top-right, 4 right-middle, 5 bottom-right, 6 bottom-middle, 7 bottom-left, 8
        /// left-middle. For X=4, Y=4, Width=4, Height=12, handle 4 is at (8, 10). A number outside
        /// 1 to 8 falls back to (X, Y). For lines, handle 1 is the origin and any other number
        /// gives the far corner.
        /// </summary>
        public override PointF GetHandle(int handleNumber)
        {
            float x, y;
            if (lineShape == LineShape.FillRect)
            {
                float xCenter = X + Width / 2;
                float yCenter = Y + Height / 2;
                x = X;
                y = Y;
                switch (handleNumber)
                {
                    case 1:
                        x = rectangle.X;
                        y = rectangle.Y;
                        break;
                    case 2:
                        x = xCenter;
                        y = rectangle.Y;
                        break;
                    case 3:
                        x = rectangle.Right;
                        y = rectangle.Y;
                        break;
                    case 4:
                        x = rectangle.Right;
                        y = yCenter;
                        break;
                    case 5:
                        x = rectangle.Right;
                        y = rectangle.Bottom;
                        break;
                    case 6:
                        x = xCenter;
                        y = rectangle.Bottom;
                        break;
                    case 7:
                        x = rectangle.X;
                        y = rectangle.Bottom;
                        break;
                    case 8:
                        x = rectangle.X;
                        y = yCenter;
                        break;
                }
                return new PointF(x, y);
            }
            else
            {
                if (handleNumber == 1)
                {
                    return new PointF(X, Y);
                }
                else
                {
                    return new PointF(rectangle.Right, rectangle.Bottom);
                }
            }
        }
        /// <summary>
        /// Returns a handle number when the shape is selected and the point lies in that handle's
        /// rectangle, 0 when the point is inside the bounds, and -1 otherwise. Handles are tested
        /// first, so a handle that overlaps the body wins.
        /// </summary>
        public override int HitTest(PointF point)
        {

            if (Selected)
            {
                for (int i = 1; i <= HandleCount; i++)
                {
                    if (GetHandleRectangle(i).Contains(point))
                        return i;
                }
            }
            if (PointInObject(point))
            {
                return 0;
            }

            return -1;
        }

        /// <summary>
        /// Tests the plain bounds, not the widened AreaRegion built by CreateObjects.
        /// </summary>
        protected override bool PointInObject(PointF point)
        {
                return rectangle.Contains(point);
        }
        public override bool IntersectsWith(RectangleF inRect)
        {
            return rectangle.IntersectsWith(inRect);
        }
        /// <summary>
        /// The cursor shows the axis along which MoveHandleTo moves that handle. Horizontal-line
        /// handles move only along X, and anything that is neither FillRect nor HLine is treated as
        /// a vertical line whose handles move only along Y.
        /// </summary>
        public override Cursor GetHandleCursor(int handleNumber)
        {
            Trace.WriteLine("GetHandleCursor");
            if (lineShape == LineShape.FillRect)
            {
                switch (handleNumber)
                {
                    case 1:
                        return Cursors.SizeNWSE;
                    case 2:
                        return Cursors.SizeNS;
                    case 3:
                        return Cursors.SizeNESW;
                    case 4:
                        return Cursors.SizeWE;
                    case 5:
                        return Cursors.SizeNWSE;
                    case 6:
                        return Cursors.SizeNS;
                    case 7:
                        return Cursors.SizeNESW;
                    case 8:
                        return Cursors.SizeWE;
                    default:
                        return Cursors.Default;
                }
            }
            else if (lineShape == LineShape.HLine)
            {
                switch (handleNumber)
                {
                    case 1:
                    case 2:
                        return Cursors.SizeWE;
                    default:
                        return Cursors.Default;
                }
            }
            else
            {
                switch (handleNumber)
                {
                    case 1:
                    case 2:
                        return Cursors.SizeNS;
                    default:
                        return Cursors.Default;
                }
            }
        }
        /// <summary>
        /// For a rectangle only the edges named by the handle move, and there is no normalization
        /// here. With bounds 4,4,4,12 (right 8), dragging handle 4 to x=10 gives Width 6.
        /// </summary>
        public override void MoveHandleTo(PointF point, int handleNumber)
        {
            Trace.WriteLine("MoveHandleTo");
            if (lineShape == LineShape.FillRect)
            {
                float left = rectangle.Left;
                float top = rectangle.Top;
                float right = rectangle.Right;
                float bottom = rectangle.Bottom;

                switch (handleNumber)
                {
                    case 1:
                        left = point.X;
                        top = point.Y;
                        break;
                    case 2:
                        top = point.Y;
                        break;
                    case 3:
                        right = point.X;
                        top = point.Y;
                        break;
                    case 4:
                        right = point.X;
                        break;
                    case 5:
                        right = point.X;
                        bottom = point.Y;
                        break;
                    case 6:
                        bottom = point.Y;
                        break;
                    case 7:
                        left = point.X;
                        bottom = point.Y;
                        break;
                    case 8:
                        left = point.X;
                        break;
                }
                SetRectangle(left, top, right - left, bottom - top);
            }
            else if (handleNumber == 1)
            {
                // Moves the start point while keeping the far end fixed. With X=4 and Width=20
                // (end at 24), dropping at x=2 gives Width 22 and X 2, so the end stays at 24. The
                // other axis is never changed, which keeps a line straight.
                if (lineShape == LineShape.HLine)
                {
                    Width += X - point.X;
                    X = point.X;
                }
                else
                {
                    Height += Y - point.Y;
                    Y = point.Y;
                }
            }
            else
            {
                // Sets the length so that the last covered pixel, X + Width - 1, lands on the
                // point. With X=4 and Width=20 the last pixel is 23, and dropping at x=30 adds 7,
                // so Width becomes 27.
                if (lineShape == LineShape.HLine)
                {
                    Width += point.X - (X + Width - 1);
                }
                else
                {
                    Height += point.Y - (Y + Height - 1);
                }
            }
            // Bounds changed, so the cached path, pen and region no longer match and are
            // discarded.
            Invalidate();
        }
        public override void Move(float deltaX, float deltaY)
        {
            // A locked shape ignores whole-shape moves.
            if (Locked == true) return;
            X += deltaX;
            Y += deltaY;
            Invalidate();
        }
        /// <summary>
        /// Each object is disposed and set to null on its own, because CreateObjects rebuilds all
        /// three only when AreaPath is null.
        /// </summary>
        protected void Invalidate()
        {
            if (AreaPath != null)
            {
                AreaPath.Dispose();
                AreaPath = null;
            }
            if (AreaPen != null)
            {
                AreaPen.Dispose();
                AreaPen = null;
            }
            if (AreaRegion != null)
            {
                AreaRegion.Dispose();
                AreaRegion = null;
            }
        }
        /// <summary>
        /// Builds the objects once, from the origin to the last covered pixel, widened by a 7-pixel
        /// pen into a region. It does nothing while AreaPath is still set, so a bounds change must
        /// go through Invalidate first.
        /// </summary>
        protected virtual void CreateObjects()
        {
            if (AreaPath != null) return;
            AreaPath = new GraphicsPath();
            AreaPen = new Pen(Color.Black, 7);
            AreaPath.AddLine(X, Y, X + Width - 1, Y + Height - 1);
            AreaPath.Widen(AreaPen);
            AreaRegion = new Region(AreaPath);
        }

        /// <summary>
        /// GDI+ objects are left out of serialization, so after deserialization they are null until
        /// CreateObjects runs again.
        /// </summary>
        [NonSerialized] private GraphicsPath areaPath;
        protected GraphicsPath AreaPath
        {
            get { return areaPath; }
            set { areaPath = value; }
        }
        [NonSerialized] private Pen areaPen;
        protected Pen AreaPen
        {
            get { return areaPen; }
            set { areaPen = value; }
        }
        [NonSerialized] private Region areaRegion;
        protected Region AreaRegion
        {
            get { return areaRegion; }
            set { areaRegion = value; }
        }
        #endregion

        /// <summary>
        /// Decides the handle count, the handle cursors and which remembered default a size change
        /// goes to. Constructors that assign it last leave the FillRect initializer in force while
        /// Width and Height are set.
        /// </summary>
        [Browsable(false)]
        public LineShape lineShape = LineShape.FillRect;

        /// <summary>
        /// Gets or sets the height
        /// </summary>
        [CategoryAttribute("Appearance"),
                  DescriptionAttribute("Gets or sets the height")]
        public float Height
        {
            get
            {
                return qheight;
            }
            // Only a real change is stored. For a horizontal line the height is the stroke
            // thickness and goes to hStrokeStatic; for a vertical line or a rectangle it is the
            // length or size and goes to qheightStatic.
            set
            {
                if (qheight != value)
                {
                    qheight = value;
                    switch (lineShape)
                    {
                        case LineShape.HLine:
                            hStrokeStatic = value;
                            break;
                        case LineShape.VLine:
                            qheightStatic = value;
                            break;
                        case LineShape.FillRect:
                            qheightStatic = value;
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Gets or sets the Operation:'o', overwrite this line onto the label, 'e', exclusive-or this line onto the label.
        /// </summary>
        [CategoryAttribute("Action"),
                  DescriptionAttribute("Gets or sets the Operation:'o', overwrite this line onto the label, 'e', exclusive-or this line onto the label.")]
        public char Operation { set; get; }

        /// <summary>
        /// Gets or sets the width
        /// </summary>
        [CategoryAttribute("Appearance"),
                  DescriptionAttribute("Gets or sets the width")]
        public float Width
        {
            get
            {
                return qwidth;
            }
            // For a horizontal line or a rectangle the width is the length or size and goes to
            // qwidthStatic; for a vertical line it is the stroke thickness and goes to
            // vStrokeStatic.
            set
            {
                if (qwidth != value)
                {
                    qwidth = value;
                    switch (lineShape)
                    {
                        case LineShape.HLine:
                            qwidthStatic = value;
                            break;
                        case LineShape.VLine:
                            vStrokeStatic = value;
                            break;
                        case LineShape.FillRect:
                            qwidthStatic = value;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Height in pixels
        /// </summary>
        internal int _HeightInPixel { get { return (int)Math.Round(GraphicShape.ConvertFactor(UnitType, Dpi) * Height, 0); } }

        /// <summary>
        /// Width in pixels
        /// </summary>
        internal int _WidthInPixel { get { return (int)Math.Round(GraphicShape.ConvertFactor(UnitType, Dpi) * Width, 0); } }

        /// <summary>
        /// lineShape is still FillRect here from its initializer, so these sizes become the
        /// remembered rectangle defaults.
        /// </summary>
        public Line()
        {
            Name = "L";
            Height = 12f;
            X = 4;
            Y = 4;
            Width = 4;
            Operation = 'o';
            lineShape = LineShape.FillRect;
        }

        /// <summary>
        /// Reads a command such as "Lo,10,20,49,21", where the last two values are the inclusive
        /// far corner in pixels. The second character of the first field is the operation, and
        /// Width is (49 - 10 + 1) / f. With fewer than five fields only Name is set, and a
        /// non-numeric field makes Convert.ToInt32 throw.
        /// </summary>
        public Line(string command)
        {
            Name = "L";
            float f = GraphicShape.ConvertFactor(UnitType, Dpi);

            string[] fields = command.Split(',');
            if (fields.Length < 5) return;
            Operation = fields[0][1];
            X = Convert.ToInt32(fields[1]) / f;
            Y = Convert.ToInt32(fields[2]) / f;
            Width = Convert.ToInt32(fields[3]) / f - X + 1.0F / f;
            Height = Convert.ToInt32(fields[4]) / f - Y + 1.0F / f;
            
            // The shape follows the aspect ratio. With f = 1 the example gives Width 40 and Height
            // 2; since 40 > 8 × 2 it is an HLine. A shape more than eight times taller than it is
            // wide is a VLine, and anything else is a FillRect.
            if (8.0F * Width < Height) lineShape = LineShape.VLine;
            else if (Width > 8.0F * Height) lineShape = LineShape.HLine;
            else lineShape = LineShape.FillRect;
        }

        /// <summary>
        /// The sizes go to qwidthStatic and qheightStatic because lineShape is still FillRect while
        /// they are set.
        /// </summary>
        public Line(float x, float y, float width, float height)
        {
            Name = "L";
            X = x;
            Y = y;
            Operation = 'o';
            Width = width;
            Height = height;
            lineShape = LineShape.FillRect;
        }

        /// <summary>
        /// lineShape is assigned before the sizes, so each shape takes its own remembered length
        /// and stroke. Setting them to the same values triggers no further update.
        /// </summary>
        public Line(float x, float y, LineShape shape)
        {
            Name = "L";
            X = x;
            Y = y;
            Operation = 'o';
            lineShape = shape;
            switch (lineShape)
            {
                case LineShape.HLine:
                    Width = qwidthStatic;
                    Height = hStrokeStatic;
                    break;
                case LineShape.VLine:
                    Width = vStrokeStatic;
                    Height = qheightStatic;
                    break;
                case LineShape.FillRect:
                    Width = qwidthStatic;
                    Height = qheightStatic;
                    break;
            }
        }

        /// <summary>
        /// Writes Dpi and the command text to the console after the base class output.
        /// </summary>
        internal override void Display()
        {
            base.Display();
            Console.WriteLine(Dpi);
            Console.WriteLine("Tostring  " + MyToString());
        }

        /// <summary>
        /// "LO" Overwrites this line onto the label.(Rectangle with X and Y as upper left corner, Width and Height may be set)
        /// "LE" Exclusive-or this line onto the label.(Rectangle with X and Y as upper left corner, Width and Height may be set)。
        ///  Can be used to draw horizontal or vertical lines 
        /// </summary>
        internal override string MyToString()
        {
            // EZPL gets the inclusive corner form that the command constructor reads back: X=10
            // with Width=40 becomes 10 to 49. The other language gets the origin plus width and
            // height, with "LO" for operation 'o' and "LE" for any other value.
            if (PrintJob.printerLanguage == PrinterLanguage.EZPL)
                return Name + Operation + ","
                       + _XInPixel + "," + _YInPixel + ","
                       + (_XInPixel + _WidthInPixel - 1) + "," + (_YInPixel + _HeightInPixel - 1);
            else
            {
                if (Operation == 'o')
                    return "LO" + _XInPixel + "," + _YInPixel + "," + _WidthInPixel + "," + _HeightInPixel;
                else
                    return "LE" + _XInPixel + "," + _YInPixel + "," + _WidthInPixel + "," + _HeightInPixel;
            }
        }
        /// <summary>
        /// Same formats, with the preview offset added to the origin and, for EZPL, to the far
        /// corner.
        /// </summary>
        internal override string MyToString(float x, float y)//the coordinate of preview based on rotation
        {
            if (PrintJob.printerLanguage == PrinterLanguage.EZPL)
                return Name + Operation + "," 
                       + (x + _XInPixel) + "," + (y + _YInPixel) + "," 
                       + (x + _XInPixel + _WidthInPixel - 1) + "," + (y + _YInPixel + _HeightInPixel - 1);
            else
            {
                if (Operation == 'o')
                    return "LO" + (x + _XInPixel) + "," + (y + _YInPixel) + "," + _WidthInPixel + "," + _HeightInPixel;
                else
                    return "LE" + (x + _XInPixel) + "," + (y + _YInPixel) + "," + _WidthInPixel + "," + _HeightInPixel;
            }
        }
    }
}
