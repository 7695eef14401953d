/*
 * Implements a label picture item that loads an image file, derives a display copy by rotating it
 * by an angle, applying a rotate/flip, optionally inverting colours and optionally dithering to
 * one bit, and sends it to the printer. Setting FileName or any appearance property flags the
 * item, and the next Draw reruns the pipeline from the untouched original, so the steps do not
 * compound. Printing does one of two things. When LoadToDevice is on, it sends a recall command
 * naming a stored graphic by its identifier. Otherwise it rasterises the current image at the
 * item's rectangle and sends the one-bit bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Data;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Xml.Serialization;

namespace FenmeRen
{
	/// <summary>
	/// Summary description for Image.
	/// </summary>
    [Serializable()]
	public class Image : Graphic
    {
        /// <summary>
        /// Shared by all instances; only the (x, y) constructor reads it, copying it into the new
        /// item's file name.
        /// </summary>
        internal static string CurrentFileName = "";
        /// <summary>
        /// Hides the base field of the same name; the FileName property reads and writes this one.
        /// </summary>
        private new string _fileName = "";

        /// <summary>
        /// Untouched decoded source; every rebuild rotates from here, so repeated angle changes do
        /// not accumulate.
        /// </summary>
        private Bitmap _image;
        /// <summary>
        /// Working copy after rotation, flip and optional inversion; drawn directly when no
        /// dithering is selected, and the source for every one-bit rendering.
        /// </summary>
        internal Bitmap CurrentImage;
        /// <summary>
        /// Backs LoadToDevice; when true, printing sends a text recall command instead of the
        /// bitmap.
        /// </summary>
        private bool _reload;
        /// <summary>
        /// Set when a file is loaded on a freshly created item; tells the next Draw to rebuild the
        /// image while keeping the rectangle's size.
        /// </summary>
        private bool loadfromlabel;
        private string identifier;
        private DitherType ditherType;
        private RotateFlipType rotationFlip = RotateFlipType.RotateNoneFlipNone;
        private float angle = 0;
        private bool binverse = false;
        /// <summary>
        /// One-bit dithered rendering of CurrentImage at the rectangle's size, drawn instead of
        /// CurrentImage whenever a dither type other than none is chosen.
        /// </summary>
        private Bitmap bp;

        [Category("Appearance"),
        Description("Gets or sets the zooming Aspect ratio of this item, if true, the same zooming factor for width and height.")]
        public bool FixedAspectRatio
        {
            get;
            set;
        }

        [Description("When true, recall downloaded image using Data as the identifier."),
        Category("Data and DataSource")]
        public bool LoadToDevice
        {
            get
            {
                return _reload;
            }
            set 
            {
                if (_reload != value)
                {
                    _reload = value;
                }
            }
            
        }
        
        [
           
        Editor(typeof(XmlCustomFileNameEditor),typeof(System.Drawing.Design.UITypeEditor)),
        Category("Data and DataSource"),
        Description("Gets or sets the filename of the download image.")]

        public string FileName
        {
			get
			{
				return _fileName;
			}
			set
			{
				if (_fileName != value)
				{
                    // A null or empty name is ignored, leaving the previous file and image in
                    // place.
                    if (string.IsNullOrEmpty(value))
                    {
                        return;
                    }
					// The name is stored before loading, so it stays changed even when the load
					// below fails.
					_fileName = value;
                    try
                    {
                        _image = ImageAccess.OpenImageFile(_fileName, 0, false);
                        CurrentImage = _image;
                        Console.WriteLine("justcreate=" + Justcreated);
                        // On a new item the rectangle is left alone and loadfromlabel is set, so
                        // the next Draw rebuilds without rescaling; otherwise the rectangle is
                        // resized at once to the rotated, flipped image.
                        if (Justcreated)
                        {
                            // size always records the file's native pixel size, which the
                            // BoundRect setter uses for the fixed aspect ratio.
                            size.Width = _image.Width;
                            size.Height = _image.Height;
                            justcreated = false;
                            loadfromlabel = true;
                            // Rotation by angle must come first because it replaces CurrentImage
                            // with a new copy of the original; RotateFlip then works in place on
                            // that copy.
                            Rotate2CurrentImage();
                            CurrentImage.RotateFlip(rotationFlip);

                        }
                        else
                        {
                            size.Width = _image.Width;
                            size.Height = _image.Height;
                            Rotate2CurrentImage();
                            CurrentImage.RotateFlip(rotationFlip);
                            SetRectangle(X, Y, CurrentImage.Width, CurrentImage.Height);
                        }
                        // Inversion runs after orientation, and the one-bit image is rebuilt only
                        // when a dither type is selected.
                        if (binverse)
                        {
                            InverseCurrentImage();
                        }

                        if (ditherType != DitherType.Default)
                        {
                            Gray2bp();
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure shows a message instead of throwing; the steps completed
                        // before the failure stay applied.
                        MessageBox.Show("File open error. Filename : " + _fileName);
                    }
				}
			}
        }

        /// <summary>
        /// Renders CurrentImage scaled onto a white 24-bit canvas the size of the rectangle,
        /// dithers that canvas in place and stores its one-bit conversion in bp. Width and height
        /// are truncated to whole pixels, so a 120.7 by 80.2 rectangle gives a 120 by 80 canvas.
        /// </summary>
        private void Gray2bp()
        {
            Bitmap image = new Bitmap((int)BoundRect.Width, (int)BoundRect.Height, PixelFormat.Format24bppRgb);
            Graphics g = Graphics.FromImage(image);
            g.Clear(Color.White);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            // The rectangle's size is kept but its origin is moved to zero, so the image fills the
            // canvas from its top-left corner.
            RectangleF imageSize = this.BoundRect;
            imageSize.X = 0;
            imageSize.Y = 0;
            g.DrawImage(CurrentImage, imageSize);
            g.Dispose();
            ImageAccess.DitherImage(image, (int)ditherType);
            bp = ImageAccess.AnyBitmapTo1Bits(image);
            image.Dispose();
        }

        /// <summary>
        /// Replaces CurrentImage with a rotated copy of the original, discarding any earlier flip
        /// or inversion; callers reapply those afterwards.
        /// </summary>
        private void Rotate2CurrentImage()
        {
            CurrentImage = ImageAccess.RotateImage(_image, angle);
        }

        /// <summary>
        /// Produces a colour negative of CurrentImage through a colour matrix and replaces
        /// CurrentImage with it; alpha is carried over unchanged.
        /// </summary>
        private void InverseCurrentImage()
        {
            Bitmap bmpInverseImage = new Bitmap(CurrentImage.Width, CurrentImage.Height);
            ImageAttributes attribute = new ImageAttributes();
            ColorMatrix cm = new ColorMatrix();
            // The diagonal of -1 with a translation row of 1 maps each channel c to 1 - c, so a
            // red value of 51 out of 255 becomes 204 and white becomes black.
            cm.Matrix00 = cm.Matrix11 = cm.Matrix22 = -1;
            cm.Matrix33 = 1;
            cm.Matrix40 = cm.Matrix41 = cm.Matrix42 = cm.Matrix44 = 1;
            attribute.SetColorMatrix(cm);
            Graphics g = Graphics.FromImage(bmpInverseImage);
            g.DrawImage(CurrentImage, new Rectangle(0, 0, CurrentImage.Width, CurrentImage.Height),
                        0, 0, CurrentImage.Width, CurrentImage.Height,
                        GraphicsUnit.Pixel, attribute);
            CurrentImage = bmpInverseImage;
            g.Dispose();
            attribute.Dispose();
        }
        /// <summary>
        /// Brings the rectangle back in line with X and Y, rebuilds the image pipeline if a load or
        /// a property change flagged it, then paints either the dithered or the plain image
        /// stretched to the rectangle. With no image loaded it falls back to the base drawing.
        /// </summary>
        public override void Draw(Graphics g)
        {
            if (X != rectangle.X)
                rectangle.X = X;
            if (Y != rectangle.Y)
                rectangle.Y = Y;
            try
            {
                
                if (_image != null)
                {
                    if (Justcreated)
                    {
                        // A file loaded onto a new item is rebuilt at the current rectangle
                        // without changing its size.
                        if (loadfromlabel)
                        {
                            Rotate2CurrentImage();
                            CurrentImage.RotateFlip(rotationFlip);
                            if (binverse)
                            {
                                InverseCurrentImage();
                            }
                            Gray2bp();
                            justcreated = false;
                            loadfromlabel = false;
                        }
                        else
                        {
                            // A property change: the previous image and rectangle sizes are
                            // captured before re-rotating, so the rectangle can keep its zoom.
                            float iw = CurrentImage.Width;
                            float ih = CurrentImage.Height;
                            float rw = BoundRect.Width;
                            float rh = BoundRect.Height;

                            Rotate2CurrentImage();
                            CurrentImage.RotateFlip(rotationFlip);

                            // The larger of the two zoom ratios is applied to the newly rotated
                            // image. For example, an old 100 by 50 image shown in a 200 by 50
                            // rectangle gives ratios 2 and 1, so a rotated image of 60 by 110 gets
                            // a 120 by 220 rectangle.
                            if (rw / iw > rh / ih)
                            {
                                SetRectangle(X, Y, CurrentImage.Width * rw / iw, CurrentImage.Height * rw / iw);
                            }
                            else
                            {
                                SetRectangle(X, Y, CurrentImage.Width * rh / ih, CurrentImage.Height * rh / ih);
                            }
                            if (binverse)
                            {
                                InverseCurrentImage();
                            }
                            // Gray2bp runs after SetRectangle, so bp is rendered at the new
                            // rectangle size.
                            Gray2bp();
                            justcreated = false;
                        }
                    }
                    else
                    {
                        // An item that was not newly created still rebuilds once after a file load
                        // flagged it.
                        if (loadfromlabel)
                        {
                            Rotate2CurrentImage();
                            CurrentImage.RotateFlip(rotationFlip);
                            if (binverse)
                            {
                                InverseCurrentImage();
                            }
                            Gray2bp();
                            justcreated = false;
                            loadfromlabel = false;
                        }
                    }
                    // Both images are stretched to the full rectangle, so the rectangle, not the
                    // bitmap, sets the on-screen size.
                    if (ditherType != DitherType.Default)
                    {
                        g.DrawImage(bp, BoundRect);
                    }
                    else
                    {
                        g.DrawImage(CurrentImage, BoundRect);
                    }
                }
                else
                {
                    base.Draw(g);
                }
            }
            catch (Exception e)
            {
                // Drawing errors are reported with the file name and not passed to the caller.
                MessageBox.Show("File open error. Filename : " + _fileName);
            }
        }

        /// <summary>
        /// Setting the rectangle also moves X and Y to its corner. With FixedAspectRatio, the
        /// height is recomputed from the new width and the native image ratio, so a 400 by 200
        /// image given width 100 gets height 50.
        /// </summary>
        public override RectangleF BoundRect
        {
        	get
            {
                return rectangle;
            }
        	set
            {
                if (rectangle != value)
                {
                    rectangle = value;
                    X = rectangle.X;
                    Y = rectangle.Y;
                    if (FixedAspectRatio)
                    {
                        rectangle.Height = size.Height * rectangle.Width / size.Width;
                    }
                }
            }
        }

        [Description("Gets or sets the identifier assigned to the download image."),
        Editor(typeof(System.ComponentModel.Design.MultilineStringEditor), typeof(System.Drawing.Design.UITypeEditor)),
        Category("Data and DataSource")]
        public override string Data
        {
        	// Holds the identifier used in recall commands; Identifier reads and writes through
        	// this property.
        	get
            {
                return data;
            }
            set
            {
                if (data != value)
                {
                    data = value;
                }
            }
        }

        
        /// <summary>
        /// Hidden from the property grid; an alias of Data, which is what the recall commands read.
        /// </summary>
        [Browsable(false)]
		public string Identifier
		{
			get{return Data;}
			set{identifier = Data = value;}
		}

        [Category("Appearance"),
        Description("Gets or sets the DitherType to the download image.")]
        public DitherType DitherType
        {
            get
            {
                return ditherType;
            }
            set
            {
                // This setter and those for RotationFlip, Angle and Binverse raise justcreated
                // only on an actual change. That makes the next Draw rebuild from the original and
                // rescale the rectangle.
                if (ditherType != value)
                {
                    ditherType = value;
                    justcreated = true;
                }
             }
        }

        [Category("Appearance"),
        Description("Gets or sets the Rotation Flip to the download image.")]
        public RotateFlipType RotationFlip 
        {
            get
            {
                return rotationFlip;
            }
            set
            {
                if (rotationFlip != value)
                {
                    rotationFlip = value;
                    justcreated = true;
                }
            }
        }
        
        [Category("Appearance"),
        Description("Gets or sets the rotation degree  applied to the download image.")]
        public float Angle
        {
            get
            {
                return angle;
            }
            set
            {
                if (angle != value)
                {
                    angle = value;
                    justcreated = true;
                }
            }
        }
        
        [Category("Appearance"),
        Description("Gets or sets the Binverse applied to the download image.")]
        public bool Binverse
        {
            get
            {
                return binverse;
            }
            set
            {
                if (binverse != value)
                {
                    binverse = value;
                    justcreated = true;
                }
            }
            
        }
        /// <summary>
        /// Places a blank item at (4, 4) with the identifier None; no image is loaded, so Draw uses
        /// the base drawing until FileName is set.
        /// </summary>
        public Image()
            : base()
        {
            Name = "Y";
            Identifier = "None";
            X = 4f;
            Y = 4f;
        }

        /// <summary>
        /// Parses a stored recall command: the first character is dropped from the x field, and
        /// coordinates in dots are divided by ConvertFactor to get layout units. If the factor is
        /// 8, Y100,50,LOGO yields X 12.5, Y 6.25 and identifier LOGO. Fewer than three fields
        /// leaves the defaults; a non-numeric coordinate throws FormatException.
        /// </summary>
        public Image(string command)
        {
            Name = "Y";
            float factor = ConvertFactor(UnitType, Dpi);
            string[] sa = command.Split(new char[1] { ',' });
            if (sa.Length < 3)
                return;
            X = Convert.ToInt32(sa[0].Substring(1)) / factor;
            Y = Convert.ToInt32(sa[1]) / factor;
            Identifier = sa[2];
            // Items read back from a command are marked for recall, so printing sends the
            // identifier rather than a bitmap.
            _reload = true;
        }

        /// <summary>
        /// Starts from a 100 by 100 blank bitmap when no image exists, sizes the rectangle to it
        /// and takes the file name from the shared CurrentFileName.
        /// </summary>
        public Image(float x,float y):base("Y",x,y)
        {
            Identifier = "Qlabel";
            if (CurrentImage == null)
            {
                CurrentImage = new Bitmap(100, 100);
            }
            _image = CurrentImage;
            size.Width = _image.Width;
            size.Height = _image.Height;
            FixedAspectRatio = false;
            _fileName = CurrentFileName;
            BoundRect = new System.Drawing.RectangleF(x, y, _image.Width, _image.Height);
            DitherType = DitherType.Default;
            _reload = false;
        }
        /// <summary>
        /// Returns a fresh one-bit copy rendered the same way as Gray2bp, at the rectangle's
        /// whole-pixel size, without touching bp. The dither call is made with the current type,
        /// whatever it is.
        /// </summary>
        public Bitmap GetBitmap()
        {
            Bitmap image = new Bitmap((int)BoundRect.Width, (int)BoundRect.Height, PixelFormat.Format24bppRgb);
            Graphics g = Graphics.FromImage(image);
            g.Clear(Color.White);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            RectangleF imageSize = this.BoundRect;
            imageSize.X = 0;
            imageSize.Y = 0;
            g.DrawImage(CurrentImage, imageSize);
            g.Dispose();
            ImageAccess.DitherImage(image, (int)ditherType);
            Bitmap bitmap = ImageAccess.AnyBitmapTo1Bits(image);
            image.Dispose();
            return bitmap;
        }

        /// <summary>
        /// Writes the resolution and the recall command to the console.
        /// </summary>
        internal override void Display()
        {
            base.Display();
            Console.WriteLine(Dpi);
            Console.WriteLine(@"Tostring  " + MyToString());            
        }

        /// <summary>
        /// Builds the recall command from the item's pixel position and identifier. EPL uses the GG
        /// command and other languages use the item's Name, so pixel position 10, 20 with
        /// identifier LOGO gives GG10,20,LOGO under EPL.
        /// </summary>
        internal override string MyToString()
        {
            if (PrintJob.printerLanguage == PrinterLanguage.EPL)
            {
                return "GG" + _XInPixel + "," + _YInPixel + "," + Identifier;
            }
            return Name + _XInPixel + "," + _YInPixel + "," + Identifier;
        }
        /// <summary>
        /// Offset version: x and y are added to the pixel position as floats, so 5.5 plus 10 prints
        /// as 15.5. The printing data from FillPrintingData replaces the identifier.
        /// </summary>
        internal override string MyToString(float x, float y)
        {
            printdata = FillPrintingData(true);
            if (PrintJob.printerLanguage == PrinterLanguage.EPL)
            {
                return "GG" + (x + _XInPixel) + "," + (y + _YInPixel) + "," + printdata;
            }
            return Name + (x + _XInPixel) + "," + (y + _YInPixel) + "," + printdata;
        }

        /// <summary>
        /// Stores the row in the shared QLabel.DataRow before building; the EPL form wraps the
        /// identifier in double quotes and the other form does not.
        /// </summary>
        internal override string ToStringDBase(DataRow row)
        {
            QLabel.DataRow = row;
            if (PrintJob.printerLanguage == PrinterLanguage.EPL)
            {
                return "GG" + _XInPixel + "," + _YInPixel + ",\"" + Identifier + "\"";
            }
            return Name + _XInPixel + "," + _YInPixel + "," + Identifier;
        }
        internal override bool PrintMyToString()
        {
            return PrintMyToString(0, 0);
        }

        /// <summary>
        /// With recall on, sends the text command followed by CR LF. Otherwise it rasterises the
        /// image as GetBitmap does and sends the one-bit bitmap at the offset plus the pixel
        /// position. The offset is rounded with Math.Round's default to-even rule, so 2.5 becomes 2
        /// and 3.5 becomes 4.
        /// </summary>
        internal override bool PrintMyToString(float x, float y)
        {
            if (_reload)
            {
                return (PrintJob.SendStringToPrinter(MyToString(x, y) + "\r\n"));
            }
            else
            {
                // An item with no picture yet draws nothing, so nothing is sent for it either.
                if (CurrentImage == null)
                {
                    return true;
                }
                Bitmap image = new Bitmap((int)BoundRect.Width, (int)BoundRect.Height, PixelFormat.Format24bppRgb);
                Graphics g = Graphics.FromImage(image);
                g.Clear(Color.White);
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                RectangleF imageSize = this.BoundRect;
                imageSize.X = 0;
                imageSize.Y = 0;
                g.DrawImage(CurrentImage, imageSize);
                g.Dispose();
                ImageAccess.DitherImage(image, (int)ditherType);
                Bitmap bitmap = ImageAccess.AnyBitmapTo1Bits(image);
                image.Dispose();
                bool sent = PrintJob.SendBitmapToPrinter((int)Math.Round(x, 0) + _XInPixel, (int)Math.Round(y, 0) + _YInPixel, bitmap, 1);
                bitmap.Dispose();
                return sent;
            }

            
        }
        /// <summary>
        /// The row stays in QLabel.DataRow after printing; the offset overload below does the same
        /// at a shifted position.
        /// </summary>
        internal override bool PrintToStringDBase(DataRow row)
        {
            QLabel.DataRow = row;
            return PrintMyToString();
        }
        internal override bool PrintToStringDBase(DataRow row, float x, float y)
        {
            QLabel.DataRow = row;
            return PrintMyToString(x, y);
        }
    }
}
