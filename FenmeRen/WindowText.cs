/*
 * Lays out text in a TrueType font on a white 24-bit bitmap and places that bitmap on a label,
 * either on screen through Draw or at the printer through PrintMyToString, which sends a 1-bit
 * copy. Each output path first fills dispdata with the text to show. It then calls Render2Bmp,
 * which measures the text, sizes and allocates the bmp field and hands painting to Draw2BmpTTFont.
 * Rendering leaves the fields size (plain layout) and sizeV (column-per-line vertical layout)
 * behind, and Draw, MeasureAdjustPosition and the rotation code read them afterwards. Setting
 * Data, Font or FontWidth raises justcreated, so the next Draw rebuilds the rectangle and line
 * advance. The two static fields carry the last assigned font over to items built with the (x, y)
 * constructor.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Imaging;
using System.Xml;
using System.Data;
using System.Globalization;

namespace FenmeRen
{
    /// <summary>
    /// Represents a Window's TTF and Window's Printer fonts
    /// </summary>
	[Serializable()]
	public class WindowText: Graphic
	{
		/// <summary>
		/// Overwritten by every Font assignment on any instance. The (x, y) constructor copies its
		/// family and style, so an item created at a position starts with the most recently chosen
		/// font.
		/// </summary>
		static private Font fontStatic = new Font("Microsoft Sans Serif", 32);
		/// <summary>
		/// Point size that goes with fontStatic. The Font setter updates it together with
		/// fontStatic.
		/// </summary>
		static private float winfontHeightStatic = 9;

		/// <summary>
		/// Holds the bitmap of the latest Render2Bmp call. That call disposes the previous one, and
		/// Draw, GetBitmap and PrintMyToString read this field right after rendering.
		/// </summary>
		Bitmap bmp;

		/// <summary>
		/// Gets or sets the data of this item.
		/// </summary>
        [Editor(typeof(System.ComponentModel.Design.MultilineStringEditor), typeof(UITypeEditor))]
        [Description("Gets or sets the data of this item.")]
        [Category("Data and DataSource")]
		public override string Data
		{
			get { return data; }
			set
			{
				// Only a real change raises justcreated. Assigning the same text leaves the
				// current layout in place.
				if (data != value)
				{
					justcreated = true;
					data = value;
				}
			}
		}

		string fontCmd;
		/// <summary>
		/// Gets or sets the Font command.
		/// </summary>
        [Category("Font")]
        [XmlAttribute()]
        [Description("Gets or sets the Font command.")]
		public string FontCmd
		{
			get { return fontCmd; }
			set
			{
				// Parsing the command rebuilds the font field directly. Unlike the Font setter,
				// this path changes neither justcreated, fontHeight nor the static defaults.
				if (FontCmd != value)
				{
					fontCmd = value;
					font = StringToFont(fontCmd);
				}

			}
		}

        /// <summary>
        /// Marked XmlIgnore, so a Font is never serialized itself. The FontCmd attribute carries it
        /// in XML, and the FontCmd setter rebuilds this field when that attribute is read back.
        /// </summary>
        Font font;
		/// <summary>
		/// Gets or sets the FontType.
		/// </summary>
        [Category("Font")]
        [XmlAttribute()]
        [XmlIgnore()]
        [Description("Gets or sets the FontType.")]
		public Font Font
		{
			get { return font; }
			set
			{
				if (font != value)
				{
					// A new font changes every measured size, so the next Draw must lay the item
					// out again.
					justcreated = true;

					font = value;
					// These statics make this font the default for items created later with the
					// (x, y) constructor.
					fontStatic = value;
					winfontHeightStatic = fontHeight = font.Size;
					// Keeps FontCmd in step with the font, so serialization writes what is
					// currently shown.
					fontCmd = FontTostring();					
				}
			}
		}

        float fontHeight;

		float fontWidth;
		/// <summary>
		/// Gets or sets the FontWidth. FontWidth/FontHeight defines the zoom ratio in width for truetype font
		/// </summary>
        [Category("Font")]
        [XmlAttribute()]
        [Description("Gets or sets the FontWidth. FontWidth/FontHeight defines the zoom ratio in width for truetype font")]
        public float FontWidth
		{
			get { return fontWidth; }
			set
			{
				// Only a real change raises justcreated. This is the same pattern as Data and
				// Font.
				if (fontWidth != value)
				{
					justcreated = true;

					fontWidth = value;
					 
				}
			}
		}

		/// <summary>
		/// Gets or sets the TextSpace (character gap).
		/// </summary>
        [Category("Appearance")]
        [XmlAttribute()]
        [Browsable(false)]
        [Description("Gets or sets the TextSpace (character gap).")]
        public float TextSpace
		{
			get;
			set;
		}

        /// <summary>
        /// Initialize a new instance of the WindowText class with default properties.
        /// </summary>
		public WindowText() : base("W", 4, 4)
		{
			// Assigning through the setter also sets fontStatic, winfontHeightStatic and fontCmd.
			// FontWidth then copies the same size, which gives a width-to-height ratio of 1.
			Font = new Font("Microsoft Sans Serif", 24);
			fontWidth = Font.Size;
			Alignment = TextAlignment.Left;
			TextSpace = 0;
			Direction = Orientation.Angle0;
			Data = "QLabel";
		} // WindowText

        /// <summary>
        /// Initialize a new instance of the WindowText class with default properties and the specified position.
        /// </summary>
        public WindowText(float x, float y)
            : base("W", x, y)
        {
            // Builds a new Font object instead of sharing fontStatic, using the family, size and
            // style last set by any instance.
            Font = new Font(fontStatic.FontFamily, winfontHeightStatic, fontStatic.Style);
            fontWidth = Font.Size;
            Alignment = TextAlignment.Left;
            Direction = Orientation.Angle0;
            TextSpace = 0;
            Data = "QLabel";
            X = x;
            Y = y;
        }

		/// <summary>
		/// Paints DispData onto g and returns a unit cell: the width of the widest single character
		/// and the height of "H". Along the way it recomputes size and sizeV without Render2Bmp's
		/// half-point padding or italic widening, and these are the values left in the fields
		/// afterwards. The scale factor turns screen points into printer dots. For example, a Dpi
		/// of 300 against a DpiX of 96 gives 3.125, so a 24 pt font is drawn at 75 pt.
		/// </summary>
		internal SizeF Draw2BmpTTFont(Graphics g)
		{
			Font scaledFont;
			float scaleFactor = PrintJob.Dpi / g.DpiX;
			SolidBrush blackBrush = new SolidBrush(qColor);
			float fsize = Font.Size * scaleFactor;
			StringFormat format = new StringFormat(StringFormat.GenericTypographic);

            // The Font constructor throws ArgumentException when the family lacks the requested
            // style. In that case the regular style is used instead of failing the render.
            try
            {
                scaledFont = new Font(Font.FontFamily, fsize, Font.Style);
            }
            catch
            {
                scaledFont = new Font(Font.FontFamily, fsize);
            }

			// GenericTypographic leaves out the padding that the default StringFormat adds, so
			// measured sizes match the drawn glyphs more closely. 32767 acts as a practically
			// unlimited layout width, so no line wraps.
			size = g.MeasureString(DispData, scaledFont, 32767, format);
			SizeF unitsize = g.MeasureString("H", scaledFont, 32767, format);
			int rows = 0, width = 0, adjustWidth, actualWidth;
			sizeV.Width = 1; //for if data == @"\n", excep: width'size by zero
			float charWidth = 0;
			int maxWidth = 0;
			// Counts line breaks, tracks the longest line in characters and finds the widest
			// single character. For "AB\nCDE" this gives rows 1, maxLine 2 and maxWidth 3.
			for (int i = 0; i < DispData.Length; i++)
			{
				if (DispData[i] == '\n')
				{
					rows++;
					if (width > maxWidth)
					{
						maxWidth = width;
					}
					width = 0;
				}
				else
				{
					charWidth = g.MeasureString(DispData[i].ToString(), scaledFont, 32767, format).Width;
					if (charWidth > sizeV.Width)
					{
						sizeV.Width = charWidth;
					}
					width++;
				}
			}
			int maxLine = rows + 1;
			if (width > maxWidth)
			{
				maxWidth = width;
			}
			unitsize.Width = sizeV.Width;
			adjustWidth = 0;
			actualWidth = 0;
			charWidth = unitsize.Height;
			// Vertical layout gives each line one column and each character one cell. With a
			// widest character of 20 and an "H" height of 30, "AB\nCDE" becomes 2 × 20 = 40 wide
			// and 3 × 30 = 90 high.
			sizeV.Width = unitsize.Width * maxLine;
			sizeV.Height = charWidth * maxWidth;
			// The state is saved so that each per-character translation can be undone. Without it
			// the offsets would add up from one glyph to the next.
			System.Drawing.Drawing2D.GraphicsState gstate = g.Save();
			switch (Direction)
			{
				case Orientation.Angle0:
				case Orientation.Angle90:
				case Orientation.Angle180:
				case Orientation.Angle270:
					// All four plain orientations draw unrotated. The turn is applied later, when
					// the bitmap is placed in Draw, GetBitmap or PrintMyToString.
					g.DrawString(DispData, scaledFont, blackBrush, 0, 0, format);
					break;
				case Orientation.Angle0_Vertical:
				case Orientation.Angle90_Vertical:
				case Orientation.Angle180_Vertical:
				case Orientation.Angle270_Vertical:
                    actualWidth = 0;
                    adjustWidth = 0;
					// Column pitch is the widest character. With the numbers above, the third
					// character of the second line lands at (1 × 20, 2 × 30) = (20, 60). Draw
					// overwrites advX and advY when it lays the item out again.
					advX = (int)unitsize.Width;
					advY = 0;
					rows = 0; width = 0;
					for (int i = 0; i < DispData.Length; i++)
					{
						if (DispData[i] == '\n')
						{
							rows++;
							width = 0;
						}
						else
						{
							g.TranslateTransform(actualWidth + rows*advX, adjustWidth + rows*advY + charWidth*width);
							g.DrawString(DispData[i].ToString(), scaledFont, blackBrush, 0, 0, format);
							// Restoring and saving again resets the transform before the next
							// glyph, so each translation is measured from the bitmap origin.
							g.Restore(gstate);
							gstate = g.Save();
							width++;
						}
					}
					break;
			}
			blackBrush.Dispose();
			scaledFont.Dispose();
			format.Dispose();

			// Undoes the last save. After a vertical loop this removes nothing more, because each
			// glyph has already been restored.
			g.Restore(gstate);
			// Draw uses the Height of this cell as the line advance for plain orientations and its
			// Width for vertical ones.
			return (unitsize);
		}

		/// <summary>
		/// Allocates the bitmap for the current DispData and fills it by calling Draw2BmpTTFont.
		/// Callers must set dispdata first, because every size here comes from it.
		/// </summary>
		internal SizeF Render2Bmp()
		{
			// This 100 x 100 bitmap only supplies a Graphics object for measuring. It is replaced
			// once the sizes are known, and the bitmap of the last render is released first.
			if (bmp != null)
				bmp.Dispose();
			bmp = new Bitmap(100, 100, PixelFormat.Format24bppRgb);
			Graphics gbmp = Graphics.FromImage(bmp);
			SolidBrush blackBrush;
			StringFormat format = new StringFormat(StringFormat.GenericTypographic);
			Font scaledFont;

			// Empty text becomes a single space so that measurement returns a non-zero height. The
			// displayed data is changed as a side effect.
			if (DispData == "")
			{
				DispData = " ";
			}

			float scaleFactor = PrintJob.Dpi / gbmp.DpiX;
			// Measures with half a point more than Draw2BmpTTFont draws with, so the bitmap is
			// sized from a slightly larger font than the one painted into it.
			float fsize = Font.Size * scaleFactor + 0.5f;

            try
            {
                scaledFont = new Font(Font.FontFamily, fsize, Font.Style);
            }
            catch
            {
                scaledFont = new Font(Font.FontFamily, fsize);
            }

			blackBrush = new SolidBrush(qColor);
			format.Dispose();
			format = new StringFormat(StringFormat.GenericTypographic);
			size = gbmp.MeasureString(DispData, scaledFont, 32767, format);

			//初始化垂直打印位图尺寸
            SizeF unitsize = gbmp.MeasureString("H", scaledFont, 32767, format);
            int rows = 0, width = 0, maxWidth = 0;
			sizeV.Width = 1; //for if data == @"\n", excep: width'size by zero
			float charWidth = 0;
			for (int i = 0; i < DispData.Length; i++)
			{
				if (DispData[i] == '\n')
				{
					rows++;
					if (width > maxWidth )
					{
						maxWidth = width;
					}
					width = 0;
				}
				else
				{
					charWidth = gbmp.MeasureString(DispData[i].ToString(), scaledFont, 32767, format).Width;
					if (charWidth > sizeV.Width)
					{
						sizeV.Width = charWidth;
					}
					width++;
				}
			}
			int maxLine = rows + 1;
			if (width > maxWidth)
			{
				maxWidth = width;
			}

			unitsize.Width = sizeV.Width;
			charWidth = unitsize.Height;
			sizeV.Width = unitsize.Width * maxLine;
			// Slanted glyphs reach past their measured box, so both widths grow. The second line
			// adds a third of the already enlarged sizeV.Width: 60 becomes 80, and size.Width
			// gains 80 / 3 ≈ 26.7.
			if (scaledFont.Italic)
			{
				sizeV.Width += (sizeV.Width / 3); //in case overlap, too
				size.Width += (sizeV.Width / 3); //in case overlap, too
			}
			sizeV.Height = charWidth * maxWidth;
			// The measuring Graphics and the placeholder bitmap are released here, before the real
			// bitmap replaces them.
			gbmp.Dispose();
			bmp.Dispose();
			scaledFont.Dispose();
			blackBrush.Dispose();
			format.Dispose();

            int width2, height2, width1, height1;
            // Truncation can give 0, as with a width of 0.7, and a Bitmap cannot be 0 pixels wide.
            // Any such side falls back to 10.
            width1 = (int)size.Width > 0 ? (int)(size.Width) : 10;  //to srue width/height greater than zero
            width2 = (int)sizeV.Width > 0 ? (int)(sizeV.Width) : 10;
            height1 = (int)size.Height > 0 ? (int)(size.Height) : 10;
            height2 = (int)sizeV.Height > 0 ? (int)(sizeV.Height) : 10;

			// Starts with the plain layout size. The vertical cases below swap it for the column
			// layout size.
			bmp = new Bitmap(width1, height1, PixelFormat.Format24bppRgb); //standard orientation need this
			switch (Direction)
			{
				case Orientation.Angle0_Vertical:
				case Orientation.Angle90_Vertical:
				case Orientation.Angle180_Vertical:
				case Orientation.Angle270_Vertical:
                    bmp.Dispose();
                    bmp = new Bitmap(width2, height2, PixelFormat.Format24bppRgb);
					break;
				case Orientation.Angle0:
				case Orientation.Angle90:
				case Orientation.Angle180:
				case Orientation.Angle270:
					break;
			}
			using (Graphics gbmpRotated = Graphics.FromImage(bmp))
			{
				// The white background stays white after the later conversion to 1 bit, so only
				// glyph pixels print.
				gbmpRotated.Clear(System.Drawing.Color.White);

				return Draw2BmpTTFont(gbmpRotated);
			}
		}

		/// <summary>
		/// Renders the text and returns it as a 1-bit bitmap turned to the item's orientation.
		/// </summary>
		public Bitmap GetBitmap()
		{
			// The displayed text is refreshed first so that the bitmap reflects the current data.
			dispdata = this.FillPrintingData(false);
			Render2Bmp();

			int sourceWidth = bmp.Width;
			int sourceHeight = bmp.Height;
			// This unrotated 1-bit copy is the result for Angle0 and Angle0_Vertical. A rotated
			// case disposes it and converts again.
			Bitmap result = ImageAccess.AnyBitmapTo1Bits(bmp);
			// Moves X and Y to the alignment anchor inside the item rectangle, using the unrotated
			// bitmap width.
			MeasureAdjustPosition(sourceWidth);

			int angle = 0;
			switch (Direction)
			{
				case Orientation.Angle90:
				case Orientation.Angle90_Vertical:
					angle = 90;
					break;
				case Orientation.Angle180:
				case Orientation.Angle180_Vertical:
					angle = 180;
					break;
				case Orientation.Angle270:
				case Orientation.Angle270_Vertical:
					angle = 270;
					break;
			}

			if (angle != 0)
			{
				// A quarter turn swaps the sides: a 120 × 40 source needs a 40 × 120 canvas, while
				// 180 keeps 120 × 40.
				bool swapSides = angle != 180;
				Bitmap rotated = new Bitmap(swapSides ? sourceHeight : sourceWidth, swapSides ? sourceWidth : sourceHeight, PixelFormat.Format24bppRgb);
				Graphics rotatedGraphics = Graphics.FromImage(rotated);
				rotatedGraphics.Clear(Color.White);
				ImageAccess.GraphicsRotation(rotatedGraphics, angle, sourceWidth, sourceHeight);
				rotatedGraphics.DrawImage(bmp, 0, 0);
				rotatedGraphics.Dispose();
				result.Dispose();
				result = ImageAccess.AnyBitmapTo1Bits(rotated);
				rotated.Dispose();
			}
			// The caller owns the returned bitmap and must dispose it. The bmp field stays with
			// this item.
			return result;
		}

		internal override string MyToString()
		{
			// This item adds no command text. Printing goes through PrintMyToString, which sends a
			// bitmap instead.
			return "";
		}
		

		/// <summary>
		/// Parses "family,size[,styles]", where styles may hold any of B, I, U and S. For example
		/// "Arial,12.5,BI" gives a 12.5 pt bold italic font. A string with no comma throws on
		/// values[1], and the size is parsed in the invariant culture, so "12,5" is not read as
		/// twelve and a half.
		/// </summary>
		internal Font StringToFont(string style)
		{
			string[] values = style.Split(',');
			string fontFamilyName = values[0];
			float fontSize = float.Parse(values[1], CultureInfo.InvariantCulture);
			int fontStyle = 0;
			if(values.Length > 2)	{
				if(values[2].IndexOf("B") >= 0) {
					// The bits match System.Drawing.FontStyle: B = 1, I = 2, U = 4 and S = 8, so
					// "BIUS" gives 15. The search is case-sensitive, so lowercase letters are
					// ignored, and letter order does not matter.
					fontStyle = 1;
				}
				if(values[2].IndexOf("I") >= 0) {
					fontStyle |= 2;
				}
				if(values[2].IndexOf("U") >= 0) {
					fontStyle |= 4;
				}
				if(values[2].IndexOf("S") >= 0) {
					fontStyle |= 8;
				}
			}
			return(new Font(fontFamilyName, fontSize, (FontStyle)fontStyle));
		}

		/// <summary>
		/// Produces the text that StringToFont parses, such as "Microsoft Sans Serif,24\r\n" or
		/// "Arial,12.5,BI\r\n". The trailing line break does no harm on the way back: float.Parse
		/// accepts trailing white space by default, and the style search skips it.
		/// </summary>
		internal string FontTostring()
		{
            string fmt = "";
			string styleString = "";
			styleString += font.FontFamily.Name;
            // The invariant culture writes a dot as the decimal separator, which is the form
            // StringToFont expects.
            styleString+="," + font.Size.ToString(CultureInfo.InvariantCulture);
			string fontStyle = "";
			if (font.Bold) fontStyle += "B";
			if (font.Italic) fontStyle += "I";
			if (font.Strikeout) fontStyle += "S";
			if(font.Underline) fontStyle += "U";
			if(fontStyle == "")	{
				fmt += styleString;
			} else {
				fmt += styleString + "," + fontStyle;
			}
			fmt+="\r\n";
			return(fmt);
		}

		/// <summary>
		/// Renders the current text and draws it on g at the item position. A pending justcreated
		/// first rebuilds the rectangle and line advance from the measured size. X and Y are
		/// treated as the corner where the unrotated bitmap's origin lands. For Angle90 at (100,
		/// 50) with a size of 80 × 30, the rectangle is (70, 50, 30, 80), because the rotated text
		/// extends left of X.
		/// </summary>
		public override void Draw(Graphics g)
		{
			dispdata = this.FillPrintingData(false);
			SizeF tempsize = Render2Bmp(); 
			if (justcreated)
			{
				switch (Direction)
				{
					case Orientation.Angle0:
						SetRectangle(X, Y, size.Width, size.Height);
						this.justcreated = false;
						advX = 0;
						// The advance between lines runs along the text's line direction for each
						// orientation, so it changes axis and sign with the angle. Plain
						// orientations use the "H" height, and vertical ones use the column width.
						advY = (int)tempsize.Height;
						break;
					case Orientation.Angle90:
						SetRectangle(X - size.Height, Y, size.Height, size.Width);
						this.justcreated = false;
						advX = -((int)tempsize.Height);
						advY = 0;
						break;
					case Orientation.Angle180:
						SetRectangle(X - size.Width, Y - size.Height, size.Width, size.Height);
						this.justcreated = false;
						advX = 0;
						advY = -((int)tempsize.Height);
						break;
					case Orientation.Angle270:
						SetRectangle(X, Y - size.Width, size.Height, size.Width);
						this.justcreated = false;
						advX = (int)tempsize.Height;
						advY = 0;
						break;
					case Orientation.Angle0_Vertical:
						SetRectangle(X, Y, sizeV.Width, sizeV.Height);
						this.justcreated = false;
						advX = (int)tempsize.Width;
						advY = 0;
						break;
					case Orientation.Angle90_Vertical:
						SetRectangle(X - sizeV.Height, Y, sizeV.Height, sizeV.Width);
						this.justcreated = false;
						advX = 0;
						advY = (int)tempsize.Width;
						break;
					case Orientation.Angle180_Vertical:
						SetRectangle(X - sizeV.Width, Y - sizeV.Height, sizeV.Width, sizeV.Height);
						this.justcreated = false;
						advX = -((int)tempsize.Width);
						advY = 0;
						break;
					case Orientation.Angle270_Vertical:
						SetRectangle(X, Y - sizeV.Width, sizeV.Height, sizeV.Width);
						this.justcreated = false;
						advX = 0;
						advY = -((int)tempsize.Width);
						break;
				}
				// The rectangle is built again from X and Y as they stand after this call, so it
				// matches the final anchor.
				AdjustPosition2AlignPoint();
				switch (Direction)
				{
					case Orientation.Angle0:
						SetRectangle(X, Y, size.Width, size.Height);
						this.justcreated = false;
						break;
					case Orientation.Angle90:
						SetRectangle(X - size.Height, Y, size.Height, size.Width);
						this.justcreated = false;
						break;
					case Orientation.Angle180:
						SetRectangle(X - size.Width, Y - size.Height, size.Width, size.Height);
						this.justcreated = false;
						break;
					case Orientation.Angle270:
						SetRectangle(X, Y - size.Width, size.Height, size.Width);
						this.justcreated = false;
						break;
					case Orientation.Angle0_Vertical:
						SetRectangle(X, Y, sizeV.Width, sizeV.Height);
						this.justcreated = false;
						break;
					case Orientation.Angle90_Vertical:
						SetRectangle(X - sizeV.Height, Y, sizeV.Height, sizeV.Width);
						this.justcreated = false;
						break;
					case Orientation.Angle180_Vertical:
						SetRectangle(X - sizeV.Width, Y - sizeV.Height, sizeV.Width, sizeV.Height);
						this.justcreated = false;
						break;
					case Orientation.Angle270_Vertical:
						SetRectangle(X, Y - sizeV.Width, sizeV.Height, sizeV.Width);
						this.justcreated = false;
						break;
				}
			}
			else
			{
				// Items already laid out only rebuild the rectangle from their current X, Y and
				// measured size. The line advance is kept.
				AdjustPosition();
				switch (Direction)
				{
					case Orientation.Angle0:
						SetRectangle(X, Y, size.Width, size.Height);
						this.justcreated = false;
						break;
					case Orientation.Angle90:
						SetRectangle(X - size.Height, Y, size.Height, size.Width);
						this.justcreated = false;
						break;
					case Orientation.Angle180:
						SetRectangle(X - size.Width, Y - size.Height, size.Width, size.Height);
						this.justcreated = false;
						break;
					case Orientation.Angle270:
						SetRectangle(X, Y - size.Width, size.Height, size.Width);
						this.justcreated = false;
						break;
					case Orientation.Angle0_Vertical:
						SetRectangle(X, Y, sizeV.Width, sizeV.Height);
						this.justcreated = false;
						break;
					case Orientation.Angle90_Vertical:
						SetRectangle(X - sizeV.Height, Y, sizeV.Height, sizeV.Width);
						this.justcreated = false;
						break;
					case Orientation.Angle180_Vertical:
						SetRectangle(X - sizeV.Width, Y - sizeV.Height, sizeV.Width, sizeV.Height);
						this.justcreated = false;
						break;
					case Orientation.Angle270_Vertical:
						SetRectangle(X, Y - sizeV.Width, sizeV.Height, sizeV.Width);
						this.justcreated = false;
						break;
				}
			}

			// Translating to the anchor and then rotating makes the rotation pivot on that corner.
			// At 90 the bitmap's width runs downward and its height leftward, at 180 it runs left
			// and up, and at 270 it runs up and right. These directions match the rectangles built
			// above.
			System.Drawing.Drawing2D.GraphicsState gstate = g.Save();
			switch (Direction)
			{
				case Orientation.Angle0:
				case Orientation.Angle0_Vertical:
					g.TranslateTransform(_XInPixel, _YInPixel); //move anchor to upper left, handle for self rectangle pos, since Angle0_Vertical begin at loc
					g.DrawImage(bmp, 0, 0);
					break;
				case Orientation.Angle90:
				case Orientation.Angle90_Vertical:
                    g.TranslateTransform(_XInPixel, _YInPixel);  //move anchor to upper left, handle for self rectangle pos, since Angle0_Vertical begin at loc
                    g.RotateTransform(90);
					g.DrawImage(bmp, 0, 0);
					break;
				case Orientation.Angle180:
				case Orientation.Angle180_Vertical:
					g.TranslateTransform(_XInPixel, _YInPixel);//move anchor to upper left, handle for self rectangle pos, since Angle0_Vertical begin at loc
					g.RotateTransform(180);
					g.DrawImage(bmp, 0, 0);
					break;
				case Orientation.Angle270:
				case Orientation.Angle270_Vertical:
					g.TranslateTransform(_XInPixel, _YInPixel);//move to lower left
					g.RotateTransform(270);
					g.DrawImage(bmp, 0, 0);
					break;
			}
			// Restoring the state keeps this item's transform from affecting whatever is drawn on
			// g next.
			g.Restore(gstate);

		}

		internal override bool PrintMyToString()
		{
			return PrintMyToString(0, 0);
		}

		/// <summary>
		/// Sets X and Y from the current rectangle and alignment, picking the same anchor corner
		/// that Draw's rectangle formulas assume. For example, centring a 120-wide bitmap in a
		/// rectangle with left 10 and width 200 gives X = 10 + (200 − 120) / 2 = 50. Plain
		/// orientations use the given width, and vertical ones use sizeV.Width. Only Angle0 and
		/// Angle180 clamp a negative X to 0.
		/// </summary>
		internal void MeasureAdjustPosition(int sizeTempWidth)
		{
			switch (direction)
			{
				case Orientation.Angle0:
					switch (alignment)
					{
						case TextAlignment.Left:
							X=rectangle.Left;
							Y=rectangle.Top;
							if (X<0) { X=0; }
							break;
						case TextAlignment.Center:
							X=rectangle.Left+((rectangle.Width-sizeTempWidth)/2);
							Y=rectangle.Top;
							if (X<0) X = 0;
							break;
						case TextAlignment.Right:
							X=rectangle.Left+(rectangle.Width-sizeTempWidth);
							Y=rectangle.Top;
							if (X<0) { X=0; }
							break;
					}                
					break;
				case Orientation.Angle90:
					switch (alignment)
					{
						case TextAlignment.Left:
							X=rectangle.Right;
							Y=rectangle.Top;
							break;
						case TextAlignment.Center:
							X=rectangle.Right;
							Y=rectangle.Top+((rectangle.Height-sizeTempWidth)/2);
							break;
						case TextAlignment.Right:
							X=rectangle.Right;
							Y=rectangle.Top+(rectangle.Height-sizeTempWidth);
							break;
					}
					break;
				case Orientation.Angle180:
					switch (alignment)
					{
						case TextAlignment.Left:
							X=rectangle.Right;
							Y=rectangle.Bottom;
							if (X<0) { X=0; }
							break;
						case TextAlignment.Center:
							X=rectangle.Right-((rectangle.Width-sizeTempWidth)/2);
							Y=rectangle.Bottom;
							if (X<0) { X=0; }
							break;
						case TextAlignment.Right:
							X=rectangle.Right-(rectangle.Width-sizeTempWidth);
							Y=rectangle.Bottom;
							if (X<0) { X=0; }
							break;
					}
					break;
				case Orientation.Angle270:
					switch (alignment)
					{
						case TextAlignment.Left:
							X=rectangle.Left;
							Y=rectangle.Bottom;
							break;
						case TextAlignment.Center:
							X=rectangle.Left;
							Y=rectangle.Bottom-((rectangle.Height-sizeTempWidth)/2);
							break;
						case TextAlignment.Right:
							X=rectangle.Left;
							Y=rectangle.Bottom-(rectangle.Height-sizeTempWidth);
							break;
					}
					break;
				case Orientation.Angle0_Vertical:
					switch (alignment)
					{
						case TextAlignment.Left:
							X=rectangle.Left;
							Y=rectangle.Top;
							break;
						case TextAlignment.Center:
							X=rectangle.Left+((rectangle.Width-sizeV.Width)/2); 
							Y=rectangle.Top;
							break;
						case TextAlignment.Right:
							X=rectangle.Left+(rectangle.Width-sizeV.Width);
							Y=rectangle.Top;
							break;
					}
					break;
				case Orientation.Angle90_Vertical:
					switch (alignment)
					{
						case TextAlignment.Left:
							X=rectangle.Right;
							Y=rectangle.Top;
							break;
						case TextAlignment.Center:
							X=rectangle.Right;
							Y=rectangle.Top+((rectangle.Height-sizeV.Width)/2);
							break;
						case TextAlignment.Right:
							X=rectangle.Right;
							Y=rectangle.Top+(rectangle.Height-sizeV.Width);
							break;
					}
					break;
				case Orientation.Angle180_Vertical:
					switch (alignment)
					{
						case TextAlignment.Left:
							X=rectangle.Right;
							Y=rectangle.Bottom;
							break;
						case TextAlignment.Center:
							X=rectangle.Right-((rectangle.Width-sizeV.Width)/2);
							Y=rectangle.Bottom;
							break;
						case TextAlignment.Right:
							X=rectangle.Right-(rectangle.Width-sizeV.Width);
							Y=rectangle.Bottom;
							break;
					}
					break;
				case Orientation.Angle270_Vertical:
					switch (alignment)
					{
						case TextAlignment.Left:
							X=rectangle.Left;
							Y=rectangle.Bottom;
							break;
						case TextAlignment.Center:
							X=rectangle.Left;
							Y=rectangle.Bottom-((rectangle.Height-sizeV.Width)/2);
							break;
						case TextAlignment.Right:
							X=rectangle.Left;
							Y=rectangle.Bottom-(rectangle.Height-sizeV.Width);
							break;
					}
					break;
			}
		}

		/// <summary>
		/// Prints at offset (x, y). It renders, converts to 1 bit, aligns and rotates the bitmap,
		/// then moves the send point to the rotated image's top-left corner. For Angle90 that
		/// corner lies one image width left of the anchor, for 180 it lies left and above, and for
		/// 270 it lies above. Math.Round(x, 0) rounds halves to even, so 2.5 becomes 2. The result
		/// of PrintJob.SendBitmapToPrinter is returned.
		/// </summary>
		internal override bool PrintMyToString(float x, float y)
		{
			// The data is filled through the EZPL variant here, while Draw and GetBitmap use
			// FillPrintingData.
			dispdata = this.FillPrintingDataEZPL(true, "Input Text.", false);
			Render2Bmp();

            int width, height;
            int sourceWidth = bmp.Width;
            int sourceHeight = bmp.Height;
            Bitmap img1 = ImageAccess.AnyBitmapTo1Bits(bmp);
            MeasureAdjustPosition(sourceWidth);

            int xx = this._XInPixel;
            int yy = this._YInPixel;
            switch (Direction)
            {
                case Orientation.Angle0:
                case Orientation.Angle0_Vertical:
                    width = sourceWidth;
                    height = sourceHeight;
                    break;
                case Orientation.Angle90:
                case Orientation.Angle90_Vertical:
                    width = sourceHeight;
                    height = sourceWidth;
                    // Each rotated image is drawn on a white 24-bit canvas and then converted, so
                    // white areas brought in by the turn stay blank in the 1-bit output.
                    Bitmap img90 = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                    Graphics tmpg90 = Graphics.FromImage(img90);
                    tmpg90.Clear(Color.White);

                    ImageAccess.GraphicsRotation(tmpg90, 90, sourceWidth, sourceHeight);
                    tmpg90.DrawImage(bmp, 0, 0);
                    tmpg90.Dispose();
                    img1.Dispose();
                    img1 = ImageAccess.AnyBitmapTo1Bits(img90);
                    // After a 90 degree turn the text extends left of the anchor, so the send
                    // point moves left by the rotated width.
                    xx = _XInPixel - img90.Width;
                    img90.Dispose();
                    break;
                case Orientation.Angle180:
                case Orientation.Angle180_Vertical:
                    width = sourceWidth;
                    height = sourceHeight;
                    Bitmap img180 = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                    Graphics tmpg180 = Graphics.FromImage(img180);
                    tmpg180.Clear(Color.White);
                    ImageAccess.GraphicsRotation(tmpg180, 180, sourceWidth, sourceHeight);
                    tmpg180.DrawImage(bmp, 0, 0);
                    tmpg180.Dispose();
                    img1.Dispose();
                    img1 = ImageAccess.AnyBitmapTo1Bits(img180);
                    xx = _XInPixel - img180.Width;
                    yy = _YInPixel - img180.Height;
                    img180.Dispose();
                    break;
                case Orientation.Angle270:
                case Orientation.Angle270_Vertical:
                    width = sourceHeight;
                    height = sourceWidth;
                    Bitmap img270 = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                    Graphics tmpg270 = Graphics.FromImage(img270);
                    tmpg270.Clear(Color.White);
                    ImageAccess.GraphicsRotation(tmpg270, 270, sourceWidth, sourceHeight);
                    tmpg270.DrawImage(bmp, 0, 0);
                    tmpg270.Dispose();
                    img1.Dispose();
                    img1 = ImageAccess.AnyBitmapTo1Bits(img270);
                    yy = _YInPixel - img270.Height;
                    img270.Dispose();
                    break;
            }

			bool sent =
                PrintJob.SendBitmapToPrinter( 
                (int)Math.Round(x, 0) + xx,
                (int)Math.Round(y, 0) + yy,
                img1, 1);
			img1.Dispose();
			return(sent); 
		} // PrintMyToString

		internal override bool PrintToStringDBase(DataRow row)
		{
			// The row is assigned to QLabel.DataRow before printing at offset (0, 0).
			QLabel.DataRow = row;
			return(PrintMyToString());
		} // PrintToStringDBase

		internal override bool PrintToStringDBase(DataRow row, float x, float y)
		{
			// Same as the overload above, but the given offset is passed through to
			// PrintMyToString.
			QLabel.DataRow = row;
			return(PrintMyToString(x, y));
		} // PrintToStringDBase

		internal override string ToStringDBase(System.Data.DataRow row)
		{
			// Returns no text for a data row. Printing with rows goes through PrintToStringDBase
			// instead.
			return("");
		}
    }
}
