/*
 * Defines the abstract base for label shapes: position, colors, fill and stroke flags,
 * orientation, alignment, and the hooks for handle-based editing that derived shapes override.
 * Several setters copy the new value into a static field as well as the instance, and the
 * constructors read the color statics back, so a new shape starts with the last color set on any
 * shape. Editing runs through GetHandle, GetHandleRectangle, HitTest and DrawTracker, which all
 * number handles from 1 to HandleCount. Printer output starts at MyToString, which the
 * ToStringDBase and Print methods wrap, optionally binding a data row first, before sending the
 * text plus a newline to PrintJob.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;
using System.Data;
using System.Xml.Serialization;

namespace FenmeRen
{
    // ObjectId is the initial id which is incremented by 1 every time you create a new object.
    // Every code command has a unique ObjectId

    /// <summary>
    /// Provides a base class for all graphic shapes within the QLabel environment.
    /// </summary>
    [Serializable]
    public abstract class GraphicShape : ICloneable
    {
        /// <summary>
        /// Shared by all shapes: the qColor and qForgroundColor setters write here, and both
        /// constructors copy these values into each new shape, so a color choice carries over to
        /// the next shape created.
        /// </summary>
        protected static Color color = Color.Black;
        protected static Color forground_color = Color.Black;
        /// <summary>
        /// Per-instance, unlike the colors above; only the iBackground_color setter changes it,
        /// choosing between white and black.
        /// </summary>
        protected Color background_color = Color.White;
        protected static Color inv_color = Color.FromArgb(127, 255, 255, 0);
        /// <summary>
        /// Both are assigned once in the static constructor and stay null if creating the 1x1
        /// bitmap or its Graphics fails.
        /// </summary>
        internal static readonly System.Drawing.Image _fakeImage;
        internal static readonly Graphics _graphics;

        public static int ObjectId;

        public static float
          Zoom = 1f;

        private bool selected = false;		// true when object has been selected, false otherwise

        /// <summary>
        /// Shared defaults for stroke and size; the QRectangle setters write these on every change
        /// and QRectangle(float, float) reads them back when placing a new rectangle.
        /// </summary>
        protected static float
          vStrokeStatic = 2f,
          hStrokeStatic = 2f,
          qheightStatic = 10f,
          qwidthStatic = 10f,
          strokeStatic = 2f;

        [Browsable(false)]
        public bool qHitOnCircumferance { get; set; }

        /// <summary>
        /// Per-instance backing fields for the stroke and size properties that derived shapes
        /// expose.
        /// </summary>
        internal float vStroke;
        internal float hStroke;
        internal float qheight;
        internal float qwidth;

        private Color qcolor;
        private Color qforground_color;

        /// <summary>
        /// Starts at uint.MaxValue, which the iBackground_color rule maps to white, matching the
        /// white initial value of background_color.
        /// </summary>
        private uint ibackground_color = uint.MaxValue;

        public virtual void Draw(Graphics g)
        {
        }

        [Browsable(false)]
        public bool Selected
        {
            get { return selected; }
            set { selected = value; }
        }

        [XmlIgnore]
        [Description("Gets or sets the color of this item")]
        [Category("Appearance")]
        public Color qColor
        {
            get { return qcolor; }
            set
            {
                // The comparison keeps an unchanged value from rewriting the shared static; a real
                // change updates both, so later constructors pick it up.
                if (qcolor != value)
                {
                    qcolor = value;
                    color = value;
                }
            }
        }

        [XmlIgnore]
        [Description("Gets or sets the filled forground color")]
        [Category("Appearance")]
        public Color qForgroundColor
        {
            get { return qforground_color; }
            set
            {
                if (qforground_color != value)
                {
                    qforground_color = value;
                    forground_color = value;
                }
            }
        }

        [XmlIgnore]
        [Description("Gets or sets the filled background color")]
        [Category("Appearance")]
        public Color qBackgroundColor
        {
            get { return background_color; }
        }


        public uint iBackground_color
        {
            get { return ibackground_color; }
            set
            {
                if (ibackground_color != value)
                {
                    ibackground_color = value;
                    // Only zero versus nonzero matters: 0 gives black, and any other value,
                    // including the default uint.MaxValue, gives white.
                    if (ibackground_color != 0)
                        background_color = Color.White;
                    else
                        background_color = Color.Black;
                }
            }
        }

        [XmlAttribute]
        [Description("Gets or sets the HatchStyle.")]
        [Category("Appearance")]
        public HatchStyle Style
        {
            set;
            get;
        }

        private bool locked = false;

        [Category("Behavior")]
        [XmlAttribute]
        [Description("Gets or sets the flag to enable item locked. A locked item will not be moved by mouse.")]
        public bool Locked
        {
            get { return locked; }
            set { locked = value; }
        }

        [XmlAttribute]
        [Description("Gets or sets the bStroke.")]
        [Category("Appearance")]
        public bool bStroke
        {
            set;
            get;
        }

        [Description("Gets or sets the bFill.")]
        [Category("Appearance")]
        [XmlAttribute]
        public bool bFill
        {
            set;
            get;
        }

        internal bool justcreated;

        [Browsable(false)]
        public virtual int HandleCount
        {
            // With no handles here, the 1-to-HandleCount loops in DrawTracker and in derived
            // HitTest overrides do nothing unless a derived type overrides this count.
            get { return 0; }
        }
        int id;


        [Browsable(false)]
        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Runs once before the type is first used and gives shapes a Graphics object that is not
        /// tied to any control.
        /// </summary>
        static GraphicShape()
        {
            try
            {
                _fakeImage = new Bitmap(1, 1);
                _graphics = Graphics.FromImage(_fakeImage);
            }
            catch (Exception)
            {
                // The exception is caught, so type initialization still completes, but _fakeImage
                // and _graphics stay null from then on.
                Trace.WriteLine("static GraphicShape error");
                MessageBox.Show("static GraphicShape error.");
            }
        }


        public virtual void qMouseClickOnHandle(int handle)
        {
        }

        public virtual void qMouseClickOnBorder()
        {
        }

        public GraphicShape(String name, float x, float y, float dpi, Unit unittype)
        {
            Dpi = dpi;
            // Goes through the property so the shared static color is copied into this instance's
            // qcolor when they differ.
            qColor = color;
            Name = name;
            UnitType = unittype;
            qx = x;
            qy = y;
            // The alignment point starts at the position; later X and Y assignments keep it in
            // step, while AlignPointX and AlignPointY can move it on its own.
            alignPoint = new PointF(x, y);
            id = ObjectId++;
            qForgroundColor = forground_color;
            // Written to the field, not the property, so background_color is left at its white
            // initial value.
            ibackground_color = uint.MaxValue;
            bFill = true;
            bStroke = true;
            Style = HatchStyle.Cross;
        }

        /// <summary>
        /// Derived constructors that name no base constructor land here, which is why they see
        /// Unit.Dot and 200 dpi, making ConvertFactor return 1.
        /// </summary>
        public GraphicShape()
            : this("None", 4f, 4f, 200f, Unit.Dot)
        {
        }

        /// <summary>
        /// Same setup as the five-argument constructor, with the dpi fixed at 200 and the unit
        /// fixed to dots instead of being passed in.
        /// </summary>
        public GraphicShape(String name, float x, float y)
        {
            Dpi = 200f;
            qColor = color;
            Name = name;
            UnitType = Unit.Dot;
            qx = x;
            qy = y;
            alignPoint = new PointF(x, y);
            id = ObjectId++;
            qForgroundColor = forground_color;
            ibackground_color = uint.MaxValue;
            bFill = true;
            bStroke = true;
            Style = HatchStyle.Cross;
        }

        public object Clone()
        {
            // A shallow copy made without running a constructor, so the clone keeps the same Id
            // and ObjectId is not advanced.
            return MemberwiseClone();
        }

        /// <summary>
        /// Returns how many dots one unit spans at the given dpi; at 200 dpi an inch gives 200, a
        /// millimetre 200/25 = 8, a centimetre 200/2.5 = 80, and a point 200/72 ≈ 2.78. Dots and
        /// any unlisted unit give 1.
        /// </summary>
        public static float ConvertFactor(Unit UnitType, float Dpi)
        {
            switch (UnitType)
            {
                case Unit.Dot:
                    return 1;
                case Unit.Inch:
                    return Dpi;
                case Unit.Mm:
                    return Dpi / 25f;
                case Unit.Cm:
                    return Dpi / 2.5f;
                case Unit.Point:
                    return Dpi / 72f;
                default:
                    return 1;
            }
        }

        public virtual Cursor GetOutlineCursor(int handleNumber)
        {
            return Cursors.Cross;
        }


        public virtual PointF GetHandle(int handleNumber)
        {
            return new PointF(0, 0);
        }

        public virtual RectangleF GetHandleRectangle(int handleNumber)
        {
            PointF point = GetHandle(handleNumber);

            // A 7x7 square whose corner is 3 units up and left of the handle point; a handle at
            // (10, 10) covers (7, 7) through (14, 14).
            return new RectangleF(point.X - 3, point.Y - 3, 7, 7);
        }

        public virtual void DrawTracker(Graphics g)
        {
            // Trackers are drawn only for selected shapes, and a single black brush is reused for
            // every handle before being disposed.
            if (!Selected)
                return;

            SolidBrush brush = new SolidBrush(Color.Black);
            for (int i = 1; i <= HandleCount; i++)
            {
                RectangleF handle = GetHandleRectangle(i);
                g.FillRectangle(brush, handle);
            }
            brush.Dispose();
        }

        public virtual int HitTest(PointF point)
        {
            return -1;
        }


        public virtual void Resize(SizeF newscale, SizeF oldscale)
        {
        }

        /// <summary>
        /// Divides out the old scale before applying the new one; X = 10 with an old width scale of
        /// 2 and a new one of 3 gives 10 / 2 * 3 = 15. A zero old scale yields infinity or NaN
        /// rather than an exception, because the math is in float.
        /// </summary>
        public static PointF RecalcPoint(PointF pp, SizeF newscale, SizeF oldscale)
        {
            PointF point = pp;
            point.X /= oldscale.Width;
            point.Y /= oldscale.Height;
            point.X *= newscale.Width;
            point.Y *= newscale.Height;
            return point;
        }

        public static float RecalcFloat(float val, float newscale1, float oldscale1)
        {
            // Same rescaling for a single value; 12 with old 4 and new 2 gives 6.
            val /= oldscale1;
            val *= newscale1;
            return val;
        }

        protected virtual bool PointInObject(PointF point)
        {
            return false;
        }

        public virtual Cursor GetHandleCursor(int handleNumber)
        {
            return Cursors.Default;
        }

        public virtual bool IntersectsWith(RectangleF rectangle)
        {
            return false;
        }

        public virtual void Move(float deltaX, float deltaY)
        {
        }

        public virtual void MoveHandleTo(PointF point, int handleNumber)
        {
        }

        public virtual void Dump()
        {
            Trace.WriteLine(GetType().Name);
            Trace.WriteLine("Selected = " + selected.ToString(CultureInfo.InvariantCulture) + " ID = " + id.ToString(CultureInfo.InvariantCulture));
        }

        public virtual void Normalize()
        {
        }

        internal bool Justcreated
        {
            get { return justcreated; }
            set { justcreated = value; }
        }

        protected float Dpi { get; set; }


        static internal Orientation directionStatic = Orientation.Angle0;

        protected Orientation direction;

        [XmlAttribute]
        [Description("Gets or sets the Direction")]
        [Category("Appearance")]
        public Orientation Direction
        {
            get { return direction; }
            set
            {
                // The check uses the exact runtime type, so any type other than Text or WindowText
                // has its numeric value reduced modulo 4; for example, 5 becomes 1 and 6 becomes
                // 2.
                if (GetType() != typeof(Text) && GetType() != (typeof(WindowText)))
                    value = (Orientation)((int)value % 4);
                if (direction != value)
                {
                    // A real change marks the shape as just created and records the orientation in
                    // the shared static.
                    justcreated = true;
                    direction = value;
                    directionStatic = value;
                }
            }
        }

        [Browsable(false)]
        public string Name
        {
            get;
            set;
        }

        protected Unit UnitType
        {
            get;
            set;
        }

        internal TextAlignment alignment;

        internal static TextAlignment alignmentStatic = TextAlignment.Left;

        internal PointF alignPoint;

        protected float qx, qy;

        [Browsable(true)]
        [XmlAttribute]
        [DefaultValue(0f)]
        [Description(" x-coordinate of the upper-left corner of the item")]
        [Category("Position")]
        public float X
        {
            get { return qx; }
            // The chained assignment moves the alignment point's X along with the position.
            set { alignPoint.X = qx = value; }
        }

        [XmlAttribute]
        [DefaultValue(0f)]
        [Category("Position")]
        [Browsable(true)]
        [Description(" y-coordinate of the upper-left corner of the item")]
        [ReadOnly(false)]
        public float Y
        {
            get { return qy; }
            set { alignPoint.Y = qy = value; }
        }

        [Description("Gets or sets the Alignment.")]
        [Category("Appearance")]
        [XmlAttribute]
        public TextAlignment Alignment
        {
            get { return alignment; }
            set
            {
                if (alignment != value)
                {
                    alignment = value;
                    alignmentStatic = value;
                }
            }
        }

        [Description("Gets the X of Alignment Point, sets sRowIndex for database search.")]
        [Category("Appearance")]
        [XmlAttribute]
        public float AlignPointX
        {
            get { return alignPoint.X; }
            set
            {
                // Negative values are ignored silently, so the alignment point keeps its previous
                // X.
                if (value >= 0)
                    alignPoint.X = value;
            }
        }

        [Description("Gets the Y of Alignment Point, sets sRowIndex for database search.")]
        [XmlAttribute]
        [Category("Appearance")]
        public float AlignPointY
        {
            get { return alignPoint.Y; }
            set
            {
                if (value >= 0)
                    alignPoint.Y = value;
            }
        }


        protected int _XInPixel
        {
            get
            {
                // Math.Round defaults to banker's rounding, so 2.5 becomes 2 and 3.5 becomes 4; no
                // unit conversion is applied, unlike the size properties of derived shapes.
                return (int)Math.Round(X);
            }
        }
        protected int _YInPixel
        {
            get
            {
                return (int)Math.Round(Y);
            }
        }

        /// <summary>
        /// Method for matching strings
        /// </summary>
        /// <param name="source">source</param>
        /// <param name="pattern">pattern</param>
        /// <returns></returns>
        static protected int FastIndexOf(string source, string pattern)
        {
            // Edge cases are handled up front: a null pattern throws, an empty pattern matches at
            // 0, and a single character is handed to string.IndexOf.
            if (pattern == null) throw new ArgumentNullException();
            if (pattern.Length == 0) return 0;
            if (pattern.Length == 1) return source.IndexOf(pattern[0]);
            bool found;
            // The number of valid start positions; "abcab" searched for "ab" gives 5 - 2 + 1 = 4
            // candidates, indices 0 to 3.
            int limit = (source.Length - pattern.Length + 1);
            if (limit < 1) return -1;
            // Store first two chars of pattern for speed
            char c0 = pattern[0];
            char c1 = pattern[1];
            // Find the first occurrence of the first character
            int first = source.IndexOf(c0, 0, limit);
            while (first != -1)
            {
                // Check for second char
                if (source[first + 1] != c1)
                {
                    // Resumes at the next index, shrinking the count so the search still ends
                    // before the limit.
                    first = source.IndexOf(c0, first + 1, limit - first - 1);
                    continue;
                }
                // Check rest of pattern
                found = true;
                // Checking the second character first filters out most false starts; for "abcab"
                // and "ab", index 0 matches at once and returns 0.
                for (int j = 2; j < pattern.Length; j++)
                {
                    if (source[first + j] != pattern[j])
                    {
                        found = false;
                        break;
                    }
                }
                if (found) return first;
                // On a mismatch past the second character, scanning continues after this start
                // rather than skipping ahead, so overlapping matches are still found.
                first = source.IndexOf(c0, first + 1, limit - first - 1);
            }
            return -1;
        }

        internal virtual void Display()
        {
            Console.WriteLine("Graphic Information:");
        }

        internal virtual string MyToString()
        {
            return "";
        }

        internal virtual string MyToString(float x, float y)
        {
            return "";
        }

        internal virtual string ToStringDBase(DataRow row)
        {
            return ToStringDBase(row, 0, 0);
        }

        internal virtual string ToStringDBase(DataRow row, float x, float y)
        {
            // The row is stored in QLabel.DataRow before MyToString runs; formatting that reads
            // the shared row relies on this order.
            QLabel.DataRow = row;
            return MyToString(x, y);
        }

        internal virtual bool PrintMyToString()
        {
            // Sends the command and then a newline, returning the result of the newline send.
            PrintJob.SendStringToPrinter(MyToString());
            return PrintJob.SendStringToPrinter(Environment.NewLine);
        }

        internal virtual bool PrintMyToString(float x, float y)
        {
            PrintJob.SendStringToPrinter(MyToString(x, y));
            return PrintJob.SendStringToPrinter(Environment.NewLine);
        }

        internal virtual bool PrintToStringDBase(DataRow row)
        {
            // Delegates with zero offsets, so the output uses the shape's own coordinates.
            return PrintToStringDBase(row, 0, 0);
        }

        internal virtual bool PrintToStringDBase(DataRow row, float x, float y)
        {
            PrintJob.SendStringToPrinter(ToStringDBase(row, x, y));
            return PrintJob.SendStringToPrinter(Environment.NewLine);
        }
    }
}
