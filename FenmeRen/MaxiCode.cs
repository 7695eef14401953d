/*
 * Represents a MaxiCode barcode item. It previews the symbol through the Neodynamic
 * BarcodeProfessional component and formats it as a printer command string. Draw and IsCodeValid
 * load the current data, mode and symbology into myBarcode before querying it. Changing Data or
 * the rendered size sets justcreated, so the next Draw recomputes the bounding rectangle for the
 * orientation. MyToString picks an EPL or EZPL layout from PrintJob.printerLanguage, and the
 * string constructor parses the EZPL layout back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using System.Data;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Xml;
using System.Xml.Serialization;

using Neodynamic.SDK.Barcode;

namespace FenmeRen
{
	#region Maxi Code
	[Serializable]
	[DefaultProperty("Data and DataSource")]
	public class MaxiCode : FenmeRen.Graphic
	{

		private Neodynamic.SDK.Barcode.BarcodeProfessional myBarcode;
		private System.Drawing.Image _image;

		#region Private Field		
		internal int _HeightInPixel;
		internal int _WidthInPixel;

		#endregion

		#region For Preview
		public override void Draw(Graphics g)
		{
			dispdata = FillPrintingData(false);

			// The state is restored at the end so the translation and rotation below do not affect
			// later drawing on g.
			GraphicsState state=g.Save(); 
			myBarcode.Symbology= Symbology.MaxiCode;
			myBarcode.Code = DispData;
			myBarcode.MaxiCodeMode = (MaxiCodeModes)Mode;
			myBarcode.QuietZoneWidth = 0;
			// If the data cannot be encoded in the chosen mode, or no image is produced, nothing
			// is drawn and the stored size is unchanged.
			if ( myBarcode.IsCodeValid )
				{	
					_image = myBarcode.GetBarcodeImage();
					if (_image==null) return;
				}
				else
				{
					return;
				}

			// The symbol is drawn at twice its image size. A 30 by 29 pixel image gives size 60 by
			// 58, and any difference from the stored size flags the rectangle for recomputation.
			float scale =2; 
			if (size.Width != _image.Width*scale)
			{	size.Width = (int)(_image.Width*scale);
				justcreated = true;
			}

			if (size.Height != _image.Height*scale)
			{
				size.Height =(int) (_image.Height*scale);
				justcreated = true;
			}
			if(justcreated == true)
			{
				// (X, Y) stays the rotation pivot, and width and height swap for 90 and 270
				// degrees. For Angle90 with X = 100 and size 60 by 58, the rectangle starts at 100
				// - 58 + 1 = 43 and is 58 wide and 60 tall.
				switch (Direction)
				{
					case Orientation.Angle0:
					case Orientation.Angle0_Vertical:
						SetRectangle(X, Y, size.Width, size.Height);
						justcreated = false;
						break;
					case Orientation.Angle90:
					case Orientation.Angle90_Vertical:
						SetRectangle(X-size.Height+1, Y, size.Height, size.Width);
						justcreated = false;
						break;
					case Orientation.Angle180:
					case Orientation.Angle180_Vertical:
						SetRectangle(X-size.Width+1, Y-size.Height+1, size.Width, size.Height);
						justcreated = false;
						break;
					case Orientation.Angle270:
					case Orientation.Angle270_Vertical:
						SetRectangle(X, Y-size.Width+1, size.Height, size.Width);
						justcreated = false;
						break;
						
				}
			}
			else
				AdjustPosition();

			// The image is placed with its top-left at the item's pixel position and rotated about
			// that point; only the four plain angles have a case here.
			switch (Direction)
			{
				case Orientation.Angle0:
					g.TranslateTransform(this._XInPixel, this._YInPixel);
					g.DrawImage(_image, 0, 0, size.Width, size.Height);
					break;
				case Orientation.Angle90:
					g.TranslateTransform(this._XInPixel, this._YInPixel);
					g.RotateTransform(90);
					g.DrawImage(_image, 0, 0, size.Width, size.Height);
					break;
				case Orientation.Angle180:
					g.TranslateTransform(this._XInPixel, this._YInPixel);
					g.RotateTransform(180);
					g.DrawImage(_image, 0, 0, size.Width, size.Height);
					break;
				case Orientation.Angle270:
					g.TranslateTransform(this._XInPixel, this._YInPixel);
					g.RotateTransform(270);
					g.DrawImage(_image, 0, 0, size.Width, size.Height);
					break;
			}
			g.Restore(state); 
		}
		#endregion

		/// <summary>
		/// check the CODE is valid
		/// </summary>
		/// <returns>yes or no</returns>
		public bool IsCodeValid()
		{
			// Same setup as Draw, but it only reports whether the data encodes, without rendering.
			dispdata = FillPrintingData(false);
			myBarcode.Symbology= Symbology.MaxiCode;
			myBarcode.Code = DispData;
			myBarcode.MaxiCodeMode = (Neodynamic.SDK.Barcode.MaxiCodeModes)Mode;
			return myBarcode.IsCodeValid;
		}
		private void InitializeBarcodeGraphics()
		{
		}

		#region Base Method
		#region Serialize properties
		#region Order

		[Description("Gets or sets the the Data of this item.")  ,Category("Data and DataSource")]
		public override string Data    
		{
			get { return base.data; }
			set 
			{
				// Only a real change sets justcreated, so assigning the same value does not force
				// a rectangle rebuild.
				if(data != value)
				{  
					justcreated = true;	
					base.data = value; 
				}
			}
		}

		#endregion


		#region MaxiCode properties
		[Category("Encoding"),Description("Gets or sets the CountryCode of MaxiCode symbols.")]
		[XmlAttribute]
		public string CountryCode {get;set;}
		[Category("Encoding"),Description("Gets or sets the PostalCode of MaxiCode symbols.")]
		[XmlAttribute]		
		public string PostalCode {get;set;}
		[Category("Encoding"),Description("Gets or sets the service Class of MaxiCode symbols. It has 3 digits")]
		[XmlAttribute]		
		public string Class {get;set;}
		/// <summary>
		/// Mode is cast straight to MaxiCodeModes in Draw and IsCodeValid, so it must equal one of
		/// that enum's numeric values.
		/// </summary>
		[Category("Encoding"),Description("Gets or sets the Mode of MaxiCode symbols. It is one of 2, 3, 4, 6")]
		[XmlAttribute]		
		public int Mode { get; set;}
		[Category("Encoding"),Description("Gets or sets the number of MaxiCode symbols. Its value must be 1 up to 8.")]
		[XmlAttribute]		
		public int SymbolCount {get; set;}

		[Category("Encoding"),Description("Gets or sets the Index for a MaxiCode symbol. Its value must be 1 up to 8.")]
		[XmlAttribute]		
		public int SymbolIndex { get; set;}
		#endregion


		#endregion
		#endregion

		#region Cosntructors
		public MaxiCode() : base("M", 4,4, "None", 200, Unit.Dot)
		{
			Direction = Orientation.Angle0;
			SymbolCount = 1;
			SymbolIndex = 1;
			Mode = 2;
			Data = "1234";
			CountryCode = "840";
			PostalCode = "068107317";

			// myBarcode is created in every constructor because Draw and IsCodeValid depend on it.
			myBarcode = new Neodynamic.SDK.Barcode.BarcodeProfessional();
			Class = "666";

		}

		public MaxiCode(float x, float y) : base("M", x, y)
		{
			Direction = Orientation.Angle0;
			SymbolCount = 1;
			SymbolIndex = 1;
			Mode = 2;
			Data = "1234";
			CountryCode = "840";
			PostalCode = "068107317";
			myBarcode = new Neodynamic.SDK.Barcode.BarcodeProfessional();
			Class = "666";
		}
		/// <summary>
		/// create a class from commands.
		/// </summary>
		/// <param name="command">datamax code: command will like 
		/// "100,200,2,1,2,1,7456721736,1234,3307500,410918275554,095,000,123456,..."
		/// and zebra code: command will like 
		/// "b200,100,M,2,1,2,1,3307500,410918275554,095,000,123456,1234"
		/// </param>
		
		public MaxiCode(string command) : base()
		{
			//convert
			float factor = GraphicShape.ConvertFactor(UnitType, Dpi);
			Name = "M";
			// Fields follow the order written by MyToStringEZPL. Substring(1) on the first field
			// drops the one-letter name, so "M100" yields 100 dots.
			string[] fields = command.Split(',');
			
			// With fewer than ten fields, parsing stops after Name is set.
			if (fields.Length < 10) return;
			//get x and y
			// Command coordinates are in dots; dividing by the factor turns them back into the
			// item's unit.
			X = Convert.ToInt32(fields[0].Substring(1))/factor;
			Y = Convert.ToInt32(fields[1])/factor;
			SymbolCount = Convert.ToInt32(fields[2]);
			SymbolIndex = Convert.ToInt32(fields[3]);
			Mode = Convert.ToInt32(fields[4]);
			CountryCode = fields[5];
			PostalCode = fields[6];
			Class = fields[7];
			// Direction arrives as its integer enum value, the same form MyToStringEZPL writes.
			Direction = (Orientation)(Convert.ToInt32(fields[8]));
			Data = fields[9];
			myBarcode = new Neodynamic.SDK.Barcode.BarcodeProfessional();

		}
		#endregion

		#region Method FOR PRINT TO String

		internal override string MyToString()
		{
			if(PrintJob.printerLanguage == PrinterLanguage.EPL) return MyToStringEPL();
			else
				return this.MyToStringEZPL();
		}
		internal string MyToStringEPL()
		{
			dispdata = FillPrintingData(true, true);
			// The EPL form carries position, symbol count, index and mode (prefixed with m) plus
			// the data, without country code, postal code, class or direction.
			return "b" + _XInPixel + "," + _YInPixel + ",M," + SymbolCount + "," + SymbolIndex + ",m" + Mode + "," + DispData ;
		}
		internal string MyToStringEZPL()
		{
			dispdata = FillPrintingData(true, true);
			return Name + _XInPixel + "," + _YInPixel + "," + SymbolCount + "," + SymbolIndex + "," + Mode + "," + CountryCode + "," +PostalCode + "," +Class +  "," + (int)Direction + "," + DispData ;
		}
		internal override string MyToString(float x, float y)
		{
			if(PrintJob.printerLanguage == PrinterLanguage.EPL) return MyToStringEPL(x, y);
			else
				return this.MyToStringEZPL(x, y);
		}
		#region FOR PRINT TO String
		/// <summary>
		/// Offsets are truncated to int and added to the item's pixel position, so x = 10.7 with
		/// _XInPixel = 50 gives 60.
		/// </summary>
		internal string MyToStringEPL(float x, float y)
		{
			dispdata = FillPrintingData(true);
			return "b" + ((int)x + _XInPixel) + "," + ((int)y + _YInPixel) + ",M,"+ SymbolCount + "," + SymbolIndex + ",m" + Mode + "," + DispData ;
		}
		internal string MyToStringEZPL(float x, float y)
		{
			dispdata = FillPrintingData(true);
			return Name + ((int)x + _XInPixel) + "," + ((int)y + _YInPixel) + "," + SymbolCount + "," + SymbolIndex + "," + Mode + "," + CountryCode + "," +PostalCode + "," +Class +  "," + (int)Direction + "," + DispData ;
		}

		internal override string ToStringDBase(DataRow row)
		{
			// The row is stored in QLabel.DataRow first, then the item is formatted as it would be
			// without a row.
			QLabel.DataRow = row;
			return MyToString();
		}
		internal override string ToStringDBase(System.Data.DataRow row, float x, float y)
		{
			QLabel.DataRow = row;
			return MyToString(x, y);
		}
		#endregion /for print to String
		#endregion

	}
	#endregion
}
