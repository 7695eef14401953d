/*
 * Implements an outlined rectangle shape that draws four filled bars, offers eight resize handles,
 * and writes itself as a printer command in EZPL or another form. The width, height and stroke
 * setters copy each new value into the base-class statics, and the (x, y) constructor reads them
 * back, so a newly placed rectangle matches the last one edited. Editing goes from HitTest to
 * MoveHandleTo or Move, then Normalize, which repairs the negative width or height left when a
 * handle is dragged past the opposite edge. Sizes are scaled to dots with ConvertFactor, while X
 * and Y are only rounded.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace FenmeRen
{
    [Serializable]
    public class QRectangle : GraphicShape
    {
        public override void Draw(Graphics g)
        {
            // The outline is made of four solid bars, not a pen stroke. With X = 4, Y = 4, width
            // 40, height 12, strokes of 1 and a factor of 1, the bars are (4, 4, 40, 1) on top,
            // (4, 15, 40, 1) at the bottom, (4, 4, 1, 12) on the left and (43, 4, 1, 12) on the
            // right; the corners overlap.
            SolidBrush brush = new SolidBrush(qColor);
            g.FillRectangle(brush, _XInPixel, _YInPixel, _WidthInPixel, _HStrokeInPixel);
            g.FillRectangle(brush, _XInPixel, _YInPixel + _HeightInPixel - _HStrokeInPixel, _WidthInPixel, _HStrokeInPixel);
            g.FillRectangle(brush, _XInPixel, _YInPixel, _VStrokeInPixel, _HeightInPixel);
            g.FillRectangle(brush, _XInPixel + _WidthInPixel - _VStrokeInPixel, _YInPixel, _VStrokeInPixel, _HeightInPixel);
            brush.Dispose();
        }

        protected RectangleF rectangle
        {
            // Built fresh on each read, so editing the returned struct does not change the shape;
            // the setter goes through X and Y, which also moves the alignment point.
            get { return new RectangleF(X, Y, Width, Height); }
            set
            {
                X = value.X;
                Y = value.Y;
                Width = value.Width;
                Height = value.Height;
            }
        }


        protected void SetRectangle(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public override int HandleCount
        {
            get { return 8; }
        }

        public override PointF GetHandle(int handleNumber)
        {
            float x, y;
            // Handles run clockwise from the top-left corner (1) through top-middle, top-right,
            // right-middle, bottom-right, bottom-middle and bottom-left to left-middle (8), with
            // the mid-edge handles on these centers.
            float xCenter = X + Width / 2;
            float yCenter = Y + Height / 2;
            x = X;
            y = Y;
            switch (handleNumber)
            {
                case 1:
                    x = rectangle.Left;
                    y = rectangle.Top;
                    break;
                case 2:
                    x = xCenter;
                    y = rectangle.Top;
                    break;
                case 3:
                    x = rectangle.Right;
                    y = rectangle.Top;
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
                    x = rectangle.Left;
                    y = rectangle.Bottom;
                    break;
                case 8:
                    x = rectangle.Left;
                    y = yCenter;
                    break;
            }
            return new PointF(x, y);
        }

        public override int HitTest(PointF point)
        {
            // Handles are checked only while selected, and before the body, so a click on a corner
            // handle returns its number rather than 0.
            if (Selected)
            {
                for (int i = 1; i <= HandleCount; i++)
                {
                    if (GetHandleRectangle(i).Contains(point))
                        return i;
                }
            }
            // Returns 0 for a hit inside the rectangle and -1 for a miss; the bounds test uses the
            // unscaled X, Y, Width and Height.
            if (PointInObject(point))
                return 0;

            return -1;
        }


        protected override bool PointInObject(PointF point)
        {
            return rectangle.Contains(point);
        }

        public override Cursor GetHandleCursor(int handleNumber)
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


        /// <summary>
        /// Moves only the edges tied to the handle; dragging handle 4 of a rectangle spanning x =
        /// 10 to 50 to x = 5 gives a width of -5 until Normalize turns it into X = 5, width 5.
        /// </summary>
        public override void MoveHandleTo(PointF point, int handleNumber)
        {
            float left, top, right, bottom;
            left = rectangle.Left;
            top = rectangle.Top;
            right = rectangle.Right;
            bottom = rectangle.Bottom;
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

        public override bool IntersectsWith(RectangleF inRect)
        {
            return rectangle.IntersectsWith(inRect);
        }

        public override void Move(float deltaX, float deltaY)
        {
            // Locked shapes ignore mouse moves; handle moves through MoveHandleTo do not check
            // Locked.
            if (Locked) return;
            X += deltaX;
            Y += deltaY;
        }

        public override void Normalize()
        {
            // Rewrites the rectangle with swapped edges so the width and height are non-negative.
            rectangle = GetNormalizedRectangle(rectangle);
        }

        [Description("Gets or sets the height")]
        [Category("Appearance")]
        public float Height
        {
            get { return qheight; }
            set
            {
                // Also updates the shared default height, so later rectangles placed with
                // QRectangle(float, float) get this height.
                if (qheight != value)
                {
                    qheight = value;
                    qheightStatic = value;
                }
            }
        }

        [Category("Appearance")]
        [Description("Gets or sets the HStroke (border thickness)")]
        public float HStroke
        {
            get { return hStroke; }
            set
            {
                if (hStroke != value)
                {
                    hStroke = value;
                    hStrokeStatic = value;
                }
            }
        }

        [Category("Appearance")]
        [Description("Gets or sets the VStroke (border thickness)")]
        public float VStroke
        {
            get { return vStroke; }
            set
            {
                if (vStroke != value)
                {
                    vStroke = value;
                    vStrokeStatic = value;
                }
            }
        }

        [Description("Gets or sets the Width")]
        [Category("Appearance")]
        public float Width
        {
            get { return qwidth; }
            set
            {
                if (qwidth != value)
                {
                    qwidth = value;
                    qwidthStatic = value;
                }
            }
        }

        internal int _HeightInPixel
        {
            get
            {
                // Converts the stored size to dots and rounds; a height of 12 in dots stays 12,
                // while 1.5 mm at 200 dpi gives 1.5 * 8 = 12.
                return (int)Math.Round((ConvertFactor(UnitType, Dpi) * (Height)));
            }
        }

        internal int _WidthInPixel
        {
            get
            {
                return (int)Math.Round((ConvertFactor(UnitType, Dpi) * (Width)));
            }
        }

        internal int _HStrokeInPixel
        {
            get
            {
                return (int)Math.Round((ConvertFactor(UnitType, Dpi) * (HStroke)));
            }
        }

        internal int _VStrokeInPixel
        {
            get
            {
                return (int)Math.Round((ConvertFactor(UnitType, Dpi) * (VStroke)));
            }
        }

        public QRectangle()
        {
            // These assignments run the setters, so making a default rectangle also resets the
            // shared stroke and size defaults to these values.
            Name = "R";
            HStroke = 1;
            Height = 12;
            X = 4;
            Y = 4;
            Width = 4;
            VStroke = 1;
        }

        public QRectangle(String command)
        {
            Name = "R";

            // No base constructor is named, so the parameterless one has already set dots at 200
            // dpi and the factor here is 1.
            float factor = ConvertFactor(UnitType, Dpi);

            String[] termsArray = command.Split(',');
            // With fewer than six comma-separated terms, the rectangle keeps the base position (4,
            // 4) and zero size and strokes.
            if (termsArray.Length < 6)
                return;

            // Substring(1) drops the command letter, and the end coordinates in the next terms are
            // inclusive; "R10,20,49,59,2,3" gives X = 10, Y = 20, width 49 - 10 + 1 = 40, height
            // 40, VStroke 2 and HStroke 3. A non-numeric term throws from Convert.ToInt32, which
            // is not caught here.
            X = Convert.ToInt32(termsArray[0].Substring(1)) / factor;
            Y = Convert.ToInt32(termsArray[1]) / factor;
            Width = Convert.ToInt32(termsArray[2]) / factor - X + 1 / factor;
            Height = Convert.ToInt32(termsArray[3]) / factor - Y + 1 / factor;
            VStroke = Convert.ToInt32(termsArray[4]) / factor;
            HStroke = Convert.ToInt32(termsArray[5]) / factor;

        }

        public QRectangle(float x, float y)
        {
            Name = "R";
            // Seeds stroke and size from the shared statics, so a newly placed rectangle copies
            // the last values set on any rectangle.
            HStroke = hStrokeStatic;
            X = x; Y = y;
            VStroke = vStrokeStatic;
            Width = qwidthStatic;
            Height = qheightStatic;
        }

        internal override void Display()
        {
            base.Display();

            Console.WriteLine(Dpi);
            Console.WriteLine("Tostring  " + MyToString());
        }

        internal override string MyToString()
        {
            return MyToString(0, 0);
        }

        /// <summary>
        /// The end coordinates are inclusive, hence the -1. For example, X = 10 and width 40 give
        /// an end of 49. The EZPL form lists the strokes last; the other form uses an "X" prefix
        /// with only the vertical stroke, placed third.
        /// </summary>
        internal override string MyToString(float x, float y)
        {
            // The x and y offsets shift every coordinate but not the strokes. The rectangle parsed
            // from "R10,20,49,59,2,3" writes back that same EZPL text with zero offsets, and
            // "X10,20,2,49,59" in the other form.
            if (PrintJob.printerLanguage == PrinterLanguage.EZPL)
                return Name + (x + _XInPixel) + "," + (y + _YInPixel) + "," + (x + _XInPixel + _WidthInPixel - 1) + "," + (y + _YInPixel + _HeightInPixel - 1) + "," + _VStrokeInPixel + "," + _HStrokeInPixel;
            return "X" + (x + _XInPixel) + "," + (y + _YInPixel) + "," + _VStrokeInPixel + "," + (x + _XInPixel + _WidthInPixel - 1) + "," + (y + _YInPixel + _HeightInPixel - 1);
        }

        public static Rectangle GetNormalizedRectangle(int x1, int y1, int x2, int y2)
        {
            // Swaps coordinates so the first corner is the smaller one; (50, 40) and (10, 20) give
            // a rectangle at (10, 20) with width 40 and height 20.
            if (x2 < x1)
            {
                int tmp = x2;
                x2 = x1;
                x1 = tmp;
            }
            if (y2 < y1)
            {
                int tmp = y2;
                y2 = y1;
                y1 = tmp;
            }
            return new Rectangle(x1, y1, x2 - x1, y2 - y1);
        }

        public static RectangleF GetNormalizedRectangle(float x1, float y1, float x2, float y2)
        {
            if (x2 < x1)
            {
                float tmp = x2;
                x2 = x1;
                x1 = tmp;
            }
            if (y2 < y1)
            {
                float tmp = y2;
                y2 = y1;
                y1 = tmp;
            }
            return new RectangleF(x1, y1, x2 - x1, y2 - y1);
        }


        public static Rectangle GetNormalizedRectangle(Point p1, Point p2)
        {
            return GetNormalizedRectangle(p1.X, p1.Y, p2.X, p2.Y);
        }

        public static RectangleF GetNormalizedRectangle(PointF p1, PointF p2)
        {
            return GetNormalizedRectangle(p1.X, p1.Y, p2.X, p2.Y);
        }

        public static Rectangle GetNormalizedRectangle(Rectangle r)
        {
            // Turns the rectangle into corner coordinates first, so a negative width or height
            // comes back positive with the origin moved to the smaller edge.
            return GetNormalizedRectangle(r.X, r.Y, r.X + r.Width, r.Y + r.Height);
        }

        public static RectangleF GetNormalizedRectangle(RectangleF r)
        {
            return GetNormalizedRectangle(r.X, r.Y, r.X + r.Width, r.Y + r.Height);
        }
    }
}
