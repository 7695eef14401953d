/*
 * Holds a label element's text, its optional binding to a column of the loaded table, and its
 * bounding rectangle, and turns that text into printer command data. Changing Data sets
 * justcreated so that derived shapes measure their text again. AdjustPosition works out X, Y and
 * alignPoint from rectangle, direction, alignment and the measured size or sizeV, and
 * AdjustPosition2AlignPoint works X and Y out from a stored alignPoint. FillPrintingData hands off
 * to an EZPL or EPL expander chosen by PrintJob.printerLanguage. Each expander replaces ^D, ^T,
 * ^C, ^V and ^F codes using the formats in PrintJob.gQLabel and the values in QLabel.DataRow. The
 * handle members give the designer eight resize handles on the rectangle.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.ComponentModel.Design;

namespace FenmeRen
{
	/// <summary>
	/// Base for the text-bearing shapes. Derived classes read and write its protected size, sizeV,
	/// rectangle and data fields directly.
	/// </summary>
	[Serializable()]
	[DefaultProperty("Data and DataSource")]
	public class Graphic : GraphicShape
	{
		protected int	advX;
		protected int	advY;

		/// <summary>
		/// Holds a column name of QLabel.sDataSource, or "None". DataToFill matches it by name, so
		/// a name the table doesn't have falls back to the shape's own data.
		/// </summary>
		private string dataField;
		[Description("Gets or sets the the name of field from the open database.")]
		[Category("Data and DataSource")]
		[TypeConverter(typeof(MyConverter))]
		public string DataField
		{
			get { return dataField; }
			set { dataField = value; }
		}
		/// <summary>
		/// When this is anything but "None", a formatting call to FillPrintingData asks the user
		/// for the text instead of expanding Data. The main constructor starts it as the field
		/// name.
		/// </summary>
		private string	prompt;
		[Description("Gets or sets the prompt.")]
		[Category("Data and DataSource")]
		public string Prompt
		{
			get { return prompt; }
			set { prompt = value; }
		}

		/// <summary>
		/// Gives the property grid a drop-down list for DataField. Because
		/// GetStandardValuesExclusive is not overridden, the values only suggest choices and the
		/// user can still type another name.
		/// </summary>
		private class MyConverter : TypeConverter
		{
			// sets the dropdown list for DataField
			public override bool GetStandardValuesSupported( ITypeDescriptorContext context ) 
			{
				return true;
			}
			public override StandardValuesCollection GetStandardValues( ITypeDescriptorContext context ) 
			{
				// context.Instance must be a Graphic for this cast to yield a list. The list is
				// rebuilt on every call through MyList.
				System.Collections.Generic.List<string> list = (context.Instance as Graphic).MyList;
				return new StandardValuesCollection(list);
			}
		}

		/// <summary>
		/// Replaced on each read of MyList, so the field only keeps the last list handed out.
		/// </summary>
		private System.Collections.Generic.List<string> list;
		[Browsable(false)]
		internal System.Collections.Generic.List<string> MyList
		{
			get
			{
				// A new list on each read follows whatever table is loaded now. For example, a
				// table with columns Name and Code gives Name, Code, None, and with no table the
				// list is just None.
				list = new System.Collections.Generic.List<string>();

				if (QLabel.sDataSource == null)
				{
					list.Add("None");
				}
				else
				{
					foreach (System.Data.DataColumn aCol in QLabel.sDataSource.Columns) 
						list.Add(aCol.ColumnName);
					list.Add("None");
				}
				return list;
			}
		}

		/// <summary>
		/// Text that ByteLen measures. The constructor starts it as a copy of Data.
		/// </summary>
		protected string	dispdata;
		[Category("Data and DataSource")]
		[Description("Gets or sets the the Display Data of this item.")]
		public string DispData
		{
			get
			{
				return dispdata;
			}
			set 
			{
				if (dispdata != value)
				{
					dispdata = value;
				}
			}
		}

		protected string	printdata;

		protected string	data;
		[Category("Data and DataSource")]
		[Description("Gets or sets the the Data of this item.")]
		[EditorAttribute(typeof(System.ComponentModel.Design.MultilineStringEditor), typeof(System.Drawing.Design.UITypeEditor))]//this makes a textbox editor
		public virtual string Data
		{
			get
			{
				return data;
			}
			set 
			{
				// Only a real change raises justcreated, so assigning the same text again does not
				// make derived shapes measure it again.
				if (data != value)
				{
					// set up justcreated flag for SetGDITextGraphicsObject(Font font, string data) functions in child classes
					// that have measure length report recalled
					justcreated = true;
					data = value;
				}
			}
		}

		/// <summary>
		/// Every other constructor funnels into this one. Data starts as the sample "1234" and the
		/// rectangle as 100.1 by 100.3 at (x, y). SetRectangle goes through the virtual BoundRect
		/// setter, so an override in a derived class already runs during construction.
		/// </summary>
		public Graphic(string name, float x, float y, string datafield, float dpi, Unit unittype)
		{
			DataField = datafield;
			prompt = datafield;

			Dpi = dpi;
			Name = name;
			UnitType = unittype;

			Data = "1234";
			DispData = Data;
			justcreated = true;

			direction = directionStatic;

			alignment = TextAlignment.Left;

			size = new SizeF();
			sizeV = new SizeF();
			qx = x;
			qy = y;
			SetRectangle(x, y, 100.1f, 100.3f);
			alignSize = new SizeF();
		}
		/// <summary>
		/// 100 / 25 is integer division, so the default position is (4, 4).
		/// </summary>
		public Graphic()
		: this("None", (100 / 25), (100 / 25), "None", 200.0f, Unit.Dot)
		{
		}
		public Graphic(string name, float x, float y) : 
			this(name, x, y, "None", 200.0f, Unit.Dot)
		{}

		// adds the size property
		protected SizeF				size;
		/// <summary>
		/// Read-only from outside. AdjustPosition and AdjustPosition2AlignPoint use its Width as
		/// the length of the text run for the non-vertical directions.
		/// </summary>
		public	SizeF	Size{
			get { return size; }
		}

		/// <summary>
		/// Writes straight into the rectangle field and skips the virtual BoundRect setter, so a
		/// derived override of that setter does not see width changes made here. BoundRectHeight
		/// works the same way.
		/// </summary>
		public float BoundRectWidth
		{
			get { return rectangle.Width; }
			set 
			{
				if (rectangle.Width != value)
				{
					rectangle.Width = value;
				}
			}
		}

		public float BoundRectHeight
		{
			get { return rectangle.Height; }
			set 
			{
				if (rectangle.Height != value)
				{
					rectangle.Height = value;
				}
			}
		}

		/// <summary>
		/// Measured size used in place of size by the *_Vertical directions.
		/// </summary>
		protected	SizeF	sizeV;
		protected RectangleF rectangle;
		/// <summary>
		/// Virtual so that derived shapes can react to a new rectangle. SetRectangle and Normalize
		/// go through it, while Move, BoundRectWidth and BoundRectHeight edit the field in place.
		/// </summary>
		public virtual RectangleF BoundRect
		{
			get { return rectangle; }
			set 
			{
				if (rectangle != value)
				{
					rectangle = value;
				}
			}
		}

		internal int ByteLen()
		{
			// Characters with a code of 256 or more count as two bytes and the rest as one. For
			// example, "A" followed by one such wide character gives 1+2 = 3.
			return PrintJob.ByteLen(DispData);
		}


		protected SizeF alignSize;

		internal void AdjustPosition()
		{
			// For each direction the text is anchored at the rectangle corner where it starts, and
			// the free space (rectangle extent minus text length) moves that anchor along the
			// text's run. Example for Angle0 Center: left 10, width 100 and text width 40 give X =
			// 10 + (100 - 40) / 2 = 40, and alignPoint takes the same value.
			switch (direction)
			{
				case Orientation.Angle0:
					
					switch (alignment)
					{
						case TextAlignment.Left:{
							alignPoint.X	= X	= rectangle.Left;
							alignPoint.Y	= Y	= rectangle.Top;
							break;}
						case TextAlignment.Center:{
							alignPoint.X	= X	= rectangle.Left + (rectangle.Width - size.Width) / 2;
							alignPoint.Y	= Y	= rectangle.Top;
							break;}
						case TextAlignment.Right:{
							alignPoint.X	= X	= rectangle.Left + (rectangle.Width - size.Width);
							alignPoint.Y	= Y	= rectangle.Top;
							break;}
					}	// end of switch (alignment)
					break;
				// At 90 degrees the text runs down from the top-right corner, so the text width is
				// set against the rectangle height and only Y moves.
				case Orientation.Angle90:
					switch (alignment)
					{
						case TextAlignment.Left:{
							alignPoint.X	= X	= rectangle.Right;
							alignPoint.Y	= Y	= rectangle.Top; 
							break;}
						case TextAlignment.Center:{
							alignPoint.X	= X	= rectangle.Right;
							alignPoint.Y	= Y	= rectangle.Top + (rectangle.Height - size.Width) / 2;
							break;}
						case TextAlignment.Right:{
							alignPoint.X	= X	= rectangle.Right;
							alignPoint.Y	= Y	= rectangle.Top + (rectangle.Height - size.Width);
							break;}
					}	// end of switch (alignment)
					break;
				// At 180 degrees the start is the bottom-right corner and the offsets are
				// subtracted. For Right alignment with right edge 110, width 100 and text width
				// 40, X = 110 - 60 = 50.
				case Orientation.Angle180:
					switch (alignment)
					{
						case TextAlignment.Left:{
							alignPoint.X	= X	= rectangle.Right;
							alignPoint.Y	= Y	= rectangle.Bottom;
							break;}
						case TextAlignment.Center:{
							alignPoint.X	= X	= rectangle.Right - (rectangle.Width - size.Width) / 2;
							alignPoint.Y	= Y	= rectangle.Bottom;
							break;}
						case TextAlignment.Right:{
							alignPoint.X	= X	= rectangle.Right - (rectangle.Width - size.Width);
							alignPoint.Y	= Y	= rectangle.Bottom;
							break;}
					}	// end of switch (alignment)
					break;
				// At 270 degrees the text runs up from the bottom-left corner, so the offsets are
				// subtracted from Bottom.
				case Orientation.Angle270:
					switch (alignment)
					{
						case TextAlignment.Left:{
							alignPoint.X	= X	= rectangle.Left;
							alignPoint.Y	= Y	= rectangle.Bottom;
							break;}
						case TextAlignment.Center:{
							alignPoint.X	= X	= rectangle.Left;
							alignPoint.Y	= Y	= rectangle.Bottom - (rectangle.Height - size.Width) / 2;
							break;}
						case TextAlignment.Right:{
							alignPoint.X	= X	= rectangle.Left;
							alignPoint.Y	= Y	= rectangle.Bottom - (rectangle.Height - size.Width);
							break;}
					}	// end of switch (alignment)
					break;
				// The vertical directions repeat the four cases above with sizeV in place of size.
				case Orientation.Angle0_Vertical:
					switch (alignment)
					{
						case TextAlignment.Left:{
							alignPoint.X	= X	= rectangle.Left;
							alignPoint.Y	= Y	= rectangle.Top;
							break;}
						case TextAlignment.Center:{
							alignPoint.X	= X	= rectangle.Left + (rectangle.Width - sizeV.Width) / 2;
							alignPoint.Y	= Y	= rectangle.Top;
							break;}
						case TextAlignment.Right:{
							alignPoint.X	= X	= rectangle.Left + (rectangle.Width - sizeV.Width);
							alignPoint.Y	= Y	= rectangle.Top;
							break;}
					}	// end of switch (alignment)
					break;
				case Orientation.Angle90_Vertical:
					switch (alignment)
					{
						case TextAlignment.Left:{
							alignPoint.X	= X	= rectangle.Right;
							alignPoint.Y	= Y	= rectangle.Top;
							break;}
						case TextAlignment.Center:{
							alignPoint.X	= X	= rectangle.Right;
							alignPoint.Y	= Y	= rectangle.Top + (rectangle.Height - sizeV.Width) / 2;
							break;}
						case TextAlignment.Right:{
							alignPoint.X	= X	= rectangle.Right;
							alignPoint.Y	= Y	= rectangle.Top + (rectangle.Height - sizeV.Width);
							break;}
					}	// end of switch (alignment)
					break;
				case Orientation.Angle180_Vertical:
					switch (alignment)
					{
						case TextAlignment.Left:{							
							alignPoint.X	= X	= rectangle.Right;
							alignPoint.Y	= Y	= rectangle.Bottom;
							break;}
						case TextAlignment.Center:{
							alignPoint.X	= X	= rectangle.Right - (rectangle.Width - sizeV.Width) / 2;
							alignPoint.Y	= Y	= rectangle.Bottom;
							break;}
						case TextAlignment.Right:{
							alignPoint.X	= X	= rectangle.Right - (rectangle.Width - sizeV.Width);
							alignPoint.Y	= Y	= rectangle.Bottom;
							break;}
					}	// end of switch (alignment)
					break;
				case Orientation.Angle270_Vertical:
					switch (alignment)
					{
						case TextAlignment.Left:{
							alignPoint.X	= X	= rectangle.Left;
							alignPoint.Y	= Y	= rectangle.Bottom;
							break;}
						case TextAlignment.Center:{
							alignPoint.X	= X	= rectangle.Left;
							alignPoint.Y	= Y	= rectangle.Bottom - (rectangle.Height - sizeV.Width) / 2;
							break;}
						case TextAlignment.Right:{
							alignPoint.X	= X	= rectangle.Left;
							alignPoint.Y	= Y	= rectangle.Bottom - (rectangle.Height - sizeV.Width);
							break;}
					}	// end of switch (alignment)
					break;
			}	// end of switch (direction)
		}
		
		/// <summary>
		/// Reads alignPoint as the anchor corner and adds the alignment offset to it, leaving
		/// alignPoint itself unchanged. Example for Angle180 Right: alignPoint.X 200, width 100 and
		/// text width 40 give X = 200 - 60 = 140.
		/// </summary>
		internal void AdjustPosition2AlignPoint()
		{
			switch (direction)
			{
				case Orientation.Angle0:
					switch (alignment)
					{
						
						case TextAlignment.Left:{
							X	= alignPoint.X;
							Y	= alignPoint.Y;
							break;
												}
						case TextAlignment.Center:{
   							X	= alignPoint.X + (rectangle.Width - size.Width) / 2;
							Y	= alignPoint.Y;
							break;
												  }
						case TextAlignment.Right:{
							X	= alignPoint.X + (rectangle.Width - size.Width);
							Y	= alignPoint.Y;
							break;
												 }
					}	// end of switch (alignment)
					break;
					
				case Orientation.Angle90:
					switch (alignment)
					{
						
						case TextAlignment.Left:{
							X	= alignPoint.X;
							Y	= alignPoint.Y; 
							break;
												}
						case TextAlignment.Center:{
							X	= alignPoint.X;
							Y	= alignPoint.Y + (rectangle.Height - size.Width) / 2;
							break;
												  }
						case TextAlignment.Right:{
							X	= alignPoint.X;
							Y	= alignPoint.Y + (rectangle.Height - size.Width);
							break;
												 }
					}	// end of switch (alignment)
					break;

				case Orientation.Angle180:
					switch (alignment)
					{					
						case TextAlignment.Left:{
							X	= alignPoint.X;
							Y	= alignPoint.Y;
							break;
												}
						case TextAlignment.Center:{	
							X	= alignPoint.X - (rectangle.Width - size.Width) / 2;
							Y	= alignPoint.Y;
							break;
												  }
						case TextAlignment.Right:{					
							X	= alignPoint.X - (rectangle.Width - size.Width);
							Y	= alignPoint.Y;
							break;
												 }
					}	// end of switch (alignment)
					break;
				case Orientation.Angle270:
					switch (alignment)
					{
						
						case TextAlignment.Left:{
							X	= alignPoint.X;
							Y	= alignPoint.Y; 
							break;
												}
						case TextAlignment.Center:{
							X	= alignPoint.X;
							Y	= alignPoint.Y - (rectangle.Height - size.Width) / 2;
							break;
												  }
						case TextAlignment.Right:{
							X	= alignPoint.X;
							Y	= alignPoint.Y - (rectangle.Height - size.Width);
							break;
												 }
					}	// end of switch (alignment)
					break;
				case Orientation.Angle0_Vertical:
					switch (alignment)
					{
						
						case TextAlignment.Left:{
							X	= alignPoint.X;
							Y	= alignPoint.Y;
							break;
												}
						case TextAlignment.Center:{
							X	= alignPoint.X + (rectangle.Width - sizeV.Width) / 2;
							Y	= alignPoint.Y;
							break;
												  }
						case TextAlignment.Right:{
							X	= alignPoint.X + (rectangle.Width - sizeV.Width);
							Y	= alignPoint.Y;
							break;
												 }
					}	// end of switch (alignment)
					break;
				case Orientation.Angle90_Vertical:
					switch (alignment)
					{
						
						case TextAlignment.Left:{
							X	= alignPoint.X;
							Y	= alignPoint.Y;
							break;
												}
						case TextAlignment.Center:{
							X	= alignPoint.X;
							Y	= alignPoint.Y + (rectangle.Height - sizeV.Width) / 2;
							break;
												  }
						case TextAlignment.Right:{
							X	= alignPoint.X;
							Y	= alignPoint.Y + (rectangle.Height - sizeV.Width);
							break;
												 }
					}	// end of switch (alignment)
					break;
				case Orientation.Angle180_Vertical:
					switch (alignment)
					{
						
						case TextAlignment.Left:{							
							X	= alignPoint.X;
							Y	= alignPoint.Y;
							break;
												}
						case TextAlignment.Center:{
							X	= alignPoint.X - (rectangle.Width - sizeV.Width) / 2;
							Y	= alignPoint.Y;
							break;
												  }
						case TextAlignment.Right:{
							X	= alignPoint.X - (rectangle.Width - sizeV.Width);
							Y	= alignPoint.Y;
							break;
												 }
					}	// end of switch (alignment)
					break;
				case Orientation.Angle270_Vertical:
					switch (alignment)
					{
						
						case TextAlignment.Left:{
							X	= alignPoint.X;
							Y	= alignPoint.Y;
							break;
												}
						case TextAlignment.Center:{
							X	= alignPoint.X;
							Y	= alignPoint.Y - (rectangle.Height - sizeV.Width) / 2;
							break;
												  }
						case TextAlignment.Right:{
							X	= alignPoint.X;
							Y	= alignPoint.Y - (rectangle.Height - sizeV.Width);
							break;
												 }
					}	// end of switch (alignment)
					break;
			}	// end of switch (direction)
		}

		/// <summary>
		/// Routing through BoundRect means derived setters see the new rectangle, both here and
		/// when MoveHandleTo calls this.
		/// </summary>
		protected void SetRectangle(float x, float y, float width, float height)
		{
			RectangleF rect = new RectangleF();
			rect.X = x;
			rect.Y = y;
			rect.Width = width;
			rect.Height = height;

			this.BoundRect = rect;
		}

		/// <summary>
		/// Takes the first comma field of a serial format. A leading A/a or C/c is dropped, so
		/// "A001" gives "001", and anything else comes back unchanged. An empty string throws,
		/// because sub[0] is read first.
		/// </summary>
		internal string getSerial(string sub)
		{
			char c1 = sub[0];

			if (c1 >= '0' && c1 <= '9')
				return  sub; 

			else if (c1 == ' ')
				return sub;
			else if (c1 == 'A' || c1 == 'a')
				return sub.Substring(1);
			else if (c1 == 'C' || c1 == 'c')
				return sub.Substring(1);
			else
				return sub;
		}


		/// <summary>
		/// The shorter overloads fill in the dialog title "Input Text." and bcmd = false.
		/// </summary>
		protected string FillPrintingData(bool bformat)
		{
			return this.FillPrintingData(bformat, "Input Text.", false);
		}

		protected string FillPrintingData(bool bformat, bool bcmd)
		{
			return this.FillPrintingData(bformat, "Input Text.", bcmd);
		}

		protected string FillPrintingData(bool bformat, string promptTitle)
		{
			return this.FillPrintingData(bformat, promptTitle, false);
		}

		//C-Comand, D-Date, T-Time, V-Variable , F-Field,
		// bformat = true, return with "" , else directly 
		// return the data
		protected string FillPrintingData(bool bformat, string promptTitle, bool bcmd)
		{
			// Any language other than EZPL, including values added later, takes the EPL path.
			if (PrintJob.printerLanguage == PrinterLanguage.EZPL)
				return FillPrintingDataEZPL(bformat, promptTitle, bcmd);
			else
				return FillPrintingDataEPL(bformat, promptTitle, bcmd);
		}

		/// <summary>
		/// The data that FillPrintingDataEPL and FillPrintingDataEZPL fill: a column of the loaded
		/// table chosen in DataField stands for its ^Fnn reference, in place of the shape's own data.
		/// </summary>
		private string DataToFill
		{
			get
			{
				// Example: if DataField is "Code" and it is column 2, the result is "^F02", which
				// the loop then resolves from QLabel.DataRow[2].
				int field = QLabel.sDataSource == null ? -1 : QLabel.sDataSource.Columns.IndexOf(DataField);
				return field < 0 ? data : "^F" + field.ToString("00");
			}
		}

		/// <summary>
		/// With a prompt set and bformat true, the user's typed text is returned as is: no code
		/// expansion and no surrounding quotes. Cancel, or an empty entry, gives a single space.
		/// </summary>
		protected string FillPrintingDataEPL(bool bformat, string promptTitle, bool bcmd)
		{
			InputBoxResult input;

			if (prompt != "None")
			{
				if (bformat)
				{
					input = InputBox.Show(Prompt, promptTitle, this.Data);
					if (input.ReturnCode == DialogResult.OK)
					{
						if (string.IsNullOrEmpty(input.Text))
							return " ";
						else
							return input.Text;
					}
					else
						return " ";
				}	// end of if (bformat)

			}

			// The rest of the method reads this data, so a null Data throws here.
			string data = DataToFill;
			// bNext marks that the previous character was a '^' that began a code. The '^' itself
			// is never copied, and the switch below handles the code letter on the next pass.
			char[] sArray = data.ToCharArray();
			string result = "";
			string[] sSubStringArray;
			int i, serialNum, varNum;
			int ivarLen;

			bool bNext = false;

			serialNum = 0;
			varNum = 0;

			for (i = 0; i < data.Length; i++)
			{
				if (sArray[i] == '^')
				{
					// The length check keeps a trailing '^' from reading past the end. A '^'
					// followed by any other letter is copied literally.
					if (i != data.Length - 1 && (sArray[i + 1] == 'C' || sArray[i + 1] == 'V' || sArray[i + 1] == 'F' || sArray[i + 1] == 'T' || sArray[i + 1] == 'D'))
					{
						bNext = true;
						continue;
					}
				}

				if (bNext == true)
				{
					switch (sArray[i])
					{
						case 'E':
							break;
						case 'U':
							break;
						case 'D':	// Date
							// Plain output puts the label's date format in place of the code,
							// while formatted output keeps ^D so that it is left for the printer.
							if (bformat == false)
								result = result + PrintJob.gQLabel.DateFormat;
							else
								result = result + "^D";
							
							bNext = false;
							continue;
						
						case 'T':
							if (bformat == false)
								result = result + PrintJob.gQLabel.TimeFormat;
							else
								result = result + "^T";
							
							bNext = false;
							continue;
						case 'C':
							if (i + 1 != data.Length)
							{
								if (Char.IsDigit(sArray[i + 1]) == true)
								{
									// Convert.ToInt16 on a char gives its code, so subtracting 48
									// turns '3' (51) into 3. Only one digit is read, so serial
									// indexes run from 0 to 9.
									serialNum = Convert.ToInt16(sArray[i + 1]) - 48;
									if (PrintJob.gQLabel.SerialFormat[serialNum] != null && PrintJob.gQLabel.SerialFormat[serialNum].Length > 0)
									{
										if (bformat == false)
										{
											sSubStringArray = PrintJob.gQLabel.SerialFormat[serialNum].Split(',');
											// The extra i++ consumes the digit so that it is not
											// copied. For example, "^C3" with SerialFormat[3] =
											// "A001,..." yields "001".
											result = result + getSerial(sSubStringArray[0]);
											i++;
										}
										else
											if (bcmd == false)
											{	// for ok() and get the final data
												sSubStringArray = PrintJob.gQLabel.SerialFormat[serialNum].Split(',');
												result = result + getSerial(sSubStringArray[0]);
												i++;
											}
											else
											{
												// Command mode emits the serial reference as C plus
												// its digit inside quote characters, for example
												// "C3", instead of its value.
												result = result + "\"";
												result = result + "C" + sArray[i + 1];
												result = result + "\"";
												i++;
											}
										bNext = false;
										continue;
									}
								
									// With no format for that index, "^C" is emitted and the digit
									// is copied by the next pass, so "^C3" passes through
									// unchanged.
									result = result + "^C";
									bNext = false;
									continue;
								}
							}
							// A C that is not followed by a digit leaves bNext set, and the reset
							// at the bottom of the loop drops that letter. So "^CX" becomes "X".
							break;
						// Takes a one-digit or two-digit index. The format is comma-separated:
						// field 0 is the length, the second character of field 2 selects
						// alignment, and field 3 is the value.
						case 'V':
							int slen;
							
							if (i + 1 != data.Length)
							{
								if (Char.IsDigit(sArray[i + 1]) == true)
								{
									varNum = Convert.ToInt16(sArray[i + 1]) - 48;
									if (i + 2 != data.Length)
									{
										if (Char.IsDigit(sArray[i + 2]) == true)
										{
											varNum = varNum * 10 + Convert.ToInt16(sArray[i + 2]) - 48;
											// An index of MaxVariable or more drops the '^V' pair and
											// skips the first digit. Only the second digit then
											// reaches the output.
											if (varNum >= QLabel.MaxVariable)
											{
												if (bNext == false)
													result = result + data[i];
												else
												{
													if (varNum >= QLabel.MaxVariable)
													{
														i++;
													}
													bNext = false;
												}
												continue;
											}
											if (PrintJob.gQLabel.VariableFormat[varNum] != null && PrintJob.gQLabel.VariableFormat[varNum].Length > 0)
											{
												if (bformat == false)
												{
													sSubStringArray = PrintJob.gQLabel.VariableFormat[varNum].Split(',');
													// Field 0 must parse as a 16-bit integer, or
													// Convert.ToInt16 throws.
													ivarLen = Convert.ToInt16(sSubStringArray[0]);
													varNum = 0;
													// varNum was just zeroed, so plain output is zeros
													// filling the defined length. For example, length 3
													// gives "000".
													result = result + varNum.ToString().PadLeft(ivarLen, '0');
													i = i + 2;
												}
												else
													if (bcmd == false)
													{// for ok() and get the final data
														sSubStringArray = PrintJob.gQLabel.VariableFormat[varNum].Split(',');
														// A format with fewer than four fields has no value,
														// so a single space is emitted in its place.
														if (sSubStringArray.Length < 4)
															result = result + " ";
														else
														{
															ivarLen = Convert.ToInt16(sSubStringArray[0]);
															slen = sSubStringArray[3].Length;
															if (slen >= ivarLen)
																result = result + sSubStringArray[3];
															else
															{
																// Field 2 must be at least two characters long,
																// since its second character is read.
																if (sSubStringArray[2][1] == 'r')
																{	// right
																	// PadLeft's argument is the total width, not the pad
																	// count. With width 8 and a 3-char value, PadLeft(8)
																	// adds 5 spaces.
																	result = result + sSubStringArray[3].PadLeft(ivarLen, ' ');
																}
																else if (sSubStringArray[2][1] == 'c')
																{	// center
																	// Centering only pads on the left. For the value
																	// "ab" with length 6, PadLeft(2 + 2) gives "  ab"
																	// with no spaces after it.
																	result = result + sSubStringArray[3].PadLeft(slen + (ivarLen - slen) / 2, ' ');
																}
																else
																{	// default left align
																	result = result + sSubStringArray[3];
																}
															}
														}
														// Skips both index digits so that they are not
														// copied as text.
														i = i + 2;
													}
													else
													{
														result = result + "\"";
														result = result + "V" + sArray[i + 1] + sArray[i + 2];
														result = result + "\"";
														i = i + 2;
													}
												bNext = false;
												continue;
											}
											result = result + "^V";
											bNext = false;
											continue;
										
										}	// 2ed digit is digit
									}	// end the digit length >2
									
									// Reached for a one-digit index, which happens when the next
									// character is missing or is not a digit. For example, "^V5x"
									// looks up VariableFormat[5] and consumes one character.
									if (PrintJob.gQLabel.VariableFormat[varNum] != null && PrintJob.gQLabel.VariableFormat[varNum].Length > 0)
									{
										if (bformat == false)
										{
											sSubStringArray = PrintJob.gQLabel.VariableFormat[varNum].Split(',');
											ivarLen = Convert.ToInt16(sSubStringArray[0]);
											varNum = 0;
											result = result + varNum.ToString().PadLeft(ivarLen, '0');
											i++;
										}
										else
											if (bcmd == false)
										{	// for ok() and get the final data
											sSubStringArray = PrintJob.gQLabel.VariableFormat[varNum].Split(',');
											if (sSubStringArray.Length < 4)
												result = result + " ";
											else
											{
												ivarLen = Convert.ToInt16(sSubStringArray[0]);
												slen = sSubStringArray[3].Length;
												if (slen >= ivarLen)
													result = result + sSubStringArray[3];
												else
												{
													if (sSubStringArray[2][1] == 'r')
													{	// right
														result = result + sSubStringArray[3].PadLeft(ivarLen, ' ');
													}
													else if (sSubStringArray[2][1] == 'c')
													{	// center
														result = result + sSubStringArray[3].PadLeft(slen + (ivarLen - slen) / 2, ' ');
													}
													else
													{	// default left align
														result = result + sSubStringArray[3];
													}
												}
											}
											i++;
										}
										else
										{
											// Command-mode reference with a leading zero, as the
											// variable is defined. For example, "^V5" becomes "V05"
											// in quotes.
											result = result + "\"";
											result = result + "V0" + sArray[i + 1];
											result = result + "\"";
											i++;
										}
										bNext = false;
										continue;
									}
								
									// An index with no format keeps "^V" in the output, and the
									// digits are copied on the following passes.
									result = result + "^V";
									bNext = false;
									continue;
								}	// end of it  is digit
							}	// end of not the last one
							break;
						
						// Looks up a column of the current row in QLabel.DataRow by a one-digit or
						// two-digit index, so "^F02" and "^F2" both read column 2.
						case 'F':
							if (i + 1 != data.Length)
							{
								if (Char.IsDigit(sArray[i + 1]) == true)
								{
									varNum = Convert.ToInt16(sArray[i + 1]) - 48;
									if (i + 2 != data.Length)
									{
										if (Char.IsDigit(sArray[i + 2]) == true)
										{
											varNum = varNum * 10 + Convert.ToInt16(sArray[i + 2]) - 48;
											if (varNum > QLabel.MaxField)
											{
												if (bNext == false)
													result = result + data[i];
												else
												{
													if (varNum > QLabel.MaxSerial)
													{
														i++;
													}
													bNext = false;
												}
												continue;
											}
											// A failed lookup continues with bNext still set. The
											// reset at the bottom of the loop then drops the next
											// digit instead of printing it, and any second digit
											// is copied after that.
											try
											{
												result = result + QLabel.DataRow[varNum].ToString();
											}
											catch { continue; }
											i = i + 2;
											bNext = false;
											continue;
										}
									}
									try
									{
										result = result + QLabel.DataRow[varNum].ToString();
									}
									catch { continue; }
									i++;
									bNext = false;
									continue;
								}
							}
							break;
						
					}
				}
				// Copies ordinary characters. After a code letter that no branch handled, it only
				// clears bNext and drops that letter.
				if (bNext == false)
					result = result + sArray[i];
				else
				{
					bNext = false;
				}
			}	// end of for

			// A single space stands in for empty output, so callers never receive an empty string.
			if (result == string.Empty)
				return " ";
			else
			{
				// Formatted EPL output is wrapped in double quotes, so "AB" becomes "\"AB\"".
				if (bformat == false)
					return result;
				else
					return "\"" + result + "\"";
			}
		}	// end of function

		/// <summary>
		/// Same scan as the EPL expander, with three differences: in command mode ^C and ^V stay as
		/// printer codes, variable values may contain commas, and the result is never wrapped in
		/// quotes.
		/// </summary>
		protected string FillPrintingDataEZPL(bool bformat, string promptTitle, bool bcmd)
		{
			InputBoxResult input;

			if (prompt != "None")
			{
				if (bformat)
				{
					input = InputBox.Show(Prompt, promptTitle, this.Data);
					if (input.ReturnCode == DialogResult.OK)
					{
						if (string.IsNullOrEmpty(input.Text))
							return " ";
						else
							return input.Text;
					}
					else
						return " ";
				}	// end of if (bformat)

			}

			string data = DataToFill;
			char[] sArray = data.ToCharArray();
			string result = "";
			string[] sSubStringArray;
			int i, serialNum, varNum;
			int ivarLen;

			bool bNext = false;

			serialNum = 0;
			varNum = 0;

			for (i = 0; i < data.Length; i++)
			{
				if (sArray[i] == '^')
				{
					if (i != data.Length - 1 && (sArray[i + 1] == 'C' || sArray[i + 1] == 'V' || sArray[i + 1] == 'F' || sArray[i + 1] == 'T' || sArray[i + 1] == 'D'))
					{
						bNext = true;
						continue;
					}
				}

				if (bNext == true)
				{
					switch (sArray[i])
					{
						case 'E':
							break;
						case 'U':
							break;
						case 'D':	// Date
							if (bformat == false)
								result = result + PrintJob.gQLabel.DateFormat;
							else
								result = result + "^D";

							bNext = false;
							continue;

						case 'T':
							if (bformat == false)
								result = result + PrintJob.gQLabel.TimeFormat;
							else
								result = result + "^T";

							bNext = false;
							continue;
						case 'C':
							if (i + 1 != data.Length)
							{
								if (Char.IsDigit(sArray[i + 1]) == true)
								{
									serialNum = Convert.ToInt16(sArray[i + 1]) - 48;
									if (PrintJob.gQLabel.SerialFormat[serialNum] != null && PrintJob.gQLabel.SerialFormat[serialNum].Length > 0)
									{
										if (bformat == false)
										{
											sSubStringArray = PrintJob.gQLabel.SerialFormat[serialNum].Split(',');
											result = result + getSerial(sSubStringArray[0]);
											i++;
										}
										else
											if (bcmd == false)
										{	// for ok() and get the final data
											sSubStringArray = PrintJob.gQLabel.SerialFormat[serialNum].Split(',');
											result = result + getSerial(sSubStringArray[0]);
											i++;
										}
										else
										{
											// In command mode only "^C" is written, and the digit
											// is copied on the next pass, so "^C3" reaches the
											// printer unchanged.
											result = result + "^C";
										}
										bNext = false;
										continue;
									}

									result = result + "^C";
									bNext = false;
									continue;
								}
							}
							break;
						case 'V':
							string asub;
							int r, slen;

							if (i + 1 != data.Length)
							{
								if (Char.IsDigit(sArray[i + 1]) == true)
								{
									varNum = Convert.ToInt16(sArray[i + 1]) - 48;
									if (i + 2 != data.Length)
									{
										if (Char.IsDigit(sArray[i + 2]) == true)
										{
											varNum = varNum * 10 + Convert.ToInt16(sArray[i + 2]) - 48;
											if (varNum >= QLabel.MaxVariable)
											{
												if (bNext == false)
													result = result + data[i];
												else
												{
													if (varNum >= QLabel.MaxVariable)
													{
														i++;
													}
													bNext = false;
												}
												continue;
											}
											if (PrintJob.gQLabel.VariableFormat[varNum] != null && PrintJob.gQLabel.VariableFormat[varNum].Length > 0)
											{
												if (bformat == false)
												{
													sSubStringArray = PrintJob.gQLabel.VariableFormat[varNum].Split(',');
													ivarLen = Convert.ToInt16(sSubStringArray[0]);
													varNum = 0;
													result = result + varNum.ToString().PadLeft(ivarLen, '0');
													i = i + 2;
												}
												else
													if (bcmd == false)
												{// for ok() and get the final data
													sSubStringArray = PrintJob.gQLabel.VariableFormat[varNum].Split(',');
													if (sSubStringArray.Length < 4)
														result = result + " ";
													else
													{
														ivarLen = Convert.ToInt16(sSubStringArray[0]);
														// With more than five fields, fields 3 up to the
														// second-to-last are joined back with commas. For
														// example, "5,x,lr,a,b,c" gives "a,b", while exactly
														// five fields use field 3 alone.
														if (sSubStringArray.Length > 5)
														{
															asub = sSubStringArray[3];
															for (r = 4; r < sSubStringArray.Length - 1; r++)
															{
																asub = asub + "," + sSubStringArray[r];
															}
														}
														else
														{
															asub = sSubStringArray[3];
														}
														slen = asub.Length;
														if (slen >= ivarLen)
															result = result + asub;
														else
														{
															if (sSubStringArray[2][1] == 'r')
															{	// right
																result = result + asub.PadLeft(ivarLen, ' ');
															}
															else if (sSubStringArray[2][1] == 'c')
															{	// center
																result = result + asub.PadLeft(slen + (ivarLen - slen) / 2, ' ');
															}
															else
															{	// default left align
																result = result + asub;
															}
														}
													}
													i = i + 2;
												}
											else
											{
												// In command mode only "^V" is written, and the
												// index digits are copied on the following passes.
												result = result + "^V";
											}
												bNext = false;
												continue;
											}
											result = result + "^V";
											bNext = false;
											continue;

										}	// 2ed digit is digit
									}	// end the digit length >2

									if (PrintJob.gQLabel.VariableFormat[varNum] != null && PrintJob.gQLabel.VariableFormat[varNum].Length > 0)
									{
										if (bformat == false)
										{
											sSubStringArray = PrintJob.gQLabel.VariableFormat[varNum].Split(',');
											ivarLen = Convert.ToInt16(sSubStringArray[0]);
											varNum = 0;
											result = result + varNum.ToString().PadLeft(ivarLen, '0');
											i++;
										}
										else
											if (bcmd == false)
										{	// for ok() and get the final data
											sSubStringArray = PrintJob.gQLabel.VariableFormat[varNum].Split(',');
											if (sSubStringArray.Length < 4)
												result = result + " ";
											else
											{
												ivarLen = Convert.ToInt16(sSubStringArray[0]);
												if (sSubStringArray.Length > 5)
												{
													asub = sSubStringArray[3];
													for (r = 4; r < sSubStringArray.Length - 1; r++)
													{
														asub = asub + "," + sSubStringArray[r];
													}
												}
												else
												{
													asub = sSubStringArray[3];
												}
												slen = asub.Length;
												if (slen >= ivarLen)
													result = result + asub;
												else
												{
													if (sSubStringArray[2][1] == 'r')
													{	// right
														result = result + asub.PadLeft(ivarLen, ' ');
													}
													else if (sSubStringArray[2][1] == 'c')
													{	// center
														result = result + asub.PadLeft(slen + (ivarLen - slen) / 2, ' ');
													}
													else
													{	// default left align
														result = result + asub;
													}
												}
											}
											i++;
										}
										else
										{
											result = result + "^V";
										}
										bNext = false;
										continue;
									}

									result = result + "^V";
									bNext = false;
									continue;
								}	// end of it  is digit
							}	// end of not the last one
							break;

						case 'F':
							if (i + 1 != data.Length)
							{
								if (Char.IsDigit(sArray[i + 1]) == true)
								{
									varNum = Convert.ToInt16(sArray[i + 1]) - 48;
									if (i + 2 != data.Length)
									{
										if (Char.IsDigit(sArray[i + 2]) == true)
										{
											varNum = varNum * 10 + Convert.ToInt16(sArray[i + 2]) - 48;
											if (varNum > QLabel.MaxField)
											{
												if (bNext == false)
													result = result + data[i];
												else
												{
													if (varNum > QLabel.MaxSerial)
													{
														i++;
													}
													bNext = false;
												}
												continue;
											}
											try
											{
												// Date values found through a two-digit index are
												// written as year/month/day. Other values, and all
												// one-digit lookups, use ToString.
												if (QLabel.DataRow[varNum] is DateTime)
												{
													result = result + ((DateTime)QLabel.DataRow[varNum]).ToString("yyyy/MM/dd");
												}
												else
												{
													result = result + QLabel.DataRow[varNum].ToString();
												}
											}
											catch { continue; }
											i = i + 2;
											bNext = false;
											continue;
										}
									}
									try
									{
										result = result + QLabel.DataRow[varNum].ToString();
									}
									catch { continue; }
									i++;
									bNext = false;
									continue;
								}
							}
							break;
						
					}
				}
				if (bNext == false)
					result = result + sArray[i];
				else
				{
					bNext = false;
				}
			}	// end of for

			if (result == string.Empty)
				return " ";
			else
			{
				// Unlike the EPL path, the expanded text is returned without quotes even when
				// bformat is true.
				return result;
			}
		}	// end of function


		#region For aligning handle declaration
		/// <summary>
		/// Eight handles: the four corners and the four edge midpoints.
		/// </summary>
		public override int HandleCount 
		{
			get 
			{
				return 8;
			}
		}
		/// <summary>
		/// Handles are numbered clockwise from the top-left corner: 2 is top-middle, 4 is
		/// right-middle, 6 is bottom-middle and 8 is left-middle. Any other number gives the
		/// top-left corner.
		/// </summary>
		public override PointF GetHandle(int handleNumber)
		{
			// 1,2,3 --- 4 --- 5,6,7 --- 8
			float x, y;
			float xCenter = rectangle.X + rectangle.Width / 2;
			float yCenter = rectangle.Y + rectangle.Height / 2;
			x = rectangle.X;
			y = rectangle.Y;
    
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
		/// <summary>
		/// Handles are tested first and only while the shape is selected, so a handle inside the
		/// rectangle wins over the body. The result is the handle number, then 0 for a point inside
		/// the rectangle, then -1 for a miss.
		/// </summary>
		public override int HitTest(PointF point)
		{
			if (this.Selected)
			{
				for (int i = 1; i <= HandleCount; i++)
				{
					if (GetHandleRectangle(i).Contains(point))
						return i;
				}
			}
			if (PointInObject(point))
				return 0;
			return -1;

		}
		public override RectangleF GetHandleRectangle(int handleNumber)
		{
			PointF point = GetHandle(handleNumber);
			// A 7 by 7 box starting 3 units before the point, so a handle at (10, 10) covers 7
			// through 14 on each axis.
			return new RectangleF(point.X - 3, point.Y - 3, 7, 7);
		}
		protected override bool PointInObject(PointF point)
		{
			return rectangle.Contains(point);
		}

		public override Cursor GetHandleCursor(int handleNumber)
		{
			// Opposite handles share a cursor: both ends of a diagonal use the same diagonal
			// cursor, and the edge midpoints use the vertical or horizontal cursor.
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
		/// Only the edges that belong to the dragged handle change. Dragging past the opposite edge
		/// gives a negative extent, for example left 10 and right 5 give a width of -5. Normalize
		/// is available to process such a rectangle afterwards.
		/// </summary>
		public override void MoveHandleTo(PointF point, int handleNumber)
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

		public override bool IntersectsWith(RectangleF inRect)
		{
			return rectangle.IntersectsWith(inRect);
		}

		/// <summary>
		/// A locked shape ignores moves. X, Y and the rectangle shift by the same delta, but
		/// alignPoint does not, and the rectangle is changed in place without the BoundRect setter.
		/// </summary>
		public override void Move(float deltaX, float deltaY)
		{
			if (Locked == true)
				return ;
			X = X + deltaX;
			Y = Y + deltaY;
			rectangle.X += deltaX;
			rectangle.Y += deltaY;
		}
		

		public override void Normalize()
		{
			// Passes the rectangle through QRectangle.GetNormalizedRectangle and stores the result
			// through the BoundRect setter, so derived overrides see it.
			BoundRect = QRectangle.GetNormalizedRectangle(rectangle);
		}
      

		#endregion

	}
}
