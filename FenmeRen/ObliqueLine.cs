/*
 * A straight line item between (X, Y) and (X + Width - 1, Y + Height - 1), where Width and Height
 * may be negative so the line can point in any direction. Screen drawing and printing convert to
 * pixels through ConvertFactor. Printing rasterizes the line into a 1-bit bitmap and sends it to
 * the printer. Hit testing uses a widened path region cached in areaPath, areaPen and areaRegion:
 * Invalidate disposes the cache, and CreateObjects rebuilds it only when areaPath is null. Setting
 * Width, Height or Stroke also writes the GraphicShape static values, and new lines take their
 * stroke from strokeStatic.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using System.Data;
using System.Drawing.Drawing2D;
namespace FenmeRen
{
		[Serializable]
		public class ObliqueLine : GraphicShape
		{
			#region Private Field
			private GraphicsPath areaPath;			
			private Pen areaPen;
			private Region areaRegion;
			private float stroke;

			#endregion

			#region ForDesign
			protected RectangleF rectangle 
			{
				get{return new RectangleF(X, Y, Width, Height);}
				set 
				{
					X=value.X;
					Y=value.Y;
					Width=value.Width;
					Height=value.Height;
				}
			}
			protected void SetRectangle(float x,float y,float width,float height)
			{
				X = x;Y = y;Width = width;Height = height;
			}

			#endregion

			#region Base Method

			public override void Normalize()
			{
			}
			public override void Draw(Graphics g)
			{
				Pen myPen = new Pen(qColor, Stroke);
				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				g.DrawLine(myPen, this._XInPixel, this._YInPixel,this._WidthInPixel+this._XInPixel-1,this._YInPixel+this._HeightInPixel-1);
				myPen.Dispose();
			}
			#region Handling
			public override int HandleCount{get {return 2;}}

			public override PointF GetHandle(int handleNumber)
			{
				if(handleNumber == 1)
				{
					return new PointF(this.X, this.Y);
				}
				else
				{
					// Handle 2 is the far end of the line, its end pixel, so it moves with Width and
					// Height and not with the origin, and MoveHandleTo puts it back on the same point.
					return new PointF(this.rectangle.Right - 1,this.rectangle.Bottom - 1);
				}
			}

			/// <summary>
			/// Handle numbers 1 and 2 are returned only while the line is selected; 0 means the
			/// line itself was hit and -1 means a miss.
			/// </summary>
			public override int HitTest(PointF point)
			{
				if (this.Selected)
				{
					for (int i = 1; i <= this.HandleCount; i++)
					{
						if (this.GetHandleRectangle(i).Contains(point))
							return i;
					}
				}

				if (this.PointInObject(point))
					// Object was hit.
					return 0;

				return -1;
			}
			/// <summary>
			/// The cache is dropped and rebuilt on every test because the Width and Height setters
			/// do not invalidate it, so the region matches current values. The 7-unit pen widens
			/// the hit zone to about 3.5 units on each side of the line.
			/// </summary>
			protected override bool PointInObject(PointF point)
			{
				Invalidate();
				CreateObjects();
				return this.AreaRegion.IsVisible(point);
			}

			public override bool IntersectsWith(RectangleF inRect)
			{	
				return rectangle.IntersectsWith(inRect);
			}
			public override Cursor GetHandleCursor(int handleNumber)
			{
				Trace.WriteLine("GetHandleCursor");
				switch (handleNumber)
				{
					case 1:
					case 2:
						return Cursors.SizeNWSE;
					default:
						return Cursors.Default;
				}
			}

			public override void MoveHandleTo(PointF point, int handleNumber)
			{
				Trace.WriteLine("MoveHandleTo");
				// Handle 1 moves the start while the end stays fixed: with X = 10 and Width = 20
				// the end is 29, and moving to 5 gives Width 25, X 5, end still 29. Handle 2 moves
				// only the end: moving it to 40 adds 40 - 29 = 11, so Width becomes 31.
				if (handleNumber == 1)
				{
					this.Width += this.X-point.X;
					this.X = point.X;

					this.Height += this.Y- point.Y;
					this.Y = point.Y;
				}
				else
				{
					this.Width += point.X- (X+this.Width-1);
					this.Height += point.Y - (this.Y+this.Height-1);
				}
				Invalidate();
			}
			#endregion

			/// <summary>
			/// Locked lines ignore moves, and any move invalidates the cached hit region.
			/// </summary>
			public override void Move(float deltaX, float deltaY)
			{

				//check if is locked
				if (Locked)
					return;

				X += deltaX;
				Y += deltaY;
				Invalidate();
			}
			#endregion

			#region Invalidate and Create Objects Methods
			internal void Invalidate()
			{
				if(this.AreaPath != null)
				{
					this.AreaPath.Dispose();
					this.AreaPath = null;
				}
				
				if(this.AreaPen != null)
				{
					this.AreaPen.Dispose();
					this.AreaPen = null;
				}
				if(this.AreaRegion != null)
				{
					this.AreaRegion.Dispose();
					this.AreaRegion = null;
				}
			}
			protected virtual void CreateObjects()
			{
				if(this.AreaPath != null)
					return;

				this.AreaPath = new GraphicsPath();
				AreaPen = new Pen(Color.Black, 7);

				AreaPath.AddLine(X, Y, X + Width - 1, Y + Height - 1);
				AreaPath.Widen(AreaPen);

				AreaRegion = new Region(AreaPath);
			}

			#endregion

			#region Cosntructors
			public ObliqueLine():base()
			{
				Name = "L";
				Height = 12;
				X = 4;
				Y = 4;
				this.stroke = GraphicShape.strokeStatic;
				Width = 4;
			}
			public ObliqueLine(float x, float y, float width, float height) : base()
			{
				Name = "L";
				X = x;
				Y = y;
				this.stroke = GraphicShape.strokeStatic;
				Width = width;
				Height = height;
			}
			#endregion		
	
			#region Implement Protected
			protected GraphicsPath AreaPath
			{
				get {return areaPath;}
				set  {areaPath = value;}
			}

			protected Pen AreaPen
			{
				get {return areaPen;}
				set  {areaPen = value;}
			}
			protected Region AreaRegion
			{
				get {return areaRegion;}
				set  {areaRegion = value;}
			}
			
			#endregion

			#region Properties

			[Description("Gets or sets the height")  ]    
			[Category("Appearance")]
			public float Height 
			{
				get {return base.qheight;}
				set 
				{
					if(qheight  != value)
					{
						base.qheight = value;
						GraphicShape.qheightStatic = value;
					}
				}
			}

			[Description("Gets or sets the width")  ]    
			[Category("Appearance")]
			public float Width 
			{
				get {return base.qwidth;}
				set
				{
					if(qwidth  != value)
					{
						base.qwidth = value;
						GraphicShape.qwidthStatic = value;
					}
				
				}
			}
			[Category("Appearance"),Description("Gets or sets the Stroke (thickness)")  ]  
			public float Stroke
			{
				get {return stroke;}
				set 
				{
					if(stroke != value)
					{
						stroke = value;
						GraphicShape.strokeStatic = value;
					}
				}
			}
			#endregion

			#region for preview and print to equipment
			#region Private Field
			/// <summary>
			/// Height converted to dots and rounded. It keeps its sign, so it is negative for lines
			/// drawn upward.
			/// </summary>
			internal int _HeightInPixel
			{
				get {return (int)System.Math.Round(GraphicShape.ConvertFactor(UnitType, Dpi)*this.Height, 0);}
			}
			internal int _WidthInPixel
			{
				get {return (int)System.Math.Round(GraphicShape.ConvertFactor(UnitType, Dpi)*this.Width, 0);}
			}
			#endregion

			#region for preview

			public Bitmap GetBitmap()
			{
				int width = this._WidthInPixel,height = this._HeightInPixel;
				// The bitmap uses absolute sizes plus the stroke so that a line in any direction,
				// along with its pen width, fits inside it.
				if (width < 0) width = - width;
				if (height < 0) height = - height;
				Bitmap image = new Bitmap(width + (int)stroke, height + (int)stroke, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
				Graphics offScreenDC = Graphics.FromImage(image);
				offScreenDC.Clear(Color.White);
				offScreenDC.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
				Pen myPen = new Pen(qColor, Stroke);

				// left and top are the top-left pixel of the line's bounding box, whatever its
				// direction, so the line can be drawn relative to the bitmap.
				int left = this._XInPixel < this._WidthInPixel+this._XInPixel-1 ? this._XInPixel : this._WidthInPixel+this._XInPixel-1;
				int top = this._YInPixel < this._HeightInPixel+this._YInPixel-1 ? this._YInPixel : this._HeightInPixel+this._YInPixel-1;

				// From and to are relative to the box corner. With _XInPixel 50 and _WidthInPixel
				// -20, the end is 29 and left is 29, so the line runs from x 21 to 0.
				int xfrom = this._XInPixel - left;
				int yfrom = this._YInPixel - top;
				int xto = this._WidthInPixel+this._XInPixel-1 - left;
				int yto = this._YInPixel+this._HeightInPixel-1 - top;

				// Both ends are shifted by half the stroke so the pen's thickness stays inside the
				// bitmap.
				offScreenDC.DrawLine(myPen, xfrom+stroke/2, yfrom+stroke/2, xto+stroke/2, yto+stroke/2);
				myPen.Dispose();
				offScreenDC.Dispose();
				// The 24-bit image is converted to a 1-bit bitmap and then disposed; the caller
				// owns the returned bitmap.
				Bitmap aBit= ImageAccess.AnyBitmapTo1Bits(image);
				image.Dispose();
				return aBit;
				
			}
			
			#endregion /for preview

			#region for print
			internal override bool PrintMyToString()
			{
				return this.PrintMyToString(0F, 0F);
			}
			internal override bool PrintMyToString(float x, float y)
			{
				int width = this._WidthInPixel,height = this._HeightInPixel;
				if (width < 0) width = - width;
				if (height < 0) height = - height;
				Bitmap image = new Bitmap(width + (int)stroke, height + (int)stroke, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
				Graphics offScreenDC = Graphics.FromImage(image);
				offScreenDC.Clear(Color.White);
				offScreenDC.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
				// Unlike GetBitmap, printing antialiases the line before the 1-bit conversion.
				offScreenDC.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				Pen myPen = new Pen(qColor, Stroke);

				int left = this._XInPixel < this._WidthInPixel+this._XInPixel-1 ? this._XInPixel : this._WidthInPixel+this._XInPixel-1;
				int top = this._YInPixel < this._HeightInPixel+this._YInPixel-1 ? this._YInPixel : this._HeightInPixel+this._YInPixel-1;

				int xfrom = this._XInPixel - left;
				int yfrom = this._YInPixel - top;
				int xto = this._WidthInPixel+this._XInPixel-1 - left;
				int yto = this._YInPixel+this._HeightInPixel-1 - top;

				offScreenDC.DrawLine(myPen, xfrom+stroke/2, yfrom+stroke/2, xto+stroke/2, yto+stroke/2);
				myPen.Dispose();
				offScreenDC.Dispose();
				Bitmap aBit= ImageAccess.AnyBitmapTo1Bits(image);
				image.Dispose();
				// The printer position undoes the stroke/2 inset and adds the box corner: x = 0,
				// stroke 4 and left 29 give 0 - 2 + 29 = 27. The bitmap is disposed after sending,
				// and the send result is returned.
				using (aBit)
					return PrintJob.SendBitmapToPrinter((int)System.Math.Round(x-stroke/2, 0)+left, (int)System.Math.Round(y-stroke/2, 0)+top, aBit, 1);

			}
			#region FOR PRINT TO STRING
			/// <summary>
			/// The row is ignored; a line has no data-bound content, so database printing is the
			/// plain print at the given offset.
			/// </summary>
			internal override bool PrintToStringDBase(DataRow row)
			{
				return this.PrintMyToString(0F, 0F);
			}
			internal override bool PrintToStringDBase(DataRow row, float x, float y)
			{
				return this.PrintMyToString(x, y);
			}

			#endregion /for print to String

			#endregion /for print
			#endregion /for preview and print to equipment
		}


}
