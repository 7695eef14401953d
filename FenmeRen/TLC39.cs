/*
 * Draws and serializes a composite label element: a MicroPDF417 symbol above a Code 39 symbol,
 * with five filled bars to the right of the Code 39 part. Dimensions are held in the element's
 * unit and turned into pixels through GraphicShape.ConvertFactor(UnitType, Dpi). Draw reuses one
 * BarcodeProfessional instance to render the MicroPDF417 image and then the Code 39 image, and
 * Composite merges both into _image. The size of _image sets the element rectangle before it is
 * drawn rotated by Direction. MyToString writes a comma-separated command line that the string
 * constructor parses back.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Drawing;
using System.Xml;
using System.Xml.Serialization;
using Neodynamic.SDK.Barcode;
namespace FenmeRen
{
	[Serializable()]
	public class TLC39 : FenmeRen.Graphic
	{
		[Description("Gets or sets the Height of the code 39  bars.")]
		[XmlAttribute()]
		[Category("Dimensions")]
		public float Height {get; set;}

		[Description("Gets or sets the Height of the micropdf bars.")]
		[XmlAttribute()]
		[Category("Dimensions")]
		public float HeightMicroPdf {get; set;}

		[Description("Gets or sets the Width of the bars.")]
		[XmlAttribute()]
		[Category("Dimensions")]
		public float Width {get; set;}

		[Description("Gets or sets the Width of the bars.")]
		[XmlAttribute()]
		[Category("Dimensions")]
		public float WidthMicroPdf {get; set;}

		[Description("Gets or sets the Width of the narrowest bar.")]
		[XmlAttribute()]
		[Category("Bars")]
		public float Narrow {get; set;}

		private Neodynamic.SDK.Barcode.BarcodeProfessional myBarcode = null;
		private System.Drawing.Image _image;
		private Image _image1 = null;
		private Image _image2 = null;



		/// <summary>
		/// Each pixel property multiplies its unit value by ConvertFactor and rounds with
		/// Math.Round's default to-even midpoint rule: with a factor of 8, Narrow 2 gives 16, and a
		/// product of 2.5 gives 2.
		/// </summary>
		internal int _HeightInPixel
		{
			get
			{
				return System.Convert.ToInt32(Math.Round(Convert.ToDouble(GraphicShape.ConvertFactor(UnitType, Dpi) * Height),0));
			}
		}

		internal int _WidthInPixel
		{
			get
			{
				return System.Convert.ToInt32(Math.Round(Convert.ToDouble(GraphicShape.ConvertFactor(UnitType,Dpi) * Width),0));
			}
		}
		internal int _NarrowInPixel
		{
			get
			{
				return System.Convert.ToInt32(Math.Round(Convert.ToDouble(GraphicShape.ConvertFactor(UnitType, Dpi) * Narrow),0));
			}
		}
		internal int _WidthMicroPdfInPixel
		{
			get
			{
				return System.Convert.ToInt32(Math.Round(Convert.ToDouble(GraphicShape.ConvertFactor(UnitType, Dpi) * WidthMicroPdf),0));
			}
		}
		internal int _HeightMicroPdfInPixel
		{
			get
			{
				return System.Convert.ToInt32(Math.Round(Convert.ToDouble(GraphicShape.ConvertFactor(UnitType, Dpi) * HeightMicroPdf),0));
			}
		}


		/// <summary>
		/// Two literal strings are encoded here instead of Data. Any invalid code or null image
		/// returns before size or position change.
		/// </summary>
		public override void Draw(System.Drawing.Graphics g)
		{
			dispdata = FillPrintingData(false);

			string data1 = "123456";
			string data2 = "ABCD12345678901234";
			System.Drawing.Drawing2D.GraphicsState igstate;



			igstate = g.Save();

			myBarcode.Symbology = Symbology.MicroPdf417;
			myBarcode.Code = data2;
			myBarcode.Pdf417CompactionType = Pdf417CompactionType.Automatic;
			myBarcode.BarWidth = Narrow / g.DpiX;
			// BarRatio sets row height as a multiple of module width; the defaults 4 / 2 give 2.
			myBarcode.BarRatio = HeightMicroPdf / Narrow;
			myBarcode.MicroPdf417Version = MicroPdf417Version.Version25;
			// With no quiet zone, Composite can place the symbol at exact pixel offsets. The
			// setting also stays in force for the Code 39 pass, because the same instance is
			// reused.
			myBarcode.QuietZoneWidth = 0.0f;
			if(myBarcode.IsCodeValid)
			{
				_image2 = myBarcode.GetBarcodeImage();
				if(_image2 == null)
					return;
			}
			else
				return;

			myBarcode.Code = data1;
			myBarcode.Symbology = Symbology.Code39;
			myBarcode.AddChecksum = false;
			myBarcode.DisplayChecksum = false;
			myBarcode.Extended = false;
			// Code 39 takes its DPI from the shared GraphicShape._graphics rather than g. BarRatio
			// is wide over narrow, 4 / 2 = 2 by default.
			myBarcode.BarWidth = Narrow / GraphicShape._graphics.DpiX;
			myBarcode.BarRatio = Width / Narrow;
			myBarcode.BarHeight = Height / GraphicShape ._graphics.DpiX;
			myBarcode.DisplayCode = false ;
			if(myBarcode.IsCodeValid)
			{
				_image1 = myBarcode.GetBarcodeImage();
				if(_image1 == null)
					return;
			}
			else

				return;
			Composite();

			// The composite is treated as 96 DPI pixels and scaled to the target DPI: on a 300 DPI
			// surface, a 200-pixel-wide image gives size.Width 625.
			float fScale = g.DpiX / 96;
			if(size.Width != _image.Width * fScale)
			{
				size.Width = _image.Width * fScale;
				justcreated = true;
	
			}
			if(size.Height != _image.Height * fScale)
			{
				size.Height = _image.Height * fScale;
				justcreated = true;
	
			}

			// When the size changed, the rectangle is rebuilt around the anchor X, Y so it covers
			// where the rotated image lands. 90 and 270 swap width and height.
			if(justcreated )
			{
				switch(Direction)
				{
					case Orientation.Angle0:
					case Orientation.Angle0_Vertical:
						SetRectangle( X, Y, size.Width, size.Height);
						justcreated = false;
						break;
					case Orientation.Angle90:
					case Orientation.Angle90_Vertical:
						// A 90-degree turn sends the image left of the anchor, so the box starts
						// size.Height - 1 left of X; 270 likewise starts size.Width - 1 above Y.
						SetRectangle( X - size.Height + 1, Y, size.Height, size.Width);
						justcreated = false;
						break;
					case Orientation.Angle180:
					case Orientation.Angle180_Vertical:
						// At 180 degrees the image extends up and left from the anchor, so both
						// corners move back by the size minus one.
						SetRectangle( X - size.Width + 1, Y - size.Height + 1, size.Width, size.Height);
						justcreated = false;
						break;
					case Orientation.Angle270:
					case Orientation.Angle270_Vertical:
						SetRectangle( X, Y - size.Width + 1, size.Height, size.Width);
						justcreated = false;
						break;
				}
			}
			else
				AdjustPosition();
			switch(Direction)
			{
				case Orientation.Angle0:
					// Each case below moves the origin to the anchor pixel and rotates about it,
					// so the image is drawn at 0,0 in the rotated frame.
					g.TranslateTransform(_XInPixel,_YInPixel);
					g.DrawImage(_image,0,0);
					break;
				case Orientation.Angle90:
					g.TranslateTransform(_XInPixel, _YInPixel);

					g.RotateTransform(90);
					g.DrawImage(_image,0,0 );
					break;
				case Orientation.Angle180:
					g.TranslateTransform(_XInPixel,_YInPixel);

					g.RotateTransform(180);
					g.DrawImage(_image,0, 0 );
					break;

				case Orientation.Angle270:
					g.TranslateTransform( _XInPixel,_YInPixel);

					g.RotateTransform(270);
					g.DrawImage(_image, 0,0 );
					break;
			}
			g.Restore(igstate);
		}

		/// <summary>
		/// Only the printing data is checked, and only as MicroPDF417 version 25; the Code 39 part
		/// is not checked. The barcode object is left set to MicroPDF417.
		/// </summary>
		public bool IsCodeValid()
		{
			dispdata = FillPrintingData(false);

			myBarcode.Symbology = Symbology.MicroPdf417;
			myBarcode.Code = DispData ;
			myBarcode.Pdf417CompactionType = Pdf417CompactionType.Automatic;
			myBarcode.MicroPdf417Version = MicroPdf417Version.Version25;
			return myBarcode.IsCodeValid ;
		}

		private int[] mpv = new int[]{(int)MicroPdf417Version.Version1 ,(int)MicroPdf417Version.Version2,(int)MicroPdf417Version.Version3,(int)MicroPdf417Version.Version4 ,(int)MicroPdf417Version.Version5,
			(int)MicroPdf417Version.Version6, (int)MicroPdf417Version.Version7,
			(int)MicroPdf417Version.Version8,(int)MicroPdf417Version.Version9,(int)MicroPdf417Version.Version10, (int)MicroPdf417Version.Version11,(int)MicroPdf417Version.Version12 ,
			(int)MicroPdf417Version.Version13,(int)MicroPdf417Version.Version14,	(int)MicroPdf417Version.Version15 ,(int)MicroPdf417Version.Version16,(int)MicroPdf417Version.Version17,
			(int)MicroPdf417Version.Version18, (int)MicroPdf417Version.Version19,(int)MicroPdf417Version.Version20,(int)MicroPdf417Version.Version21 ,(int)MicroPdf417Version.Version22,
			(int)MicroPdf417Version.Version23, (int)MicroPdf417Version.Version25,
			(int)MicroPdf417Version.Version26, (int)MicroPdf417Version.Version27,(int)MicroPdf417Version.Version28 ,(int)MicroPdf417Version.Version29,(int)MicroPdf417Version.Version30 ,
			(int)MicroPdf417Version.Version31,(int)MicroPdf417Version.Version32,(int)MicroPdf417Version.Version33 ,(int)MicroPdf417Version.Version34,(int)MicroPdf417Version.Version24
		};
		private void InitializeBarcodeGraphics()
		{
		}

		/// <summary>
		/// Name PT is the prefix MyToString writes and the string constructor skips. Default Narrow
		/// 2 and Width 4 give a 2:1 Code 39 ratio.
		/// </summary>
		public TLC39(): base("PT",4f,4f)
		{

			Narrow = 2;
			HeightMicroPdf  = 4.0f;
			WidthMicroPdf = 2.0f;
			Height = 40 ;
			Width = 4.0f;

			this.Direction = Orientation.Angle0;
			Alignment = GraphicShape.alignmentStatic;
			Data = "1234";
			myBarcode =new Neodynamic.SDK.Barcode.BarcodeProfessional();
		}

		public TLC39(float x, float y): base("PT",x,y)
		{
			Narrow = 2;
			WidthMicroPdf = 2.0f;
			HeightMicroPdf  = 4.0f;
			Height = 40 ;
			Width = 4.0f;
			Direction = Orientation.Angle0;
			Data = "1234";
			Alignment = GraphicShape.alignmentStatic ;
			myBarcode =new Neodynamic.SDK.Barcode.BarcodeProfessional();
		}

		/// <summary>
		/// Parses a line in MyToString's layout. Field 0 is PT followed by X, so PT100 yields X =
		/// 100 / factor. Pixel fields are divided by the factor to get units, and field 7, the byte
		/// length, is ignored.
		/// </summary>
		public TLC39(string command)
		{
			float factor = GraphicShape.ConvertFactor(UnitType, Dpi);
			Name = "PT";
			myBarcode = new Neodynamic.SDK.Barcode.BarcodeProfessional();
			string[] s;
			s = command.Split(',');
			// With fewer than nine fields, only Name and the barcode object are set; the dimension
			// properties stay zero.
			if(s.Length < 9)
				return;
			X = Convert.ToInt32(s[0].Substring(2))/factor;
			Y = Convert.ToInt32(s[1])/factor;
			WidthMicroPdf = Convert.ToInt32(s[2])/factor;
			HeightMicroPdf = Convert.ToInt32(s[3])/factor;
			Narrow = Convert.ToInt32(s[4])/factor;
			Width = Convert.ToInt32(s[5])/factor;
			Height = Convert.ToInt32(s[6])/factor;
			if(s.Length >= 9)
				Direction =  (Orientation)Convert.ToInt32(s[8]);
				else
				Direction =  Orientation.Angle0;
			Data = "123456,1234";

		}
		/// <summary>
		/// Lays out one white 24-bit canvas: MicroPDF417 at the top, shifted right by one narrow
		/// bar; Code 39 one narrow bar below it; the five bars hgap to the right of the Code 39
		/// image.
		/// </summary>
		internal void Composite()
		{
			// BCC recomended space for header gap
			int hgap = 2 * (3 * _NarrowInPixel + 2 * _WidthInPixel) ;
			// Bar height is 7/5 of the Code 39 height with integer division, e.g. 100 px gives
			// 140. yy starts the bars a fifth of that height above the MicroPDF417's bottom,
			// clamped at 0.
			int mpHeight = 7 * _image1.Height / 5 ;
			int xx = hgap + _image1.Width;
			int yy = _image2.Height  - _image1.Height/5 ;
			if( yy < 0 )
				yy = 0;


			// Width leaves hgap on both sides. The bars need 6n + 3w pixels (n narrow, w wide),
			// which fits inside hgap = 6n + 4w; for example, n 16 and w 32 give hgap 224.
			_image = new Bitmap(_image1.Width + 2*hgap, mpHeight+( _image2.Height), System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			using(Graphics g = Graphics.FromImage(_image))
			{
				g.Clear(Color.White);
				g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
				g.DrawImage(_image2,new Rectangle(_NarrowInPixel, 0, _image2.Width , _image2.Height   ),
					new Rectangle(0,0, _image2.Width,_image2.Height),GraphicsUnit.Pixel );
				g.DrawImage(_image1,new Rectangle(0, _image2.Height + _NarrowInPixel, _image1.Width , _image1.Height ),
					new Rectangle(0,0, _image1.Width,_image1.Height),GraphicsUnit.Pixel );

				// The following rectangles are the spice bars just added the barcode like in the PCL
				// in microscope they are preciese
				SolidBrush brush = new SolidBrush(qColor );
				// Bar widths run narrow, narrow, wide, wide, narrow, with gaps narrow, narrow,
				// narrow, wide.
				g.FillRectangle(brush, xx, yy, _NarrowInPixel, mpHeight);
				g.FillRectangle(brush, xx + 2*_NarrowInPixel, yy , _NarrowInPixel, mpHeight);
				g.FillRectangle(brush, xx + 4 * _NarrowInPixel, yy , _WidthInPixel, mpHeight);
				g.FillRectangle(brush, xx + 4 * _NarrowInPixel + _WidthInPixel + _NarrowInPixel, yy, _WidthInPixel, mpHeight);
				g.FillRectangle(brush, xx + 4 * _NarrowInPixel + 3*_WidthInPixel +_NarrowInPixel, yy, _NarrowInPixel, mpHeight);
				brush.Dispose();


				g.Save();
			}
		}
		/// <summary>
		/// Writes the time-date prefix, then Name, then pixel X, Y, MicroPDF417 width and height,
		/// narrow, wide, height, byte length and direction, then CRLF and the data.
		/// </summary>
		internal override string MyToString()
		{
			dispdata = FillPrintingData(true, true);

			return GetTimeDateEZPL() + Name + 
				_XInPixel + "," +
				_YInPixel + "," +
				_WidthMicroPdfInPixel + "," +
				_HeightMicroPdfInPixel + "," +
				_NarrowInPixel + "," +
				_WidthInPixel + "," +
				_HeightInPixel + "," +
				ByteLen() + "," +
				(Int32)Direction + "\r\n" + DispData;
		}

		/// <summary>
		/// Same layout offset by x and y, without the time-date prefix.
		/// </summary>
		internal override string MyToString(float x, float y)
		{
			dispdata = FillPrintingData(true);

			return
				Name +
				(x + _XInPixel) + "," + 
				(y + _YInPixel) + "," +
				_WidthMicroPdfInPixel + "," +
				_HeightMicroPdfInPixel + "," +
				_NarrowInPixel + "," +
				_WidthInPixel + "," +
				_HeightInPixel + "," +						
				ByteLen()  + "," +
				(Int32)Direction + "\r\n" + DispData ;
		}
		/// <summary>
		/// Assigns the row to QLabel.DataRow before serializing, then returns MyToString's text.
		/// </summary>
		internal override string ToStringDBase(DataRow row)
		{
			QLabel.DataRow = row;
			return MyToString();
		}

		internal override string ToStringDBase(DataRow row, float x, float y)
		{
			QLabel.DataRow = row;
			return MyToString(x,y);
		}
	}
}
