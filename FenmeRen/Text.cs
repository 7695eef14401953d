/*
 * Previews a printable text element on a Graphics surface and turns it into printer command text,
 * either for EPL or, for any other printer language, in the EZPL form. Draw picks a TrueType or
 * bitmap drawing path. Each path measures the text with a screen font standing in for the printer
 * font, fixes the element's rectangle and the per-line advance advX/advY, and draws the text whole
 * or, for vertical orientations, one character at a time. The MyToString methods align the text
 * with MeasureAdjustPosition and then write one command per text line, placing each line by that
 * same advance, so what they emit depends on values the draw methods leave behind. Setting a font
 * property sets justcreated, which makes the next draw recompute the advance, and copies the value
 * into static mirrors that seed the next Text(x, y). A parsing constructor reads a single command
 * back into the properties, mirroring the EZPL export.
 */
#region using system
using System;
using System.Text;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Security.Permissions;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Diagnostics;
using System.Security;
using System.Runtime.InteropServices;
using System.Data.SqlClient;
using System.Reflection;
using System.IO;
#endregion

namespace FenmeRen
{
  /// <summary>
  /// Defines printing filed for text
  /// </summary>

    [Serializable]
    [DefaultProperty("Data and DataSource")]
    public class Text : Graphic
    {
        /// <summary>
        /// Arial screen fonts from 16 to 100 pixels, built once by the static constructor and
        /// shared by every instance through the lookup tables below.
        /// </summary>
        static private Font G6P;
        static private Font G8P;
        static private Font G10P;
        static private Font G12P;
        static private Font G14P;
        static private Font G18P;
        static private Font G24P;
        static private Font G30P;
        static private Font G36P;

        /// <summary>
        /// Verdana fonts from 14 to 88 pixels for the EPL tables, plus one Courier New font at 26
        /// pixels that fills every table slot with no closer match.
        /// </summary>
        static private Font G16x26;
        static private Font G8x12;
        static private Font G10x16_1;
        static private Font G12x20_21;
        static private Font G14x24_3;
        static private Font G16x28_42;
        static private Font G20x36;
        static private Font G24x44;
        static private Font G32x48_5;
        static private Font G48x80;

        /// <summary>
        /// Tables from a FontIDs value to its preview font. IBfonts and IBfonts300 serve the EZPL
        /// path and the EPL tables serve the EPL path; the 300 tables are used whenever Dpi is 250
        /// or more.
        /// </summary>
        static private Font[] IBfonts;
        static private Font[] IBfontsEPL;
        static private Font[] IBfonts300;
        static private Font[] IBfonts300EPL;
        /// <summary>
        /// Pixel heights that match the first ten IBfonts entries one by one: 33 for G12P at
        /// indices 0 and 4, 16 for G6P at index 1, up to 26 for the Courier New slot at index 9.
        /// </summary>
        static private int[] IBfontHeight;

        /// <summary>
        /// Holds the font embedded in this assembly. MeasureAdjustPositionEZPL and
        /// DrawInternalTTFont use its first family for a TrueType element whose FontId is Default.
        /// </summary>
        static private PrivateFontCollection private_fonts;
        /// <summary>
        /// Text form of Font, "family,size[,styles]", written by FontTostring and parsed by
        /// StringToFont; it is what XML stores in place of the Font object.
        /// </summary>
        private String fontCmd;
        /// <summary>
        /// Screen font for types that are not built-in bitmap fonts: the bitmap path and the EPL
        /// alignment measure with a copy of it, and the TrueType path takes its family when FontId
        /// is not Default.
        /// </summary>
        private Font font;
        /// <summary>
        /// Each static mirror holds the last value set through the matching property on any
        /// instance; Text(float, float) copies them, so a newly placed element starts with the
        /// settings used last.
        /// </summary>
        static private Font fontStatic;
        /// <summary>
        /// Kind of printer font; it selects the drawing path in Draw, the command layout in the
        /// export methods, and how FontHeight and FontWidth are read.
        /// </summary>
        private FontSource fontType;
        static private FontSource fontTypeStatic;
        /// <summary>
        /// Index into the preview tables and into the symbol arrays; a value of 27 or more has no
        /// entry in the preview tables.
        /// </summary>
        private FontIDs fontId;
        static private FontIDs fontIdStatic;
        /// <summary>
        /// For bitmap fonts FontHeight and FontWidth are zoom factors; for TrueType they are point
        /// sizes, and FontWidth / FontHeight gives the horizontal stretch of the preview.
        /// </summary>
        private Single fontHeight;
        static private Single fontHeightStatic;
        private Single fontWidth;
        static private Single fontWidthStatic;

        /// <summary>
        /// Runs once before the first use of Text. It builds the shared preview fonts and tables,
        /// sets the static defaults, and loads the embedded TrueType font into private_fonts.
        /// </summary>
        static Text()
        {
            // GraphicsUnit.Pixel makes each size a pixel height, which is why IBfontHeight can
            // list the same numbers.
            G6P = new Font("Arial", 16.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            G8P = new Font("Arial", 22.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            G10P = new Font("Arial", 27.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            G12P = new Font("Arial", 33.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            G14P = new Font("Arial", 38.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            G18P = new Font("Arial", 50.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            G24P = new Font("Arial", 66.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            G30P = new Font("Arial", 83.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            G36P = new Font("Arial", 100.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            // The only Courier New font; every table uses it as the fallback entry.
            G16x26 = new Font("Courier New", 26.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            G8x12 = new Font("Verdana", 14.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            G10x16_1 = new Font("Verdana", 19.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            G12x20_21 = new Font("Verdana", 23.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            G14x24_3 = new Font("Verdana", 27.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            G16x28_42 = new Font("Verdana", 31.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            G20x36 = new Font("Verdana", 40.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            G24x44 = new Font("Verdana", 48.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            G32x48_5 = new Font("Verdana", 54.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            G48x80 = new Font("Verdana", 88.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            // These tables are indexed by (int)FontId and have an entry for every FontIDs value
            // (Default and A to Z); a font with no closer screen match is shown as G16x26. Index 0
            // (Default) repeats a middle size.
            IBfonts = new Font[] { G12P, G6P, G8P, G10P, G12P, G14P, G18P, G24P, G30P, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26 };
            // Indices 1 to 5 get Verdana fonts and index 0 repeats index 4; from index 6 on, every
            // entry falls back to G16x26.
            IBfontsEPL = new Font[] { G14x24_3, G8x12, G10x16_1, G12x20_21, G14x24_3, G32x48_5, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26 };
            // Same as IBfonts except index 9, which gets the 100-pixel G36P instead of G16x26.
            IBfonts300 = new Font[] {G12P, G6P, G8P, G10P, G12P, G14P, G18P, G24P, G30P, G36P, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26 };//300dpi
            // Larger Verdana fonts at indices 0 to 5, with 0 repeating 4, then the Arial fonts of
            // IBfonts300 at 6 to 9, then G16x26 for the rest.
            IBfonts300EPL = new Font[] {G24x44, G12x20_21, G16x28_42, G20x36,G24x44,G48x80,G18P, G24P, G30P, G36P, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26, G16x26 };//300dpi
            // Ten entries only, covering indices 0 to 9 of IBfonts.
            IBfontHeight = new int[] { 33, 16, 22, 27, 33, 38, 50, 66, 83, 26 };

            //create private font family
            private_fonts = new PrivateFontCollection();

            // Starting values for the static mirrors, used by Text(float, float) until some
            // instance sets the properties.
            fontStatic = new Font("Microsoft Sans Serif",18F);
            fontTypeStatic = FontSource.BuiltIn_Bitmap_Font;
            fontIdStatic = FontIDs.Default;
            fontHeightStatic = 1.0f;
            fontWidthStatic = 1.0f;
            
            try
            {
                // The embedded font is looked up by its manifest resource name, built from the
                // assembly name and the file name.
                Assembly asm = Assembly.GetExecutingAssembly();

                string strAssName = asm.GetName().Name;
                string strRes = strAssName+".Godex_5.ttf";

                // GetManifestResourceStream returns null when no resource has that name; the trace
                // line only records it and does not stop the steps that follow.
                Stream fontStream = asm.GetManifestResourceStream(strRes);
                if (fontStream ==null)
                    Trace.WriteLine("font err");
                // AddMemoryFont takes a pointer and a length, so the bytes are read into a managed
                // array and then copied into unmanaged memory.
                IntPtr data =System.Runtime.InteropServices.Marshal.AllocCoTaskMem((int)fontStream.Length);
                byte[] fontdata = new byte[fontStream.Length];

                fontStream.Read(fontdata, 0, (int)fontStream.Length);
                System.Runtime.InteropServices.Marshal.Copy(fontdata, 0,data, (int)fontStream.Length);

                // Adds the font to private_fonts, which makes its family available as Families[0].
                private_fonts.AddMemoryFont(data, (int)fontStream.Length);
                fontStream.Close();
                // The buffer is not released: GDI+ reads the memory font from it for as long as
                // private_fonts is in use, which is the life of the process.
                
            }
            catch (Exception)
            {
                // Any exception while loading, a missing resource included, ends here.
                // private_fonts is then left without a family, and the fonts, tables and static
                // defaults set above remain in place.
                Trace.WriteLine("static text");
                MessageBox.Show("Default font open error.");
            }
        }


        //functions for draw text

        internal void MeasureAdjustPosition(string dm)
        {
            // Picks the alignment variant by printer language: EPL uses its own preview tables,
            // and every other language goes to the EZPL variant.
            if (PrintJob.printerLanguage == PrinterLanguage.EPL )
            {
                MeasureAdjustPositionEPL(dm);
            }
            else
            {
                MeasureAdjustPositionEZPL(dm);
            }
        }

        /// <summary>
        /// Moves X and Y so that the text dm, measured with the EPL preview fonts, sits inside
        /// rectangle according to direction and alignment. The export methods call this just before
        /// they read the start point of the first command.
        /// </summary>
        internal void MeasureAdjustPositionEPL(string dm)
        {
            SizeF size = new SizeF();

            Font font;
            // Built-in bitmap fonts take their preview font from the table for the current Dpi.
            // Every other type, TrueType included, measures with a copy of Font at its own size
            // and style.
            if ((this.FontType == FontSource.BuiltIn_Bitmap_Font))
            {
                if (PrintJob.Dpi < 250)
                {
                    font = IBfontsEPL[(int)this.FontId];
                }
                else//300dpi
                {
                    font = IBfonts300EPL[(int)this.FontId];
                }
            }
            else
            {
                const float Ratio = 1; 
                float fsize = this.Font.Size * Ratio;
                font = new Font(this.Font.FontFamily, fsize, this.Font.Style);
            }
            // GenericTypographic drops the padding of the default format, and a layout width of
            // 32767 keeps MeasureString from wrapping, so size spans the widest line and all lines
            // of dm.
            StringFormat sf = new StringFormat(StringFormat.GenericTypographic);
            size = GraphicShape._graphics.MeasureString(dm, font, 32767, sf);

            // For bitmap fonts FontWidth and FontHeight are zoom factors, so the measured size is
            // multiplied by them. TrueType sizes are left as measured because for TrueType these
            // properties hold points, not factors.
            if (this.FontType != FontSource.TrueType_Font)
            {
                size.Width *= this.FontWidth;
                size.Height *= this.FontHeight;
            }
            
            // Each direction fixes the corner the printer starts from. Alignment then moves that
            // start along the direction of writing by the free space, which is the rectangle
            // extent minus the text length.
            switch (this.direction)
            {
                case Orientation.Angle0:
                    // Example: rectangle Left 100, Width 300 and a text 120 wide give X 100 for
                    // Left, 100 + 90 = 190 for Center and 100 + 180 = 280 for Right.
                    switch (this.alignment)
                    {
                        case TextAlignment.Left:
                            this.X = this.rectangle.Left;
                            this.Y = rectangle.Top;
                            // A negative X, which occurs when a text wider than the rectangle is
                            // centred or right aligned near the left edge, is set to 0; the 90,
                            // 270 and vertical cases set no such floor.
                            if (this.X < 0) this.X = 0;
                            break;
                        case TextAlignment.Center:
                            this.X = this.rectangle.Left + (this.rectangle.Width - size.Width) / 2;
                            this.Y = rectangle.Top;
                            if (this.X < 0) this.X = 0;
                            break;
                        case TextAlignment.Right:
                            this.X = this.rectangle.Left + (this.rectangle.Width - size.Width);
                            this.Y = rectangle.Top;
                            if (this.X < 0) this.X = 0;
                            break;
                    }
                    
                    break;
                // Rotated 90 degrees the text runs downward from the right edge, so the free space
                // is the rectangle height minus the text length size.Width.
                case Orientation.Angle90:
                    switch (this.alignment)
                    {
                        case TextAlignment.Left:
                            this.X = this.rectangle.Right ;
                            this.Y = rectangle.Top;
                            break;
                        case TextAlignment.Center:
                            this.X = this.rectangle.Right ;
                            // Example: Top 50, Height 200 and a text 80 long put the centred start
                            // at Y 50 + 60 = 110.
                            this.Y = rectangle.Top + (rectangle.Height - size.Width) / 2;
                            break;
                        case TextAlignment.Right:
                            this.X = this.rectangle.Right;
                            this.Y = rectangle.Top + (rectangle.Height - size.Width);
                            break;
                    }
                    break;

                // Upside down, the text starts at the bottom right and runs leftward, so the
                // offset is subtracted from Right.
                case Orientation.Angle180:
                    switch (this.alignment)
                    {
                        case TextAlignment.Left:
                            this.X = this.rectangle.Right;
                            this.Y = rectangle.Bottom ;
                            if (this.X < 0) this.X = 0;
                            break;
                        case TextAlignment.Center:
                            // Example: Right 400, Width 300 and a text 120 wide give X 400 - 90 =
                            // 310.
                            this.X = this.rectangle.Right - (rectangle.Width - size.Width) / 2 ;
                            this.Y = rectangle.Bottom ;
                            if (this.X < 0) this.X = 0;
                            break;
                        case TextAlignment.Right:
                            this.X = this.rectangle.Right - (rectangle.Width - size.Width) ;
                            this.Y = rectangle.Bottom ;
                            if (this.X < 0) this.X = 0;
                            break;
                    }
                    
                    break;
                // Rotated 270 degrees the text runs upward from the bottom left, so the offset is
                // subtracted from Bottom.
                case Orientation.Angle270:
                    switch (this.alignment)
                    {
                        case TextAlignment.Left:
                            this.X = this.rectangle.Left;
                            this.Y = rectangle.Bottom ;
                            break;
                        case TextAlignment.Center:
                            this.X = this.rectangle.Left;
                            // Example: Bottom 250, Height 200 and a text 80 long give Y 250 - 60 =
                            // 190.
                            this.Y = rectangle.Bottom - (rectangle.Height - size.Width) / 2;
                            break;
                        case TextAlignment.Right:
                            this.X = this.rectangle.Left;
                            this.Y = rectangle.Bottom - (rectangle.Height - size.Width) ;
                            break;
                    }
                    break;
                // The vertical orientations stack characters in columns. Their extent is sizeV,
                // which the draw methods below compute, not the size just measured from dm.
                case Orientation.Angle0_Vertical:
                    switch (this.alignment)
                    {
                        case TextAlignment.Left:
                            this.X = this.rectangle.Left ;
                            this.Y = rectangle.Top ;
                            break;
                        case TextAlignment.Center:
                            // sizeV.Width is the width of all columns side by side, so it is what
                            // gets centred across the rectangle.
                            this.X = this.rectangle.Left + (rectangle.Width - this.sizeV.Width) / 2 ;
                            this.Y = rectangle.Top ;
                            break;
                        case TextAlignment.Right:
                            this.X = this.rectangle.Left + (rectangle.Width - this.sizeV.Width) ;
                            this.Y = rectangle.Top ;
                            break;
                    }
                    break;
                    
                // At 90 degrees the columns advance downward, so the combined column extent
                // sizeV.Width is placed along the height.
                case Orientation.Angle90_Vertical:
                    switch (this.alignment)
                    {
                        case TextAlignment.Left:
                            this.X = this.rectangle.Right ;
                            this.Y = rectangle.Top ;
                            break;
                        case TextAlignment.Center:
                            this.X = this.rectangle.Right ;
                            this.Y = rectangle.Top + (rectangle.Height - this.sizeV.Width) / 2 ;
                            break;
                        case TextAlignment.Right:
                            this.X = this.rectangle.Right ;
                            this.Y = rectangle.Top + (rectangle.Height - this.sizeV.Width) ;
                            break;
                    }
                    break;
                    
                // At 180 degrees the columns advance leftward from Right, mirroring the
                // Angle0_Vertical case.
                case Orientation.Angle180_Vertical:
                    switch (this.alignment)
                    {
                        case TextAlignment.Left:
                            this.X = this.rectangle.Right;
                            this.Y = rectangle.Bottom;
                            break;
                        case TextAlignment.Center:
                            this.X = this.rectangle.Right - (rectangle.Width - this.sizeV.Width) / 2;
                            this.Y = rectangle.Bottom;
                            break;
                        case TextAlignment.Right:
                            this.X = this.rectangle.Right - (rectangle.Width - this.sizeV.Width);
                            this.Y = rectangle.Bottom ;
                            break;
                    }
                    
                    break;
                    

                // At 270 degrees the columns advance upward from Bottom, so the offset is
                // subtracted.
                case Orientation.Angle270_Vertical:
                    switch (this.alignment)
                    {
                        case TextAlignment.Left:
                            this.X = this.rectangle.Left;
                            this.Y = rectangle.Bottom ;
                            break;
                        case TextAlignment.Center:
                            this.X = this.rectangle.Left;
                            this.Y = rectangle.Bottom - (rectangle.Height - this.sizeV.Width) / 2 ;
                            break;
                        case TextAlignment.Right:
                            this.X = this.rectangle.Left ;
                            this.Y = rectangle.Bottom - (rectangle.Height - this.sizeV.Width) ;
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Same placement as MeasureAdjustPositionEPL, but measured with the EZPL tables and, for
        /// TrueType, with the same pixel-sized font DrawInternalTTFont uses, so the command start
        /// agrees with the preview.
        /// </summary>
        internal void MeasureAdjustPositionEZPL(string dm)
        {
            SizeF size = new SizeF();

            Font font;
            // Built-in fonts come from IBfonts below 250 dpi and from IBfonts300 at 250 dpi or
            // more.
            if ((this.FontType == FontSource.BuiltIn_Bitmap_Font))
            {
                if (PrintJob.Dpi < 250)
                {
                    font = IBfonts[(int)this.FontId];
                }
                else//300dpi
                {
                    font = IBfonts300[(int)this.FontId];
                }
            }
            else if (this.FontType == FontSource.TrueType_Font)
            {
            
                // FontIDs.Default selects the embedded font and any other id the family of Font.
                // Both use _FontHeightInPixel as last set by Draw or an earlier export, because
                // the EZPL export calls this method before it refreshes that value.
                if (this.FontId == FontIDs.Default)//"プリンタフォント０" 
                {
                    font = new Font(private_fonts.Families[0], this._FontHeightInPixel, System.Drawing.GraphicsUnit.Pixel);
                }
                else
                {
                    font = new Font(this.Font.FontFamily, this._FontHeightInPixel, System.Drawing.GraphicsUnit.Pixel);
                }
            }
            else
            {
                // Download types measure with a copy of Font at its own size and style.
                const float Ratio = 1; 
                float fsize = this.Font.Size * Ratio;
                font = new Font(this.Font.FontFamily, fsize, this.Font.Style);
            }
            StringFormat sf = new StringFormat(StringFormat.GenericTypographic);
            size = GraphicShape._graphics.MeasureString(dm, font, 32767, sf);

            // Only non-TrueType sizes are multiplied; a TrueType font here already has its pixel
            // height.
            if (this.FontType != FontSource.TrueType_Font)
            {
                size.Width *= this.FontWidth;
                size.Height *= this.FontHeight;
            }
            
            // The cases below follow the same rules as the EPL variant, one by one.
            switch (this.direction)
            {
                case Orientation.Angle0:
                    switch (this.alignment)
                    {
                        case TextAlignment.Left:
                            this.X = this.rectangle.Left;
                            this.Y = rectangle.Top;
                            if (this.X < 0) this.X = 0;
                            break;
                        case TextAlignment.Center:
                            // Example: Left 0, Width 100 and a text 140 wide give -20, which the
                            // next lines raise to 0.
                            this.X = this.rectangle.Left + (this.rectangle.Width - size.Width) / 2;
                            this.Y = rectangle.Top;
                            if (this.X < 0) this.X = 0;
                            break;
                        case TextAlignment.Right:
                            this.X = this.rectangle.Left + (this.rectangle.Width - size.Width);
                            this.Y = rectangle.Top;
                            if (this.X < 0) this.X = 0;
                            break;
                    }
                    
                    break;
                // At 90 degrees X stays on the right edge and only Y moves with alignment.
                case Orientation.Angle90:
                    switch (this.alignment)
                    {
                        case TextAlignment.Left:
                            this.X = this.rectangle.Right ;
                            this.Y = rectangle.Top;
                            break;
                        case TextAlignment.Center:
                            this.X = this.rectangle.Right ;
                            // Centre alignment splits the free height evenly; a negative free
                            // space moves Y above Top, and there is no floor for Y.
                            this.Y = rectangle.Top + (rectangle.Height - size.Width) / 2;
                            break;
                        case TextAlignment.Right:
                            this.X = this.rectangle.Right;
                            this.Y = rectangle.Top + (rectangle.Height - size.Width);
                            break;
                    }
                    break;

                // The 180-degree start is the bottom right corner, with the offset subtracted from
                // Right.
                case Orientation.Angle180:
                    switch (this.alignment)
                    {
                        case TextAlignment.Left:
                            this.X = this.rectangle.Right;
                            this.Y = rectangle.Bottom ;
                            if (this.X < 0) this.X = 0;
                            break;
                        case TextAlignment.Center:
                            // Example: Right 400, Width 300 and a text 100 wide give 400 - 100 =
                            // 300.
                            this.X = this.rectangle.Right - (rectangle.Width - size.Width) / 2 ;
                            this.Y = rectangle.Bottom ;
                            if (this.X < 0) this.X = 0;
                            break;
                        case TextAlignment.Right:
                            this.X = this.rectangle.Right - (rectangle.Width - size.Width) ;
                            this.Y = rectangle.Bottom ;
                            if (this.X < 0) this.X = 0;
                            break;
                    }
                    
                    break;
                // At 270 degrees the start stays on the left edge and Y moves up from Bottom.
                case Orientation.Angle270:
                    switch (this.alignment)
                    {
                        case TextAlignment.Left:
                            this.X = this.rectangle.Left;
                            this.Y = rectangle.Bottom ;
                            break;
                        case TextAlignment.Center:
                            this.X = this.rectangle.Left;
                            // Example: Bottom 250, Height 200 and a text 80 long give 250 - 120 =
                            // 130 for Right alignment.
                            this.Y = rectangle.Bottom - (rectangle.Height - size.Width) / 2;
                            break;
                        case TextAlignment.Right:
                            this.X = this.rectangle.Left;
                            this.Y = rectangle.Bottom - (rectangle.Height - size.Width) ;
                            break;
                    }
                    break;
                // Vertical cases use sizeV from the last draw of this element, not the size of dm.
                case Orientation.Angle0_Vertical:
                    switch (this.alignment)
                    {
                        case TextAlignment.Left:
                            this.X = this.rectangle.Left ;
                            this.Y = rectangle.Top ;
                            break;
                        case TextAlignment.Center:
                            this.X = this.rectangle.Left + (rectangle.Width - this.sizeV.Width) / 2 ;
                            this.Y = rectangle.Top ;
                            break;
                        case TextAlignment.Right:
                            this.X = this.rectangle.Left + (rectangle.Width - this.sizeV.Width) ;
                            this.Y = rectangle.Top ;
                            break;
                    }
                    break;
                    
                // Columns stack downward at 90 degrees, so their combined width is centred along
                // the height.
                case Orientation.Angle90_Vertical:
                    switch (this.alignment)
                    {
                        case TextAlignment.Left:
                            this.X = this.rectangle.Right ;
                            this.Y = rectangle.Top ;
                            break;
                        case TextAlignment.Center:
                            this.X = this.rectangle.Right ;
                            this.Y = rectangle.Top + (rectangle.Height - this.sizeV.Width) / 2 ;
                            break;
                        case TextAlignment.Right:
                            this.X = this.rectangle.Right ;
                            this.Y = rectangle.Top + (rectangle.Height - this.sizeV.Width) ;
                            break;
                    }
                    break;
                    
                // Mirrors the Angle0_Vertical case from the bottom right corner.
                case Orientation.Angle180_Vertical:
                    switch (this.alignment)
                    {
                        case TextAlignment.Left:
                            this.X = this.rectangle.Right;
                            this.Y = rectangle.Bottom;
                            break;
                        case TextAlignment.Center:
                            this.X = this.rectangle.Right - (rectangle.Width - this.sizeV.Width) / 2;
                            this.Y = rectangle.Bottom;
                            break;
                        case TextAlignment.Right:
                            this.X = this.rectangle.Right - (rectangle.Width - this.sizeV.Width);
                            this.Y = rectangle.Bottom ;
                            break;
                    }
                    
                    break;
                    

                // Columns stack upward at 270 degrees, so the offset is taken from Bottom.
                case Orientation.Angle270_Vertical:
                    switch (this.alignment)
                    {
                        case TextAlignment.Left:
                            this.X = this.rectangle.Left;
                            this.Y = rectangle.Bottom ;
                            break;
                        case TextAlignment.Center:
                            this.X = this.rectangle.Left;
                            this.Y = rectangle.Bottom - (rectangle.Height - this.sizeV.Width) / 2 ;
                            break;
                        case TextAlignment.Right:
                            this.X = this.rectangle.Left ;
                            this.Y = rectangle.Bottom - (rectangle.Height - this.sizeV.Width) ;
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Picks the bitmap preview by printer language, so the preview uses the same font tables
        /// as the matching MeasureAdjustPosition variant.
        /// </summary>
        internal void DrawInternalBMPFont(Graphics g)
        {
            if (PrintJob.printerLanguage == PrinterLanguage.EPL)
            {
                DrawInternalBMPFontEPL(g);
            }
            else
            {
                DrawInternalBMPFontEZPL(g);
            }

        }


        /// <summary>
        /// Previews a bitmap-font element for EPL. It measures the text, derives the column and
        /// line pitch, fixes the rectangle and line advance, then draws the whole string or one
        /// character per transform for vertical orientations.
        /// </summary>
        internal void DrawInternalBMPFontEPL(Graphics g)
        {
            GraphicsState gs;

            // Brush in the element color, disposed at the end. A font taken from the tables is a
            // shared static and is not disposed here.
            SolidBrush sb = new SolidBrush(this.qColor);
            Font font;
            float yDistance;

            // FontId indexes a 27-entry table, so it has to lie between 0 and 26.
            if ((this.FontType == FontSource.BuiltIn_Bitmap_Font))
            {
                if (PrintJob.Dpi < 250)
                {
                    font = IBfontsEPL[(int)this.FontId];
                }
                else//300dpi
                {
                    font = IBfonts300EPL[(int)this.FontId];
                }
                
            }
            else
            {
                const float Ratio = 1; 
                float fsize = this.Font.Size * Ratio;
                font = new Font(this.Font.FontFamily, fsize, this.Font.Style);
            }
            StringFormat sf = new StringFormat(StringFormat.GenericTypographic);
            // size is the whole text magnified by the zoom factors; the horizontal orientations
            // build the rectangle from it.
            this.size = g.MeasureString(this.DispData, font, 32767, sf);
            this.size.Width *= this.FontWidth;
            this.size.Height *= this.FontHeight;
                       
            //文字間隔大きさ算計、文字先頭の幅、変数
            SizeF pitch = g.MeasureString("H", font, 32767, sf);
            // The line pitch is the font's line spacing. The width measured for "H" is replaced
            // below by the widest single character.
            pitch.Height = font.Height;

            // Starting at 1 keeps the character pitch above zero even when no character is
            // measured, as with text made only of line breaks.
            this.sizeV.Width = 1;
            float textsizeH = 0;
            int yCount = 0;
            int xCount = 0;
            int tempStrLen = 0;

            //複数行用文字列の大きさ算計
            for (int i = 0; i < this.DispData.Length; i++)
            {
                // One pass over the text: yCount counts line breaks, tempStrLen counts the
                // characters of the current line, xCount keeps the longest line so far and
                // sizeV.Width the widest character. For "AB\nCDE" it ends with yCount 1, xCount 2
                // and tempStrLen 3.
                if (this.DispData[i] == '\n')
                {
                    yCount++;
                    if (tempStrLen>xCount)
                        xCount = tempStrLen;
                    tempStrLen = 0;
                }
                else
                {
                    // Each character is measured alone, and only the widest one is kept, so every
                    // character in a column gets the same pitch.
                    textsizeH = g.MeasureString(this.DispData[i].ToString(), font, 32767, sf).Width;
                    if (textsizeH > this.sizeV.Width)
                    {
                        this.sizeV.Width = textsizeH;
                    }
                    tempStrLen++;
                }
            }
            // The last line has no break after it, so it is compared here; for "AB\nCDE" xCount
            // becomes 3.
            if (tempStrLen > xCount)
                xCount = tempStrLen;
            // Line count is breaks plus one: 2 for "AB\nCDE".
            int textLineCount = yCount + 1;//行数
            
            // Example: widest character 20, FontWidth 2, font.Height 30 and FontHeight 1 give a
            // column pitch of 40 and a line pitch of 30.
            pitch.Width = this.sizeV.Width * this.FontWidth;
            pitch.Height *= this.FontHeight;

            int tempX;
            int tempY;
            tempX = this._XInPixel;
            tempY = this._YInPixel;

            // yDistance is the step between characters down a column. With the numbers above and
            // "AB\nCDE", sizeV becomes 2 columns × 40 = 80 wide and 3 characters × 30 = 90 high.
            yDistance = pitch.Height;
            this.sizeV.Width = pitch.Width * textLineCount;
            this.sizeV.Height = yDistance * xCount;

            Pen p;

            //文字送り方向
            if (this.justcreated == true)
            {
                // After a property change the rectangle is first built around the current X and Y,
                // and advX/advY are fixed for this direction. The export methods reuse this
                // advance to place each command line.
                switch (this.Direction)
                {
                    // Horizontal text: the next line starts one line pitch lower. At 90 degrees it
                    // is one pitch to the left, at 180 one pitch up, at 270 one pitch to the
                    // right.
                    case Orientation.Angle0:
                        this.SetRectangle(this.X, this.Y, this.size.Width, this.size.Height);
                        this.justcreated = false;
                        advX = 0;
                        advY = (int)pitch.Height;
                        break;
                    // Rotated 90 degrees the glyphs extend left of X, so the rectangle starts at X
                    // minus the text height and swaps width and height.
                    case Orientation.Angle90:
                        this.SetRectangle(this.X - this.size.Height, this.Y, this.size.Height, this.size.Width);
                        this.justcreated = false;
                        advX = -(int)pitch.Height;
                        advY = 0;
                        break;
                    // Upside down the text occupies the area to the left of and above the start
                    // point.
                    case Orientation.Angle180:
                        this.SetRectangle(this.X - this.size.Width, this.Y - this.size.Height, this.size.Width, this.size.Height);
                        this.justcreated = false;
                        advX = 0;
                        advY = -(int)pitch.Height;
                        break;
                    // Rotated 270 degrees the text rises from Y, so the rectangle starts at Y
                    // minus the text length.
                    case Orientation.Angle270:
                        this.SetRectangle(this.X, this.Y - this.size.Width, this.size.Height, this.size.Width);
                        this.justcreated = false;
                        advX = (int)pitch.Height;
                        advY = 0;
                        break;
                    // Vertical orientations advance by the column pitch: right for 0, down for 90,
                    // left for 180 and up for 270.
                    case Orientation.Angle0_Vertical:
                        this.SetRectangle(this.X, this.Y, this.sizeV.Width, this.sizeV.Height);
                        this.justcreated = false;
                        advX = (int)pitch.Width;
                        advY = 0;
                        break;
                    // The column block is turned, so its height becomes the rectangle width and it
                    // lies to the left of X.
                    case Orientation.Angle90_Vertical:
                        this.SetRectangle(this.X - this.sizeV.Height, this.Y, this.sizeV.Height, this.sizeV.Width);
                        this.justcreated = false;
                        advX = 0;
                        advY = (int)pitch.Width;
                        break;
                    case Orientation.Angle180_Vertical:
                        this.SetRectangle(this.X - this.sizeV.Width, this.Y - this.sizeV.Height, this.sizeV.Width, this.sizeV.Height);
                        this.justcreated = false;
                        advX = -(int)pitch.Width;
                        advY = 0;
                        break;
                    case Orientation.Angle270_Vertical:
                        this.SetRectangle(this.X, this.Y - this.sizeV.Width, this.sizeV.Height, this.sizeV.Width);
                        this.justcreated = false;
                        advX = 0;
                        advY = -(int)pitch.Width;
                        break;
                }
                //位置合わせの設定
                this.AdjustPosition2AlignPoint();
                // The rectangle is built a second time so it follows whatever X and Y
                // AdjustPosition2AlignPoint leaves; advX and advY keep the values set just above.
                switch (this.Direction)
                {
                    case Orientation.Angle0:
                        this.SetRectangle(this.X, this.Y, this.size.Width, this.size.Height);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle90:
                        this.SetRectangle(this.X - this.size.Height, this.Y, this.size.Height, this.size.Width);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle180:
                        this.SetRectangle(this.X - this.size.Width, this.Y - this.size.Height, this.size.Width, this.size.Height);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle270:
                        this.SetRectangle(this.X, this.Y - this.size.Width, this.size.Height, this.size.Width);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle0_Vertical:
                        this.SetRectangle(this.X, this.Y, this.sizeV.Width, this.sizeV.Height);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle90_Vertical:
                        this.SetRectangle(this.X - this.sizeV.Height, this.Y, this.sizeV.Height, this.sizeV.Width);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle180_Vertical:
                        this.SetRectangle(this.X - this.sizeV.Width, this.Y - this.sizeV.Height, this.sizeV.Width, this.sizeV.Height);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle270_Vertical:
                        this.SetRectangle(this.X, this.Y - this.sizeV.Width, this.sizeV.Height, this.sizeV.Width);
                        this.justcreated = false;
                        break;
                }
                
            }
            else
            {
                // Without a property change only AdjustPosition runs, and advX and advY keep the
                // values from the last draw that had justcreated set.
                this.AdjustPosition();
                switch (this.Direction)
                {
                    case Orientation.Angle0:
                        this.SetRectangle(this.X, this.Y, this.size.Width, this.size.Height);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle90:
                        this.SetRectangle(this.X - this.size.Height, this.Y, this.size.Height, this.size.Width);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle180:
                        this.SetRectangle(this.X - this.size.Width, this.Y - this.size.Height, this.size.Width, this.size.Height);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle270:
                        this.SetRectangle(this.X, this.Y - this.size.Width, this.size.Height, this.size.Width);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle0_Vertical:
                        this.SetRectangle(this.X, this.Y, this.sizeV.Width, this.sizeV.Height);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle90_Vertical:
                        this.SetRectangle(this.X - this.sizeV.Height, this.Y, this.sizeV.Height, this.sizeV.Width);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle180_Vertical:
                        this.SetRectangle(this.X - this.sizeV.Width, this.Y - this.sizeV.Height, this.sizeV.Width, this.sizeV.Height);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle270_Vertical:
                        this.SetRectangle(this.X, this.Y - this.sizeV.Width, this.sizeV.Height, this.sizeV.Width);
                        this.justcreated = false;
                        break;
                }
                
            }
            p = new Pen(this.qColor, 2);
            // The saved state lets each branch undo its transforms; the final Restore returns g to
            // the state it had on entry.
            gs = g.Save();
            switch (this.Direction)
            {
                case Orientation.Angle0:
                    // Translate, then rotate, then scale: the scale acts in the text's own axes,
                    // so FontWidth stretches along the writing direction whatever the rotation.
                    g.TranslateTransform(this._XInPixel, this._YInPixel);
                    g.ScaleTransform(FontWidth, FontHeight);
                    g.DrawString(this.DispData, font, sb, 0.0f, 0.0f, sf);
                    break;
                case Orientation.Angle90:
                    g.TranslateTransform(this._XInPixel, this._YInPixel);
                    // Rotating after the translation turns the text about its start point, not
                    // about the page origin.
                    g.RotateTransform(90f);
                    g.ScaleTransform(FontWidth, FontHeight);
                    g.DrawString(this.DispData, font, sb, 0.0f, 0.0f, sf);
                    break;
                case Orientation.Angle180:
                    g.TranslateTransform(this._XInPixel, this._YInPixel);
                    g.RotateTransform(180f);
                    g.ScaleTransform(FontWidth, FontHeight);
                    g.DrawString(this.DispData, font, sb, 0.0f, 0.0f, sf);
                    break;
                case Orientation.Angle270:
                    g.TranslateTransform(this._XInPixel, this._YInPixel);
                    g.RotateTransform(270f);
                    g.ScaleTransform(FontWidth, FontHeight);
                    g.DrawString(this.DispData, font, sb, 0.0f, 0.0f, sf);
                    break;

                // Vertical text is drawn character by character. xCount is reused as the column
                // index and yCount as the position within the column; both start at 0 here.
                case Orientation.Angle0_Vertical:
                    tempX = this._XInPixel;
                    tempY = this._YInPixel;

                    xCount = 0;
                    yCount = 0;
                    //複数行数判断
                    for (int i2 = 0; i2 < DispData.Length; i2++)
                    {
                        if (this.DispData[i2] == '\n')
                        {
                            xCount++;
                            yCount = 0;
                        }
                        else
                        {
                            // Example with advX 40 and yDistance 30 from start (10, 20): "AB\nC"
                            // puts A at (10, 20), B at (10, 50) and C at (50, 20).
                            g.TranslateTransform(tempX + xCount * advX, tempY + xCount * advY + yDistance * yCount);
                            g.ScaleTransform(FontWidth, FontHeight);
                            g.DrawString(this.DispData[i2].ToString(), font, sb, 0.0f, 0.0f, sf);
                            // Restore undoes this character's transform and ends that saved state,
                            // so a new Save gives the next character the untransformed state
                            // again.
                            g.Restore(gs);
                            gs = g.Save();

                            yCount++;
                        }
                    }
                    break;

                case Orientation.Angle90_Vertical:
                    tempX = this._XInPixel;
                    tempY = this._YInPixel;

                    xCount = 0;
                    yCount = 0;
                    //複数行数判断
                    for (int j = 0; j < DispData.Length; j++)
                    {
                        if (this.DispData[j] == '\n')
                        {
                            xCount++;
                            yCount = 0;
                        }
                        else
                        {
                            // At 90 degrees the characters of a column step left by yDistance
                            // while the columns step down by advY.
                            g.TranslateTransform(tempX + xCount * advX - yDistance * yCount, tempY + xCount * advY);
                            g.RotateTransform(90f);
                            g.ScaleTransform(FontWidth, FontHeight);
                            g.DrawString(this.DispData[j].ToString(), font, sb, 0.0f, 0.0f, sf);
                            g.Restore(gs);
                            gs = g.Save();
                            yCount++;
                        }
                    }
                    break;

                case Orientation.Angle180_Vertical:
                    tempX = this._XInPixel;
                    tempY = this._YInPixel;

                    xCount = 0;
                    yCount = 0;
                    //複数行数判断
                    for (int k = 0; k < DispData.Length; k++)
                    {
                        if (this.DispData[k] == '\n')
                        {
                            xCount++;
                            yCount = 0;
                        }
                        else
                        {
                            // At 180 degrees the characters step up, and the columns step left
                            // because advX is negative here.
                            g.TranslateTransform(tempX + xCount * advX, tempY + xCount * advY - yDistance * yCount);
                            g.RotateTransform(180f);
                            g.ScaleTransform(FontWidth, FontHeight);
                            g.DrawString(this.DispData[k].ToString(), font, sb, 0.0f, 0.0f, sf);
                            g.Restore(gs);
                            gs = g.Save();
                            yCount++;
                        }
                    }
                    break;

                case Orientation.Angle270_Vertical:
                    tempX = this._XInPixel;
                    tempY = this._YInPixel;

                    xCount = 0;
                    yCount = 0;
                    //複数行数判断
                    for (int s = 0; s < DispData.Length; s++)
                    {
                        if (this.DispData[s] == '\n')
                        {
                            xCount++;
                            yCount = 0;
                        }
                        else
                        {
                            // At 270 degrees the characters step right, and the columns step up
                            // because advY is negative here.
                            g.TranslateTransform(tempX + xCount * advX + yDistance * yCount, tempY + xCount * advY);
                            g.RotateTransform(270f);
                            g.ScaleTransform(FontWidth, FontHeight);
                            g.DrawString(this.DispData[s].ToString(), font, sb, 0.0f, 0.0f, sf);
                            g.Restore(gs);
                            gs = g.Save();
                            yCount++;
                        }
                    }
                    break;
            }

            // Restores the last saved state, removing the transform left by the chosen branch.
            g.Restore(gs);
            p.Dispose();

            sb.Dispose();
        }
        /// <summary>
        /// Same preview as DrawInternalBMPFontEPL, using the EZPL tables IBfonts and IBfonts300
        /// instead of the EPL ones.
        /// </summary>
        internal void DrawInternalBMPFontEZPL(Graphics g)
        {
            GraphicsState gs;

            SolidBrush sb = new SolidBrush(this.qColor);
            Font font;
            float yDistance;

            // Only built-in bitmap fonts use the tables; any other type draws with a copy of Font.
            if ((this.FontType == FontSource.BuiltIn_Bitmap_Font))
            {
                if (PrintJob.Dpi < 250)
                {
                    font = IBfonts[(int)this.FontId];
                }
                else//300dpi
                {
                    font = IBfonts300[(int)this.FontId];
                }
                
            }
            else
            {
                const float Ratio = 1; 
                float fsize = this.Font.Size * Ratio;
                font = new Font(this.Font.FontFamily, fsize, this.Font.Style);
            }
            StringFormat sf = new StringFormat(StringFormat.GenericTypographic);
            // The whole text is measured unwrapped and then magnified by the zoom factors, as in
            // the EPL variant.
            this.size = g.MeasureString(this.DispData, font, 32767, sf);
            this.size.Width *= this.FontWidth;
            this.size.Height *= this.FontHeight;

           
            //文字間隔大きさ算計、文字先頭の幅、変数
            SizeF pitch = g.MeasureString("H", font, 32767, sf);
            // Line spacing of the preview font sets the line pitch; the "H" width is only a
            // placeholder until the loop below.
            pitch.Height = font.Height;

            // The character pitch starts at 1 so it stays positive when no character is measured.
            this.sizeV.Width = 1;
            float textsizeH = 0;
            int yCount = 0;
            int xCount = 0;
            int tempStrLen = 0;

            //複数行用文字列の大きさ算計
            for (int i = 0; i < this.DispData.Length; i++)
            {
                // A line break ends a line: the break is counted and the line's character count is
                // kept if it is the longest so far.
                if (this.DispData[i] == '\n')
                {
                    yCount++;
                    if (tempStrLen>xCount)
                        xCount = tempStrLen;
                    tempStrLen = 0;
                }
                else
                {
                    textsizeH = g.MeasureString(this.DispData[i].ToString(), font, 32767, sf).Width;
                    if (textsizeH > this.sizeV.Width)
                    {
                        this.sizeV.Width = textsizeH;
                    }
                    tempStrLen++;
                }
            }
            // The final line is checked after the loop because it has no closing break.
            if (tempStrLen > xCount)
                xCount = tempStrLen;
            int textLineCount = yCount + 1;//行数
            
            // Column pitch is the widest character magnified by FontWidth; line pitch is the font
            // line spacing magnified by FontHeight.
            pitch.Width = this.sizeV.Width * this.FontWidth;
            pitch.Height *= this.FontHeight;

            int tempX;
            int tempY;
            tempX = this._XInPixel;
            tempY = this._YInPixel;

            yDistance = pitch.Height;
            // The column block is as wide as all lines side by side and as tall as the longest
            // line: 3 lines at pitch 20 and a longest line of 5 at 30 give 60 by 150.
            this.sizeV.Width = pitch.Width * textLineCount;
            this.sizeV.Height = yDistance * xCount;

            Pen p;

            //文字送り方向
            if (this.justcreated == true)
            {
                // Same rectangle and advance rules as the EPL variant; advX and advY are set only
                // on this branch.
                switch (this.Direction)
                {
                    case Orientation.Angle0:
                        this.SetRectangle(this.X, this.Y, this.size.Width, this.size.Height);
                        this.justcreated = false;
                        advX = 0;
                        advY = (int)pitch.Height;
                        break;
                    case Orientation.Angle90:
                        this.SetRectangle(this.X - this.size.Height, this.Y, this.size.Height, this.size.Width);
                        this.justcreated = false;
                        advX = -(int)pitch.Height;
                        advY = 0;
                        break;
                    case Orientation.Angle180:
                        this.SetRectangle(this.X - this.size.Width, this.Y - this.size.Height, this.size.Width, this.size.Height);
                        this.justcreated = false;
                        advX = 0;
                        advY = -(int)pitch.Height;
                        break;
                    case Orientation.Angle270:
                        this.SetRectangle(this.X, this.Y - this.size.Width, this.size.Height, this.size.Width);
                        this.justcreated = false;
                        advX = (int)pitch.Height;
                        advY = 0;
                        break;
                    // Columns of vertical text step right by one column pitch.
                    case Orientation.Angle0_Vertical:
                        this.SetRectangle(this.X, this.Y, this.sizeV.Width, this.sizeV.Height);
                        this.justcreated = false;
                        advX = (int)pitch.Width;
                        advY = 0;
                        break;
                    case Orientation.Angle90_Vertical:
                        this.SetRectangle(this.X - this.sizeV.Height, this.Y, this.sizeV.Height, this.sizeV.Width);
                        this.justcreated = false;
                        advX = 0;
                        advY = (int)pitch.Width;
                        break;
                    case Orientation.Angle180_Vertical:
                        this.SetRectangle(this.X - this.sizeV.Width, this.Y - this.sizeV.Height, this.sizeV.Width, this.sizeV.Height);
                        this.justcreated = false;
                        advX = -(int)pitch.Width;
                        advY = 0;
                        break;
                    case Orientation.Angle270_Vertical:
                        this.SetRectangle(this.X, this.Y - this.sizeV.Width, this.sizeV.Height, this.sizeV.Width);
                        this.justcreated = false;
                        advX = 0;
                        advY = -(int)pitch.Width;
                        break;
                }
                //位置合わせの設定
                this.AdjustPosition2AlignPoint();
                // Built again after AdjustPosition2AlignPoint so the rectangle follows the aligned
                // point.
                switch (this.Direction)
                {
                    case Orientation.Angle0:
                        this.SetRectangle(this.X, this.Y, this.size.Width, this.size.Height);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle90:
                        this.SetRectangle(this.X - this.size.Height, this.Y, this.size.Height, this.size.Width);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle180:
                        this.SetRectangle(this.X - this.size.Width, this.Y - this.size.Height, this.size.Width, this.size.Height);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle270:
                        this.SetRectangle(this.X, this.Y - this.size.Width, this.size.Height, this.size.Width);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle0_Vertical:
                        this.SetRectangle(this.X, this.Y, this.sizeV.Width, this.sizeV.Height);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle90_Vertical:
                        this.SetRectangle(this.X - this.sizeV.Height, this.Y, this.sizeV.Height, this.sizeV.Width);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle180_Vertical:
                        this.SetRectangle(this.X - this.sizeV.Width, this.Y - this.sizeV.Height, this.sizeV.Width, this.sizeV.Height);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle270_Vertical:
                        this.SetRectangle(this.X, this.Y - this.sizeV.Width, this.sizeV.Height, this.sizeV.Width);
                        this.justcreated = false;
                        break;
                }
                
            }
            else
            {
                // advX and advY are not touched here; they keep the values from the last draw with
                // justcreated set.
                this.AdjustPosition();
                switch (this.Direction)
                {
                    case Orientation.Angle0:
                        this.SetRectangle(this.X, this.Y, this.size.Width, this.size.Height);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle90:
                        this.SetRectangle(this.X - this.size.Height, this.Y, this.size.Height, this.size.Width);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle180:
                        this.SetRectangle(this.X - this.size.Width, this.Y - this.size.Height, this.size.Width, this.size.Height);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle270:
                        this.SetRectangle(this.X, this.Y - this.size.Width, this.size.Height, this.size.Width);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle0_Vertical:
                        this.SetRectangle(this.X, this.Y, this.sizeV.Width, this.sizeV.Height);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle90_Vertical:
                        this.SetRectangle(this.X - this.sizeV.Height, this.Y, this.sizeV.Height, this.sizeV.Width);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle180_Vertical:
                        this.SetRectangle(this.X - this.sizeV.Width, this.Y - this.sizeV.Height, this.sizeV.Width, this.sizeV.Height);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle270_Vertical:
                        this.SetRectangle(this.X, this.Y - this.sizeV.Width, this.sizeV.Height, this.sizeV.Width);
                        this.justcreated = false;
                        break;
                }
                
            }
            p = new Pen(this.qColor, 2);
            // Saved so each branch, and each character in the vertical ones, can return to the
            // untransformed state.
            gs = g.Save();
            switch (this.Direction)
            {
                case Orientation.Angle0:
                    g.TranslateTransform(this._XInPixel, this._YInPixel);
                    // Scaling by the zoom factors draws the preview font magnified the way the
                    // printer magnifies a bitmap font.
                    g.ScaleTransform(FontWidth, FontHeight);
                    g.DrawString(this.DispData, font, sb, 0.0f, 0.0f, sf);
                    break;
                case Orientation.Angle90:
                    g.TranslateTransform(this._XInPixel, this._YInPixel);
                    g.RotateTransform(90f);
                    g.ScaleTransform(FontWidth, FontHeight);
                    g.DrawString(this.DispData, font, sb, 0.0f, 0.0f, sf);
                    break;
                case Orientation.Angle180:
                    g.TranslateTransform(this._XInPixel, this._YInPixel);
                    g.RotateTransform(180f);
                    g.ScaleTransform(FontWidth, FontHeight);
                    g.DrawString(this.DispData, font, sb, 0.0f, 0.0f, sf);
                    break;
                case Orientation.Angle270:
                    g.TranslateTransform(this._XInPixel, this._YInPixel);
                    g.RotateTransform(270f);
                    g.ScaleTransform(FontWidth, FontHeight);
                    g.DrawString(this.DispData, font, sb, 0.0f, 0.0f, sf);
                    break;

                // Characters are drawn one by one, down each column, with a new column after every
                // line break.
                case Orientation.Angle0_Vertical:
                    tempX = this._XInPixel;
                    tempY = this._YInPixel;

                    xCount = 0;
                    yCount = 0;
                    //複数行数判断
                    for (int i2 = 0; i2 < DispData.Length; i2++)
                    {
                        if (this.DispData[i2] == '\n')
                        {
                            xCount++;
                            yCount = 0;
                        }
                        else
                        {
                            // Column offset comes from advX/advY and the position inside the
                            // column from yDistance times the character index.
                            g.TranslateTransform(tempX + xCount * advX, tempY + xCount * advY + yDistance * yCount);
                            g.ScaleTransform(FontWidth, FontHeight);
                            g.DrawString(this.DispData[i2].ToString(), font, sb, 0.0f, 0.0f, sf);
                            g.Restore(gs);
                            // A fresh Save is needed because Restore has ended the previous saved
                            // state.
                            gs = g.Save();

                            yCount++;
                        }
                    }
                    break;

                case Orientation.Angle90_Vertical:
                    tempX = this._XInPixel;
                    tempY = this._YInPixel;

                    xCount = 0;
                    yCount = 0;
                    //複数行数判断
                    for (int j = 0; j < DispData.Length; j++)
                    {
                        if (this.DispData[j] == '\n')
                        {
                            xCount++;
                            yCount = 0;
                        }
                        else
                        {
                            // Characters step left, columns step down, matching the 90-degree
                            // rectangle built above.
                            g.TranslateTransform(tempX + xCount * advX - yDistance * yCount, tempY + xCount * advY);
                            g.RotateTransform(90f);
                            g.ScaleTransform(FontWidth, FontHeight);
                            g.DrawString(this.DispData[j].ToString(), font, sb, 0.0f, 0.0f, sf);
                            g.Restore(gs);
                            gs = g.Save();
                            yCount++;
                        }
                    }
                    break;

                case Orientation.Angle180_Vertical:
                    tempX = this._XInPixel;
                    tempY = this._YInPixel;

                    xCount = 0;
                    yCount = 0;
                    //複数行数判断
                    for (int k = 0; k < DispData.Length; k++)
                    {
                        if (this.DispData[k] == '\n')
                        {
                            xCount++;
                            yCount = 0;
                        }
                        else
                        {
                            // Characters step up, columns step left by the negative advX.
                            g.TranslateTransform(tempX + xCount * advX, tempY + xCount * advY - yDistance * yCount);
                            g.RotateTransform(180f);
                            g.ScaleTransform(FontWidth, FontHeight);
                            g.DrawString(this.DispData[k].ToString(), font, sb, 0.0f, 0.0f, sf);
                            g.Restore(gs);
                            gs = g.Save();
                            yCount++;
                        }
                    }
                    break;

                case Orientation.Angle270_Vertical:
                    tempX = this._XInPixel;
                    tempY = this._YInPixel;

                    xCount = 0;
                    yCount = 0;
                    //複数行数判断
                    for (int s = 0; s < DispData.Length; s++)
                    {
                        if (this.DispData[s] == '\n')
                        {
                            xCount++;
                            yCount = 0;
                        }
                        else
                        {
                            // Characters step right, columns step up by the negative advY.
                            g.TranslateTransform(tempX + xCount * advX + yDistance * yCount, tempY + xCount * advY);
                            g.RotateTransform(270f);
                            g.ScaleTransform(FontWidth, FontHeight);
                            g.DrawString(this.DispData[s].ToString(), font, sb, 0.0f, 0.0f, sf);
                            g.Restore(gs);
                            gs = g.Save();
                            yCount++;
                        }
                    }
                    break;
            }

            // Restores the last saved state so no transform stays on g.
            g.Restore(gs);
            p.Dispose();

            sb.Dispose();
        }

        /// <summary>
        /// Previews a TrueType element. The font is built at _FontHeightInPixel, and only widths
        /// are stretched, by FontWidth / FontHeight, so the preview matches the dot sizes the EZPL
        /// export writes.
        /// </summary>
        internal void DrawInternalTTFont(Graphics g)
        {

            // Brush in the element color, disposed near the end.
            SolidBrush sb = new SolidBrush(this.qColor);
            StringFormat sf = new StringFormat(StringFormat.GenericTypographic);

            Font font;
            // Draw calls this only for TrueType; the else branch below copies Font for any other
            // type.
            if (this.FontType == FontSource.TrueType_Font)
            {
                // FontIDs.Default uses the embedded font, any other id the family of Font, both at
                // the pixel height computed by Draw.
                if (this.FontId == FontIDs.Default)//プリンタフォント０ 
                {
                    font = new Font(private_fonts.Families[0], this._FontHeightInPixel, System.Drawing.GraphicsUnit.Pixel);
                }
                else
                {
                    font = new Font(this.Font.FontFamily, this._FontHeightInPixel, System.Drawing.GraphicsUnit.Pixel);
                }
            }
            else
            {
                const float Ratio = 1; 
                float fsize = this.Font.Size * Ratio;
                font = new Font(this.Font.FontFamily, fsize, this.Font.Style);
            }


            //文字列大きさ算計
            this.size = g.MeasureString(this.DispData, font, 32767, sf);
            //文字間隔大きさ算計、文字先頭横の幅、変数
            SizeF pitch = g.MeasureString("H", font, 32767, sf);
            // Line spacing of the pixel-sized font is the line pitch; unlike the bitmap path it is
            // not multiplied, since the font already has its printed height.
            pitch.Height = font.Height;
            // Here xCount counts line breaks and yCount holds the longest line, the reverse of the
            // bitmap methods.
            int xCount = 0;//横
            int yCount = 0;//縦
            this.sizeV.Width = 1;
            float textHsize;
            int tempStrLen = 0;

            //複数行用文字列の大きさ算計
            for (int i = 0; i < DispData.Length; i++)
            {
                // For "AB\nCDE" the loop ends with xCount 1, yCount 2 and tempStrLen 3; the check
                // after the loop raises yCount to 3.
                if (this.DispData[i] == '\n')
                {
                    xCount++;
                    if (tempStrLen>yCount)
                        yCount = tempStrLen;
                    tempStrLen = 0;
                }
                else
                {
                    textHsize = g.MeasureString(this.DispData[i].ToString(), font, 32767, sf).Width;
                    if (textHsize > this.sizeV.Width)
                    {
                        this.sizeV.Width = textHsize;
                    }
                    tempStrLen++;
                }
            }
            // Breaks plus one gives the number of lines, 2 in the example.
            int textLineCount = xCount + 1;
            if (tempStrLen > yCount)
                yCount = tempStrLen;
            // The column pitch is the widest character before any stretch; the stretch is applied
            // a few lines below.
            pitch.Width = this.sizeV.Width;

            int tempX = 0;
            int tempY = 0;

            // yDistance steps from one character to the next down a column.
            float yDistance = pitch.Height;
            this.sizeV.Width = pitch.Width * textLineCount;
            this.sizeV.Height = yDistance * yCount;

            //文字列の大きさ算計
            this.size.Width = this.size.Width * this.FontWidth / this.FontHeight;
            // TrueType width stretch: FontWidth 16 and FontHeight 32 halve every width, so a
            // string 200 pixels wide is laid out 100 wide; heights stay as measured.
            this.sizeV.Width = this.sizeV.Width * this.FontWidth / this.FontHeight;
            // The column pitch gets the same stretch, so vertical columns sit as close as the
            // stretched glyphs.
            pitch.Width = pitch.Width * this.FontWidth / this.FontHeight;

            //文字送り方向
            if (this.justcreated == true)
            {
                // As in the bitmap paths, the first draw after a property change builds the
                // rectangle around X and Y and fixes the line advance.
                switch (this.Direction)
                {
                    case Orientation.Angle0:
                        this.SetRectangle(this.X, this.Y, this.size.Width, this.size.Height);
                        this.justcreated = false;
                        advX = 0;
                        advY = (int)pitch.Height;
                        break;
                    case Orientation.Angle90:
                        this.SetRectangle(this.X - this.size.Height, this.Y, this.size.Height, this.size.Width);
                        this.justcreated = false;
                        advX = -(int)pitch.Height;
                        advY = 0;
                        break;
                    case Orientation.Angle180:
                        this.SetRectangle(this.X - this.size.Width, this.Y - this.size.Height, this.size.Width, this.size.Height);
                        this.justcreated = false;
                        advX = 0;
                        advY = -(int)pitch.Height;
                        break;
                    case Orientation.Angle270:
                        this.SetRectangle(this.X, this.Y - this.size.Width, this.size.Height, this.size.Width);
                        this.justcreated = false;
                        advX = (int)pitch.Height;
                        advY = 0;
                        break;
                    case Orientation.Angle0_Vertical:
                        this.SetRectangle(this.X, this.Y, this.sizeV.Width, this.sizeV.Height);
                        this.justcreated = false;
                        advX = (int)pitch.Width;
                        advY = 0;
                        break;
                    case Orientation.Angle90_Vertical:
                        this.SetRectangle(this.X - this.sizeV.Height, this.Y, this.sizeV.Height, this.sizeV.Width);
                        this.justcreated = false;
                        advX = 0;
                        advY = (int)pitch.Width;
                        break;
                    case Orientation.Angle180_Vertical:
                        this.SetRectangle(this.X - this.sizeV.Width, this.Y - this.sizeV.Height, this.sizeV.Width, this.sizeV.Height);
                        this.justcreated = false;
                        advX = -(int)pitch.Width;
                        advY = 0;
                        break;
                    case Orientation.Angle270_Vertical:
                        this.SetRectangle(this.X, this.Y - this.sizeV.Width, this.sizeV.Height, this.sizeV.Width);
                        this.justcreated = false;
                        advX = 0;
                        advY = -(int)pitch.Width;
                        break;
                }
                //位置合わせの設定
                this.AdjustPosition2AlignPoint();
                // Rebuilt after AdjustPosition2AlignPoint with the stretched sizes, so the
                // rectangle follows the aligned point.
                switch (this.Direction)
                {
                    case Orientation.Angle0:
                        this.SetRectangle(this.X, this.Y, this.size.Width, this.size.Height);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle90:
                        SetRectangle(this.X - this.size.Height, this.Y, this.size.Height, this.size.Width);
                        justcreated = false;
                        break;
                    case Orientation.Angle180:
                        SetRectangle(this.X - this.size.Width, this.Y - this.size.Height, this.size.Width, this.size.Height);
                        justcreated = false;
                        break;
                    case Orientation.Angle270:
                        SetRectangle(this.X, this.Y - this.size.Width, this.size.Height, this.size.Width);
                        justcreated = false;
                        break;
                    case Orientation.Angle0_Vertical:
                        this.SetRectangle(this.X, this.Y, this.sizeV.Width, this.sizeV.Height);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle90_Vertical:
                        this.SetRectangle(this.X - this.sizeV.Height, this.Y, this.sizeV.Height, this.sizeV.Width);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle180_Vertical:
                        this.SetRectangle(this.X - this.sizeV.Width, this.Y - this.sizeV.Height, this.sizeV.Width, this.sizeV.Height);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle270_Vertical:
                        this.SetRectangle(this.X, this.Y - this.sizeV.Width, this.sizeV.Height, this.sizeV.Width);
                        this.justcreated = false;
                        break;
                }
            }
            else
            {
                // Later draws align through AdjustPosition and keep the advance from the last draw
                // with justcreated set.
                this.AdjustPosition();
                switch (this.Direction)
                {
                    case Orientation.Angle0:
                        this.SetRectangle(this.X, this.Y, this.size.Width, this.size.Height);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle90:
                        SetRectangle(this.X - this.size.Height, this.Y, this.size.Height, this.size.Width);
                        justcreated = false;
                        break;
                    case Orientation.Angle180:
                        SetRectangle(this.X - this.size.Width, this.Y - this.size.Height, this.size.Width, this.size.Height);
                        justcreated = false;
                        break;
                    case Orientation.Angle270:
                        SetRectangle(this.X, this.Y - this.size.Width, this.size.Height, this.size.Width);
                        justcreated = false;
                        break;
                    case Orientation.Angle0_Vertical:
                        this.SetRectangle(this.X, this.Y, this.sizeV.Width, this.sizeV.Height);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle90_Vertical:
                        this.SetRectangle(this.X - this.sizeV.Height, this.Y, this.sizeV.Height, this.sizeV.Width);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle180_Vertical:
                        this.SetRectangle(this.X - this.sizeV.Width, this.Y - this.sizeV.Height, this.sizeV.Width, this.sizeV.Height);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle270_Vertical:
                        this.SetRectangle(this.X, this.Y - this.sizeV.Width, this.sizeV.Height, this.sizeV.Width);
                        this.justcreated = false;
                        break;
                }
            }
            // Saved so the transforms below can be undone.
            GraphicsState gs;
            gs = g.Save();
            // Whole strings start at X and Y cut to whole numbers, while the vertical branches
            // start at _XInPixel and _YInPixel.
            switch (this.Direction)
            {
                case Orientation.Angle0:
                    g.TranslateTransform((int)this.X, (int)this.Y);
                    // Only x is scaled, by the width-to-height ratio; the height already comes
                    // from the pixel size of the font.
                    g.ScaleTransform(FontWidth/FontHeight, 1);
                    g.DrawString(this.DispData, font, sb, 0.0f, 0.0f, sf);
                    break;
                case Orientation.Angle90:
                    g.TranslateTransform((int)this.X, (int)this.Y);
                    g.RotateTransform(90.0f);
                    g.ScaleTransform(FontWidth / FontHeight, 1);
                    g.DrawString(this.DispData, font, sb, 0.0f, 0.0f, sf);
                    break;
                case Orientation.Angle180:
                    g.TranslateTransform((int)this.X, (int)this.Y);
                    g.RotateTransform(180.0f);
                    g.ScaleTransform(FontWidth / FontHeight, 1);
                    g.DrawString(this.DispData, font, sb, 0.0f, 0.0f, sf);
                    break;
                case Orientation.Angle270:
                    g.TranslateTransform((int)this.X, (int)this.Y);
                    g.RotateTransform(270.0f);
                    g.ScaleTransform(FontWidth / FontHeight, 1);
                    g.DrawString(this.DispData, font, sb, 0.0f, 0.0f, sf);
                    break;
                // Vertical text is drawn one character per transform, column by column.
                case Orientation.Angle0_Vertical:
                    tempX = this._XInPixel;
                    tempY = this._YInPixel;
                    xCount = 0;
                    yCount = 0;
                    for (int i2 = 0; i2 < DispData.Length; i2++)
                    {
                        if (this.DispData[i2] == '\n')
                        {
                            xCount++;
                            yCount = 0;
                        }
                        else
                        {
                            // The column index times advX/advY moves to the column, and yDistance
                            // times the character index moves down it.
                            g.TranslateTransform(tempX + xCount * advX, (tempY) + (xCount) * advY + yDistance * yCount);
                            g.ScaleTransform(FontWidth/FontHeight, 1);
                            g.DrawString(this.DispData[i2].ToString(), font, sb, 0.0f, 0.0f, sf);
                            g.Restore(gs);
                            // A new Save replaces the state that Restore has just ended.
                            gs = g.Save();
                            yCount++;
                        }
                    }
                    break;
                case Orientation.Angle90_Vertical:
                    tempX = this._XInPixel;
                    tempY = this._YInPixel;
                    xCount = 0;
                    yCount = 0;
                    for (int i2 = 0; i2 < DispData.Length; i2++)
                    {
                        if (this.DispData[i2] == '\n')
                        {
                            xCount++;
                            yCount = 0;
                        }
                        else
                        {
                            // At 90 degrees characters step left and columns step down.
                            g.TranslateTransform(tempX + xCount * advX - yDistance * yCount, tempY + xCount * advY);
                            g.RotateTransform(90.0f);
                            g.ScaleTransform(FontWidth / FontHeight, 1);
                            g.DrawString(this.DispData[i2].ToString(), font, sb, 0.0f, 0.0f, sf);
                            g.Restore(gs);
                            gs = g.Save();
                            yCount++;
                        }
                    }
                    break;
                case Orientation.Angle180_Vertical:
                    tempX = this._XInPixel;
                    tempY = this._YInPixel;
                    xCount = 0;
                    yCount = 0;
                    for (int i2 = 0; i2 < DispData.Length; i2++)
                    {
                        if (this.DispData[i2] == '\n')
                        {
                            xCount++;
                            yCount = 0;
                        }
                        else
                        {
                            // At 180 degrees characters step up and columns step left.
                            g.TranslateTransform((tempX) + xCount * advX, (tempY) + xCount * advY - yDistance * yCount);
                            g.RotateTransform(180.0f);
                            g.ScaleTransform(FontWidth / FontHeight, 1);
                            g.DrawString(this.DispData[i2].ToString(), font, sb, 0.0f, 0.0f, sf);
                            g.Restore(gs);
                            gs = g.Save();
                            yCount++;
                        }
                    }
                    break;
                case Orientation.Angle270_Vertical:
                    tempX = this._XInPixel;
                    tempY = this._YInPixel;
                    xCount = 0;
                    yCount = 0;
                    for (int i2 = 0; i2 < DispData.Length; i2++)
                    {
                        if (this.DispData[i2] == '\n')
                        {
                            xCount++;
                            yCount = 0;
                        }
                        else
                        {
                            // At 270 degrees characters step right and columns step up.
                            g.TranslateTransform(tempX + xCount * advX + yDistance * yCount, (tempY) + (xCount) * advY);
                            g.RotateTransform(270.0f);
                            g.ScaleTransform(FontWidth / FontHeight, 1);
                            g.DrawString(this.DispData[i2].ToString(), font, sb, 0.0f, 0.0f, sf);
                            g.Restore(gs);
                            gs = g.Save();
                            yCount++;
                        }
                    }
                    break;
            }
            // Releases the brush; the final Restore then removes the last transform.
            sb.Dispose();
            g.Restore(gs);
        }

        /// <summary>
        /// Entry point for the preview: it fills the display text, converts sizes to pixels where
        /// the font type needs it, and hands over to the TrueType or bitmap drawer.
        /// </summary>
        public override void Draw(Graphics g)
        {

            // FillPrintingData(false) yields the text to show. An empty result becomes a single
            // space so measuring still gives a line height and the rectangle does not collapse.
            this.dispdata = FillPrintingData(false);
            if (string.IsNullOrEmpty(this.dispdata))
                this.dispdata = " ";

            // Dots per point, Dpi / 72: at 144 dpi the ratio is 2, so FontHeight 12 points becomes
            // a 24-pixel font.
            float ratio = PrintJob.Dpi / 72;
            
            // Only names starting with 'A' are drawn; for any other name this method draws
            // nothing.
            switch (this.Name[0])
            {
                case 'A':
                    switch (this.FontType)
                    {
                        case FontSource.TrueType_Font:
                            //文字大きさ算計
                            //ドット換算値
                            //文字列高さ
                            this._FontHeightInPixel = (int)Math.Round(ratio * this.FontHeight, 0);
                            //文字列幅（対高さ比率）
                            this._FontWidthInPixel = (int)Math.Round(ratio * this.FontWidth, 0);
                            
                            DrawInternalTTFont(g);
                            break;

                        // Built-in bitmap fonts leave the pixel fields unchanged; their preview
                        // size comes from the font tables and the zoom factors.
                        case FontSource.BuiltIn_Bitmap_Font:
                            
                            DrawInternalBMPFont(g);
                            break;
                        // Download fonts use the integer part of FontHeight and FontWidth and draw
                        // through the bitmap path, which previews them with a copy of Font.
                        default:
                            //フォントサイズ
                            this._FontHeightInPixel = (int)this.FontHeight;
                            this._FontWidthInPixel = (int)this.FontWidth;
                            DrawInternalBMPFont(g);
                            break;
                    }
                    break;
            }
        }

        #region font
        /// <summary>
        /// Command prefix per font type, indexed by FontSource value. The EZPL export writes
        /// FontTypeSymbol[(int)FontType] and the parsing constructor turns a prefix back with
        /// Array.IndexOf, so the order here has to follow FontSource.
        /// </summary>
        private string[] FontTypeSymbol = new string[] { "A", "AT", "V", "AZ1", "AZ2", "AZ3", "AZ4", "AZ5", "AZ6", "AZ7", "AZ8", "AZ" };
        /// <summary>
        /// Letter per FontIDs value, with index 0 (Default) empty. It writes ids into commands and,
        /// through Array.IndexOf, reads them back; a letter not in the array gives -1, which is
        /// cast to FontIDs as it is.
        /// </summary>
        private string[] FontIdSymbol = new string[] { "", "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z", "1", "2", "3", "4", "5" };
        /// <summary>
        /// EPL form of the ids: indices 1 to 9 become digits, and from index 10 on it matches
        /// FontIdSymbol.
        /// </summary>
        private string[] FontIdSymbolEPL = new string[] { "", "1", "2", "3", "4", "5", "6", "7", "8", "9", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z", "1", "2", "3", "4", "5" };
        /// <summary>
        /// Encoding symbol per FontEncodings value; unlike FontIdSymbol, index 0 is "0" rather than
        /// empty.
        /// </summary>
        private string[] FontEncodeSymbol = { "0", "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z", "1", "2", "3", "4", "5" };
        #endregion

        #region 属性
        /// <summary>
        /// XML-stored text form of Font. Setting it parses the value with StringToFont straight
        /// into the font field, so unlike the Font setter it neither sets justcreated nor updates
        /// fontStatic.
        /// </summary>
        [CategoryAttribute("Font")]
        [Description("Gets or sets the Font command.")]
        [XmlAttribute]
        public string FontCmd
        {
            get { return this.fontCmd; }
            set
            {   
                // An unchanged value is not parsed again.
                if( this.FontCmd!=value)
                {
                    this.fontCmd = value;
                    // The parsed Font is new each time; a string without a size field throws from
                    // StringToFont.
                    font = StringToFont(FontCmd);
                }
            }
        }
        /// <summary>
        /// Left out of XML serialization, which keeps FontCmd instead. Setting a different Font
        /// marks the element for re-layout, makes it the default for new elements and regenerates
        /// FontCmd.
        /// </summary>
        [XmlIgnore]
        [CategoryAttribute("Font")]
        [XmlAttribute]
        [Description("Gets or sets the Font for download TTF and Bitmap font.")]
        public Font Font
        {
            get { return this.font; }
            set
            {
                if (font != value)
                {
                    justcreated = true;
                    font = value;
                    fontStatic = value;
                    // FontTostring ends with a line break; StringToFont still reads it back, since
                    // float.Parse allows trailing white space and the style letters are found with
                    // IndexOf.
                    this.fontCmd = this.FontTostring();
                }
            }
        }
        /// <summary>
        /// Changing the type also resets both sizes: 32 for TrueType, where they are points, and 1
        /// for the other types, where they are zoom factors.
        /// </summary>
        [Description("Gets or sets the FontType.")]
        [CategoryAttribute("Font")]
        [XmlAttribute]
        public FontSource FontType
        {
            get { return this.fontType; }
            set
            {
                if (this.fontType != value)
                {
                    justcreated = true;
                    this.fontType = value;
                    fontTypeStatic = value;
                    if (this.fontType == FontSource.TrueType_Font)
                    {
                        // The sizes are written to the fields directly, so justcreated is already
                        // set but fontHeightStatic and fontWidthStatic keep their old values.
                        this.fontWidth = this.fontHeight = 32.0f;
                    }
                    else
                    {
                        this.fontWidth = this.fontHeight = 1.0f;
                    }
                }
            }
        }
        /// <summary>
        /// Character gap, written as it is into every EZPL command and read from the sixth field by
        /// the parsing constructor.
        /// </summary>
        [CategoryAttribute("Appearance")]
        [Description("Gets or sets the TextSpace (character gap).")]
        [XmlAttribute]
        [Browsable(false)]
        public float TextSpace { get; set; }
        /// <summary>
        /// Index into FontEncodeSymbol for the EZPL TrueType command; the parsing constructor reads
        /// it from the eighth field.
        /// </summary>
        [CategoryAttribute("Font")]
        [XmlAttribute]
        [Browsable(false)]
        [Description("Gets or sets the Encoding of truetype font")]
        public FontEncodings Encoding { get; set; }

        /// <summary>
        /// A change marks the element for re-layout and becomes the default id for new elements.
        /// </summary>
        [Description("Gets or sets the FontId")]
        [XmlAttribute]
        [CategoryAttribute("Font")]
        public FontIDs FontId
        {
            get { return this.fontId; }
            set
            {
                if (this.fontId != value)
                {
                    this.justcreated = true;
                    this.fontId = value;
                    fontIdStatic = value;
                }
            }
        }
        /// <summary>
        /// A change sets justcreated, so the next draw recomputes the line advance from the new
        /// height.
        /// </summary>
        [XmlAttribute]
        [CategoryAttribute("Font")]
        [Description("Gets or sets the FontHeight. For bitmap font, it is the zoom factor of height. It is of unit Point for truetype font")]
        public Single FontHeight
        {
            get { return this.fontHeight; }
            set
            {
                if (this.fontHeight != value)
                {
                    this.justcreated = true;
                    this.fontHeight = value;
                    fontHeightStatic = value;
                }
            }
        }
        /// <summary>
        /// As with FontHeight, a change sets justcreated and updates the default for new elements.
        /// </summary>
        [CategoryAttribute("Font")]
        [XmlAttribute]
        [Description("Gets or sets the FontWidth. For bitmap font, it is the zoom factor of width. FontWidth/FontHeight defines the zoom ratio in width for truetype font")]
        public Single FontWidth
        {
            get { return this.fontWidth; }
            set
            {
                if (this.fontWidth != value)
                {
                    this.justcreated = true;
                    this.fontWidth = value;
                    fontWidthStatic = value;
                }
            }
        }
        [CategoryAttribute("Appearance")]
        [Browsable(false)]
        [Description("Gets or sets the inversion of bitmap font")]
        [XmlAttribute]
        public bool IsInverse { get; set; }

        /// <summary>
        /// Sizes in printer dots: for TrueType, FontHeight and FontWidth times Dpi / 72, rounded;
        /// for the other types the integer part of the zoom factors. Draw and the export methods
        /// set them, and MeasureAdjustPositionEZPL and DrawInternalTTFont read them.
        /// </summary>
        internal int _FontHeightInPixel;
        internal int _FontWidthInPixel;
        #endregion

        #region 構造子
        /// <summary>
        /// Builds an element named "A" with a built-in font at zoom 1 and the default id, left
        /// aligned and horizontal, showing "QLabel".
        /// </summary>
        public Text()
            : base("A", 4.0f, 4.0f)
        {
            this.FontHeight = 1;
            this.FontWidth = 1;
            // FontType is set after the sizes; if the type changes, its setter sets them both to 1
            // again, which matches the values above.
            this.FontType = FontSource.BuiltIn_Bitmap_Font;
            this.FontId = FontIDs.Default;
            this.Alignment = TextAlignment.Left;
            this.TextSpace = 0.0f;
            this.Direction = Orientation.Angle0;
            this.IsInverse = false;
            this.Encoding = FontEncodings.Default;
            this.Data = "QLabel";
            this.DispData = "QLabel";
            this.Font = new Font("Microsoft Sans Serif", 18.0f);
        }

        

        /// <summary>
        /// Places a new element at x, y with the font settings last set on any instance, read from
        /// the static mirrors.
        /// </summary>
        public Text(float x, float y)
            : base("A", x, y)
        {
            this.FontHeight = fontHeightStatic;
            this.FontWidth = fontWidthStatic;
            // FontType's setter resets both sizes whenever the type actually changes, so the
            // heights copied just above can be replaced by 32 or 1.
            this.FontType = fontTypeStatic;
            this.FontId = fontIdStatic;
            // alignmentStatic comes from the base class and gives the last used alignment.
            this.Alignment = alignmentStatic;
            this.TextSpace = 0.0f;
            this.IsInverse = false;
            this.Encoding = FontEncodings.Default;
            this.Data = "QLabel";
            this.DispData = "QLabel";
            this.Direction = Orientation.Angle0;
            // Setting Font also sets justcreated, so the first draw computes the rectangle and the
            // line advance.
            this.Font = new Font("Microsoft Sans Serif",18F);
            
            this.X = x;
            this.Y = y;
            
        }
        /// <summary>
        /// Rebuilds an element from one comma-separated command in the EZPL layout: prefix, x, y,
        /// width, height, gap, direction, then the data. A non-numeric number field makes
        /// Convert.ToInt32 throw out of the constructor.
        /// </summary>
        public Text(String command)
        {
            //パラメータ
            float ratio = PrintJob.Dpi / 72;
            // The split also cuts the data at its own commas; the cases below join those pieces
            // back.
            string[] values = command.Split(new char[] { ',' });
            string style = "";
            // With fewer than 8 fields the constructor returns at once, leaving every property at
            // its default; Name and Font are not set on that path.
            if( values.Length<8)
                return;
            
            // Only the first 7 fields are trimmed. The data (the fields from 7, or from 9 for
            // TrueType, joined back with their commas) keeps its spaces because it is printed text.
            for (int k = 0; k < 7; k++)
            {
                values[k] = values[k].Trim();
            }
            // Defaults that the prefix cases below may override.
            this.Encoding = FontEncodings.Default;
            this.IsInverse = false;
            this.FontId = FontIDs.Default;
            this.Alignment = TextAlignment.Left;
            // The first character of the prefix picks the font kind; a prefix starting with
            // neither A nor V skips to the common fields after the switch.
            switch(values[0][0])
            {
                case 'A':

                    this.Name = "A";
                    switch(values[0][1])
                    {
                        // TrueType prefix "AT" or "AT" plus an id letter. Field 7 holds the
                        // encoding symbol, field 8 is skipped and the data starts at field 9, so
                        // at least 10 fields are needed.
                        case 'T'://truetype

                            if (values.Length < 10)
                                return;
                            // A three-character prefix such as "ATB" also carries the id; a prefix
                            // of a length other than 2 or 3 leaves FontType unchanged.
                            if (values[0].Length == 3)
                            {
                                this.FontType = FontSource.TrueType_Font;
                                style = values[0].Substring(2);
                                this.FontId = (FontIDs)Array.IndexOf<string>(this.FontIdSymbol, style);
                            }
                            if (values[0].Length == 2)
                            {
                                this.FontType = FontSource.TrueType_Font;
                            }
                            // An encoding symbol not found in FontEncodeSymbol gives -1 from
                            // IndexOf.
                            this.Encoding = (FontEncodings)Array.IndexOf<string>(this.FontEncodeSymbol, values[7]);
                           
                            // The command carries dot sizes, and the property stores points, so
                            // the value is divided by ratio, the reverse of what MyToStringEZPL
                            // does.
                            this.FontHeight = Convert.ToInt32(values[4]) / ratio;
                            
                            // The width gets the same conversion: 48 dots at 144 dpi become 24
                            // points.
                            this.FontWidth = Convert.ToInt32(values[3]) / ratio;
                           
                            // Example: "AT,10,20,24,24,0,0,0,0,Hi, there" yields Data "Hi, there",
                            // with the comma and the space restored.
                            this.Data = string.Join(",", values, 9, values.Length - 9);
                            break;
                        // A bare "AZ" means DownLoad_Asia_Font_1; longer prefixes such as "AZ3"
                        // are looked up in FontTypeSymbol. The sizes are taken without the dpi
                        // conversion.
                        case 'Z':
                            if (values[0].Length == 2)
                            {
                                this.FontType = FontSource.DownLoad_Asia_Font_1;
                            }
                            else
                            {
                                this.FontType = (FontSource)Array.IndexOf<string>(this.FontTypeSymbol, values[0]);
                            }
                            this.FontHeight = Convert.ToInt32(values[4]);
                            this.FontWidth = Convert.ToInt32(values[3]);
                            this.Data = string.Join(",", values, 7, values.Length - 7);
                            break;

                        // Built-in bitmap prefix: the letters after A are the font id, so "AD"
                        // gives the index of "D" in FontIdSymbol.
                        default:
                            this.FontType = FontSource.BuiltIn_Bitmap_Font;
                            style = values[0].Substring(1);
                            this.FontId = (FontIDs)Array.IndexOf<string>(this.FontIdSymbol, style);
                            if (values[6].Length == 2)
                            {
                                if(values[6][1]=='I')
                                    IsInverse = true;
                            }
                            // Built-in sizes are zoom factors and are taken unconverted.
                            this.FontHeight = Convert.ToInt32(values[4]);
                            this.FontWidth = Convert.ToInt32(values[3]);
                            this.Data = string.Join(",", values, 7, values.Length - 7);
                            break;
                    }
                    
                    break;
                // Download bitmap prefix "V" plus an id letter; it also sets Name to "A".
                case 'V':
                    this.Name = "A";
                    this.FontType = FontSource.DownLoad_Bitmap_Font;
                    style = values[0].Substring(1);
                    this.FontId = (FontIDs)Array.IndexOf<string>(this.FontIdSymbol, style);
                    this.FontHeight = Convert.ToInt32(values[4]);
                    this.FontWidth = Convert.ToInt32(values[3]);
                    this.Data = string.Join(",", values, 7, values.Length - 7); 
                    break;
            }
            // Every parsed element gets the same default screen Font, since the command carries no
            // screen font.
            this.Font = new Font("Microsoft Sans Serif", 18F);
            // X and Y take the numbers of fields 1 and 2 unconverted, while the TrueType sizes
            // above were divided by ratio.
            this.X = Convert.ToInt32(values[1]);
            this.Y = Convert.ToInt32(values[2]);
           
            this.TextSpace = Convert.ToInt32(values[5]);
            // Trimming 'I' removes the inverse marker before the direction number is read.
            this.Direction = (Orientation)Convert.ToInt32(values[6].Trim('I'));
        }

        


        #endregion

        #region ON_EXPORT
        /// <summary>
        /// Picks the command layout by printer language, as MeasureAdjustPosition does.
        /// </summary>
        internal override string MyToString()
        {
            if (PrintJob.printerLanguage == PrinterLanguage.EPL )
            {
                return MyToStringEPL();
            }
            else
            {
                return MyToStringEZPL();
            }
        }

        /// <summary>
        /// Builds the EPL command text: one command per text line of the printing data, each at its
        /// own start point.
        /// </summary>
        internal string MyToStringEPL()
        {
            // A built-in element whose FontId is Default writes font "4".
            string fontid = "4";
            int _x, _y;

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // The writer appends to sb, which holds the result.
            System.IO.StringWriter sw = new System.IO.StringWriter(sb);

            // Alignment is applied before the start point is read, so the first command starts at
            // the aligned position.
            printdata = FillPrintingData(true, true);
            MeasureAdjustPosition(printdata);
            _x = this._XInPixel;
            _y = this._YInPixel;

            string data;
            System.IO.StringReader sr;
            sr = new System.IO.StringReader(printdata);

            int lineIndex = 0;
            // Each input line becomes one printer command. Empty lines still advance lineIndex, so
            // a blank line leaves a gap of one line advance.
            while (sr.Peek() > -1)
            {
                data = sr.ReadLine();
                if (string.IsNullOrEmpty(data))
                {
                    lineIndex++;
                    continue;
                }
                // Commands are separated by a line break. Line n starts at the aligned start plus
                // n times the advance: with advY 30 and start y 100, the third line (n = 2) starts
                // at y 160.
                if (lineIndex > 0)
                {
                    sw.WriteLine("");
                    _x = this._XInPixel + lineIndex * advX;
                    _y = this._YInPixel + lineIndex * advY;
                }
                // Only names starting with 'A' produce a command.
                switch (this.Name[0])
                {
                    case 'A':
                        switch (this.FontType)
                        {

                            case FontSource.BuiltIn_Bitmap_Font:

                                // Zoom factors are written as whole numbers, so 1.5 prints as 1.
                                this._FontHeightInPixel = (int)this.FontHeight;
                                this._FontWidthInPixel = (int)this.FontWidth;
                                if (this.FontId != FontIDs.Default)
                                {
                                    fontid = this.FontIdSymbolEPL[(int)this.FontId];
                                }
                                if (this.IsInverse)
                                {
                                    // EPL order: start x and y, direction value, font, horizontal
                                    // and vertical multiplier, N for normal or R for reverse, then
                                    // the data.
                                    sw.Write(this.Name + _x + "," + _y + "," + (int)this.Direction + "," + fontid + "," + this._FontWidthInPixel + "," + this._FontHeightInPixel + ",R," + data);
                                }
                                else
                                {
                                    sw.Write(this.Name + _x + "," + _y + "," + (int)this.Direction + "," + fontid + "," + this._FontWidthInPixel + "," + this._FontHeightInPixel + ",N," + data);
                                }
                                break;

                            case FontSource.DownLoad_Bitmap_Font:
                                this._FontHeightInPixel = (int)this.FontHeight;
                                this._FontWidthInPixel = (int)this.FontWidth;
                                // Download bitmap fonts write "D" unless an id is set, and then
                                // its letter from FontIdSymbol, not the EPL digits.
                                fontid = "D";
                                if (this.FontId != FontIDs.Default)
                                {
                                    fontid = this.FontIdSymbol[(int)this.FontId];
                                }
                                if (this.IsInverse)
                                {
                                    sw.Write(this.Name + _x + "," + _y + "," + (int)this.Direction + "," + fontid + "," + this._FontWidthInPixel + "," + this._FontHeightInPixel + ",R," + data);
                                }
                                else
                                {
                                    sw.Write(this.Name + _x + "," + _y + "," + (int)this.Direction + "," + fontid + "," + this._FontWidthInPixel + "," + this._FontHeightInPixel + ",N," + data);
                                }
                                break;

                            default:
                                // Other download types write a fixed font field: 8 for
                                // DownLoad_Asia_Font_1 and 9 for the rest.
                                this._FontHeightInPixel = (int)this.FontHeight;
                                this._FontWidthInPixel = (int)this.FontWidth;


                                //内蔵フォントはI1～９,JからZである。１～9はDL
                                if (this.fontType == FontSource.DownLoad_Asia_Font_1)
                                {
                                    if (this.IsInverse)
                                    {
                                        sw.Write(this.Name + _x + "," + _y + "," + (int)this.Direction + ",8," + this._FontWidthInPixel + "," + this._FontHeightInPixel + ",R," + data);
                                    }
                                    else
                                    {
                                        sw.Write(this.Name + _x + "," + _y + "," + (int)this.Direction + ",8," + this._FontWidthInPixel + "," + this._FontHeightInPixel + ",N," + data);
                                    }
                                }
                                else
                                {
                                    if (this.IsInverse)
                                    {
                                        sw.Write(this.Name + _x + "," + _y + "," + (int)this.Direction + ",9," + this._FontWidthInPixel + "," + this._FontHeightInPixel + ",R," + data);
                                    }
                                    else
                                    {
                                        sw.Write(this.Name + _x + "," + _y + "," + (int)this.Direction + ",9," + this._FontWidthInPixel + "," + this._FontHeightInPixel + ",N," + data);
                                    }
                                }

                                break;
                        }
                        break;
                }
                // lineIndex counts every input line, whether written or skipped.
                lineIndex++;
            }
            // Closing the writer leaves sb intact; its text is the result.
            sw.Flush();
            sw.Close();
            sr.Close();
            return sb.ToString();
        }

        /// <summary>
        /// EZPL counterpart of MyToStringEPL: same per-line placement, but the font goes into the
        /// command prefix and the fields are x, y, width, height, gap, direction and data.
        /// </summary>
        internal string MyToStringEZPL()
        {
            // Dots per point, used only to turn TrueType point sizes into dot sizes.
            float ratio = PrintJob.Dpi / 72;
            // Bitmap elements whose FontId is Default write the id D.
            string fontId = "D";
            int _x, _y;

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            System.IO.StringWriter sw = new System.IO.StringWriter(sb);

            printdata = FillPrintingData(true, true);
            MeasureAdjustPosition(printdata);
            _x = this._XInPixel;
            _y = this._YInPixel;

            string data;
            System.IO.StringReader sr;
            sr = new System.IO.StringReader(printdata);

            int lineIndex = 0;
            while (sr.Peek() > -1)
            {
                data = sr.ReadLine();
                // An empty line writes nothing but still advances lineIndex, so the next line
                // starts one advance further on.
                if (string.IsNullOrEmpty(data))
                {
                    lineIndex++;
                    continue;
                }
                if (lineIndex > 0)
                {
                    sw.WriteLine("");
                    _x = this._XInPixel + lineIndex * advX;
                    _y = this._YInPixel + lineIndex * advY;
                }
                switch (this.Name[0])
                {
                    case 'A':
                        switch (this.FontType)
                        {
                            case FontSource.TrueType_Font:
                                // Example: at 144 dpi the ratio is 2, so FontHeight 12 and
                                // FontWidth 12 print as 24 by 24 dots; Math.Round settles
                                // fractional products.
                                this._FontHeightInPixel = (int)Math.Round(ratio * this.FontHeight,0);
                                this._FontWidthInPixel = (int)Math.Round(ratio * this.FontWidth, 0);

                                // TrueType command: "AT" plus id letter, sizes in dots, gap,
                                // direction, encoding symbol, a fixed 0, then the data, the same
                                // layout the parsing constructor reads back.
                                sw.Write("AT" + this.FontIdSymbol[(int)this.FontId] + "," + _x + "," + _y + "," + this._FontWidthInPixel + "," + this._FontHeightInPixel + "," + this.TextSpace + "," + (int)this.Direction + "," + this.FontEncodeSymbol[(int)this.Encoding] + ",0," + data);
                                break;
                            case FontSource.BuiltIn_Bitmap_Font:

                                this._FontHeightInPixel = (int)this.FontHeight;
                                this._FontWidthInPixel = (int)this.FontWidth;
                                if (this.FontId != FontIDs.Default)
                                {
                                    fontId = this.FontIdSymbol[(int)this.FontId];
                                }
                                if (this.IsInverse)
                                {
                                    sw.Write(this.Name + fontId + "," + _x + "," + _y + "," + this._FontWidthInPixel + "," + this._FontHeightInPixel + "," + this.TextSpace + "," + (int)this.Direction + "I," + data);
                                }
                                else
                                {
                                    sw.Write(this.Name + fontId + "," + _x + "," + _y + "," + this._FontWidthInPixel + "," + this._FontHeightInPixel + "," + this.TextSpace + "," + (int)this.Direction + "," + data);
                                }
                                break;

                            case FontSource.DownLoad_Bitmap_Font:
                                this._FontHeightInPixel = (int)this.FontHeight;
                                this._FontWidthInPixel = (int)this.FontWidth;
                                if (this.FontId != FontIDs.Default)
                                {
                                    fontId = this.FontIdSymbol[(int)this.FontId];
                                }
                                // Download bitmap commands always start with V, whatever Name
                                // holds.
                                sw.Write("V" + fontId + "," + _x + "," + _y + "," + this._FontWidthInPixel + "," + this._FontHeightInPixel + "," + this.TextSpace + "," + (int)this.Direction + "," + data);
                                break;

                            default:
                                this._FontHeightInPixel = (int)this.FontHeight;
                                this._FontWidthInPixel = (int)this.FontWidth;
                                // Other download types take their prefix from FontTypeSymbol, such
                                // as "AZ" or "AZ3".
                                sw.Write(this.FontTypeSymbol[(int)this.FontType] + "," + _x + "," + _y + "," + this._FontWidthInPixel + "," + this._FontHeightInPixel + "," + this.TextSpace + "," + (int)this.Direction + "," + data);
                                break;
                        }
                        break;
                }
                lineIndex++;
            }
            sw.Flush();
            sw.Close();
            sr.Close();
            return sb.ToString();
        }

        /// <summary>
        /// Same language choice as MyToString(), for the variant offset by x and y.
        /// </summary>
        internal override string MyToString(float x, float y)
        {
            if (PrintJob.printerLanguage == PrinterLanguage.EPL)
            {
                return MyToStringEPL(x, y);
            }
            else
            {
                return MyToStringEZPL(x, y);
            }
        }

        /// <summary>
        /// EPL export offset by x and y: built from FillPrintingData(true), placed like
        /// MyToStringEPL, and with every data line closed by a quote.
        /// </summary>
        internal string MyToStringEPL(float x, float y)
        {
            string fontId = "4";
            int _x, _y;
            int baseX, baseY;

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            System.IO.StringWriter sw = new System.IO.StringWriter(sb);

            // Alignment runs first; the offset below is added to the aligned start.
            printdata = FillPrintingData(true);
            MeasureAdjustPosition(printdata);

            string data;
            System.IO.StringReader sr;
            sr = new System.IO.StringReader(printdata);


            // The offsets are rounded to whole dots and added to the aligned start: start 50 and x
            // 10.6 give 61.
            baseX = this._XInPixel + (int)Math.Round(x, 0);
            baseY = this._YInPixel + (int)Math.Round(y, 0);
            _x = baseX;
            _y = baseY;


            int lineIndex = 0;
            while (sr.Peek() > -1)
            {
                data = sr.ReadLine();
                // Skipping empty lines here also ensures data has a last character for the quote
                // checks below.
                if (string.IsNullOrEmpty(data))
                {
                    lineIndex++;
                    continue;
                }
                // Lines after the first get an opening quote, and a closing one unless they
                // already end with one.
                if (lineIndex > 0)
                {
                    data = "\"" + data;
                    if (data[data.Length - 1] != '\"')
                        data = data + "\"";
                    sw.WriteLine("");
                    _x = baseX + lineIndex * advX;
                    _y = baseY + lineIndex * advY;
                }
                else
                {
                    // The first line is only given a closing quote, added when its last character
                    // is not already one.
                    if (data[data.Length - 1] != '\"')
                        data = data + "\"";
                }
                switch (this.Name[0])
                {
                    case 'A':
                        switch (this.FontType)
                        {
                            case FontSource.BuiltIn_Bitmap_Font:

                                this._FontHeightInPixel = (int)this.FontHeight;
                                this._FontWidthInPixel = (int)this.FontWidth;
                                if (this.FontId != FontIDs.Default)
                                {
                                    // Within one call fontId keeps the last id it was given; with
                                    // a Default id every line writes "4".
                                    fontId = this.FontIdSymbolEPL[(int)this.FontId];
                                }
                                if (this.IsInverse)
                                {
                                    sw.Write(this.Name + _x + "," + _y + "," + (int)this.Direction + "," + fontId + "," + this._FontWidthInPixel + "," + this._FontHeightInPixel + ",R," + data);
                                }
                                else
                                {
                                    sw.Write(this.Name + _x + "," + _y + "," + (int)this.Direction + "," + fontId + "," + this._FontWidthInPixel + "," + this._FontHeightInPixel + ",N," + data);
                                }
                                break;

                            case FontSource.DownLoad_Bitmap_Font:
                                this._FontHeightInPixel = (int)this.FontHeight;
                                this._FontWidthInPixel = (int)this.FontWidth;
                                fontId = "D";
                                if (this.FontId != FontIDs.Default)
                                {
                                    fontId = this.FontIdSymbol[(int)this.FontId];
                                }
                                if (this.IsInverse)
                                {
                                    sw.Write(this.Name + _x + "," + _y + "," + (int)this.Direction + "," + fontId + "," + this._FontWidthInPixel + "," + this._FontHeightInPixel + ",R," + data);
                                }
                                else
                                {
                                    sw.Write(this.Name + _x + "," + _y + "," + (int)this.Direction + "," + fontId + "," + this._FontWidthInPixel + "," + this._FontHeightInPixel + ",N," + data);
                                }
                                break;

                            default:
                                this._FontHeightInPixel = (int)this.FontHeight;
                                this._FontWidthInPixel = (int)this.FontWidth;


                                //内蔵フォントはI1～９,JからZである。１～9はDL
                                if (this.fontType == FontSource.DownLoad_Asia_Font_1)
                                {
                                    if (this.IsInverse)
                                    {
                                        sw.Write(this.Name + _x + "," + _y + "," + (int)this.Direction + ",8," + this._FontWidthInPixel + "," + this._FontHeightInPixel + ",R," + data);
                                    }
                                    else
                                    {
                                        sw.Write(this.Name + _x + "," + _y + "," + (int)this.Direction + ",8," + this._FontWidthInPixel + "," + this._FontHeightInPixel + ",N," + data);
                                    }
                                }
                                else
                                {
                                    if (this.IsInverse)
                                    {
                                        sw.Write(this.Name + _x + "," + _y + "," + (int)this.Direction + ",9," + this._FontWidthInPixel + "," + this._FontHeightInPixel + ",R," + data);
                                    }
                                    else
                                    {
                                        sw.Write(this.Name + _x + "," + _y + "," + (int)this.Direction + ",9," + this._FontWidthInPixel + "," + this._FontHeightInPixel + ",N," + data);
                                    }
                                }

                                break;
                        }
                        break;
                }
                lineIndex++;
            }
            sw.Flush();
            sw.Close();
            sr.Close();

            return sb.ToString();
        }

        /// <summary>
        /// EZPL export offset by x and y; unlike MyToStringEZPL, its TrueType command writes an E
        /// right after the direction number.
        /// </summary>
        internal string MyToStringEZPL(float x, float y)
        {
            float ratio = PrintJob.Dpi / 72;
            string fontId = "D";
            int _x, _y;
            int baseX, baseY;

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            System.IO.StringWriter sw = new System.IO.StringWriter(sb);

            // Alignment runs before the offset start is computed.
            printdata = FillPrintingData(true);
            MeasureAdjustPosition(printdata);

            string data;
            System.IO.StringReader sr;
            sr = new System.IO.StringReader(printdata);

            // Rounded offsets are added to the aligned start, as in the EPL variant.
            baseX = this._XInPixel + (int)Math.Round(x, 0);
            baseY = this._YInPixel + (int)Math.Round(y, 0);
            _x = baseX;
            _y = baseY;

            int lineIndex = 0;
            while (sr.Peek() > -1)
            {
                data = sr.ReadLine();
                if (string.IsNullOrEmpty(data))
                {
                    lineIndex++;
                    continue;
                }
                if (lineIndex > 0)
                {
                    sw.WriteLine("");
                    _x = baseX + lineIndex * advX;
                    _y = baseY + lineIndex * advY;
                }
                switch (this.Name[0])
                {
                    case 'A':
                        switch (this.FontType)
                        {
                            case FontSource.TrueType_Font:
                                this._FontHeightInPixel = (int)Math.Round(ratio * this.FontHeight, 0);
                                this._FontWidthInPixel = (int)Math.Round(ratio * this.FontWidth, 0);

                                // Here the direction number is followed by E, then the encoding
                                // symbol, the fixed 0 and the data.
                                sw.Write("AT" + this.FontIdSymbol[(int)this.FontId] + "," + _x + "," + _y + "," + this._FontWidthInPixel + "," + this._FontHeightInPixel + "," + this.TextSpace + "," + (int)this.Direction + "E," + this.FontEncodeSymbol[(int)this.Encoding] + ",0," + data);
                                break;
                            case FontSource.BuiltIn_Bitmap_Font:

                                this._FontHeightInPixel = (int)this.FontHeight;
                                this._FontWidthInPixel = (int)this.FontWidth;
                                if (this.FontId != FontIDs.Default)
                                {
                                    fontId = this.FontIdSymbol[(int)this.FontId];
                                }
                                if (this.IsInverse)
                                {
                                    sw.Write(this.Name + fontId + "," + _x + "," + _y + "," + this._FontWidthInPixel + "," + this._FontHeightInPixel + "," + this.TextSpace + "," + (int)this.Direction + "I," + data);
                                }
                                else
                                {
                                    sw.Write(this.Name + fontId + "," + _x + "," + _y + "," + this._FontWidthInPixel + "," + this._FontHeightInPixel + "," + this.TextSpace + "," + (int)this.Direction + "," + data);
                                }
                                break;

                            case FontSource.DownLoad_Bitmap_Font:
                                this._FontHeightInPixel = (int)this.FontHeight;
                                this._FontWidthInPixel = (int)this.FontWidth;
                                if (this.FontId != FontIDs.Default)
                                {
                                    fontId = this.FontIdSymbol[(int)this.FontId];
                                }
                                sw.Write("V" + fontId + "," + _x + "," + _y + "," + this._FontWidthInPixel + "," + this._FontHeightInPixel + "," + this.TextSpace + "," + (int)this.Direction + "," + data);
                                break;

                            default:
                                this._FontHeightInPixel = (int)this.FontHeight;
                                this._FontWidthInPixel = (int)this.FontWidth;
                                // Same FontTypeSymbol lookup as MyToStringEZPL, so the array
                                // position has to match the FontSource value.
                                sw.Write(this.FontTypeSymbol[(int)this.FontType] + "," + _x + "," + _y + "," + this._FontWidthInPixel + "," + this._FontHeightInPixel + "," + this.TextSpace + "," + (int)this.Direction + "," + data);
                                break;
                        }
                        break;
                }
                lineIndex++;
            }
            sw.Flush();
            sw.Close();
            sr.Close();

            return sb.ToString();
        }
        /// <summary>
        /// Sets the shared QLabel.DataRow to row and leaves it set afterwards, then builds the
        /// offset command.
        /// </summary>
        internal override string ToStringDBase(System.Data.DataRow row, float x, float y)
        {
            QLabel.DataRow = row;
            return MyToString(x, y);
        }

        /// <summary>
        /// Same as above for the command without an offset.
        /// </summary>
        internal override string ToStringDBase(System.Data.DataRow row)
        {
            QLabel.DataRow = row;
            return MyToString();
        }
        #endregion

        /// <summary>
        /// Sends the command to the printer: TrueType text goes as UTF-8 bytes through the
        /// byte-array send, other fonts through the string send, and a line break follows.
        /// </summary>
        internal override bool PrintMyToString(float x, float y)
        {
            if (this.fontType == FontSource.TrueType_Font)
            {
                string printcmd = MyToString(x, y);
                byte[] bytedata = System.Text.UTF8Encoding.UTF8.GetBytes(printcmd);
                PrintJob.SendByteArrayStreamToPrinter(bytedata);
            }
            else
            {
                PrintJob.SendStringToPrinter(MyToString(x, y));
            }
            // The value returned is the result of the line-break send only.
            return PrintJob.SendStringToPrinter("\r\n");
        }

        /// <summary>
        /// Same sending rules as PrintMyToString, with the command built from row.
        /// </summary>
        internal override bool PrintToStringDBase(System.Data.DataRow row, float x, float y)
        {
            if (this.fontType == FontSource.TrueType_Font)
            {
                string printcmd = ToStringDBase(row, x, y);
                byte[] bytedata = System.Text.UTF8Encoding.UTF8.GetBytes(printcmd);
                PrintJob.SendByteArrayStreamToPrinter(bytedata);

            }
            else
            {
                PrintJob.SendStringToPrinter(ToStringDBase(row, x, y));

            }
            return PrintJob.SendStringToPrinter("\r\n");
        }

        /// <summary>
        /// Parses "family,size[,styles]" into a Font. The size uses the invariant culture, so
        /// "12.5" reads the same under any locale, and the style letters may appear in any order:
        /// "Arial,12,BI" gives Bold | Italic = 3.
        /// </summary>
        internal Font StringToFont(string style)
        {
            string[] values = style.Split(new char[] { ',' });
            string fontfamily = values[0];
            // A string with no comma throws IndexOutOfRangeException here.
            float size = float.Parse(values[1], System.Globalization.CultureInfo.InvariantCulture);
            int fontstyle = 0; ;
            if (values.Length > 2)
            {
                if (values[2].IndexOf("B") >= 0)//Bold
                {
                    // 1, 2, 4 and 8 are the System.Drawing.FontStyle values of Bold, Italic,
                    // Underline and Strikeout, so the bits combine into one style.
                    fontstyle = 1;
                }
                if (values[2].IndexOf("I") >= 0)//Ｉitalic
                {
                    fontstyle |= 2;
                }
                if (values[2].IndexOf("U") >= 0)//Underline
                {
                    fontstyle |= 4;
                }
                if (values[2].IndexOf("S") >= 0)//Strikeout
                {
                    fontstyle |= 8;
                }
            }
            return new Font(fontfamily, size, (System.Drawing.FontStyle)fontstyle);
        }
        /// <summary>
        /// Writes Font as family, size in the invariant culture and style letters in the order B,
        /// I, S, U, as in "Arial,12,BI", followed by a line break.
        /// </summary>
        internal string FontTostring()
        {
            string name = "";
            string fontcmd = "";
            fontcmd += this.font.FontFamily.Name;
            fontcmd += "," + font.Size.ToString(System.Globalization.CultureInfo.InvariantCulture);
            string fontstyle = "";
            if (this.font.Bold) fontstyle += "B";
            if (this.font.Italic) fontstyle += "I";
            if (this.font.Strikeout) fontstyle += "S";
            if (this.font.Underline) fontstyle += "U";
            // With no style, both the style field and its comma are left out.
            if (fontstyle == "")
                name += fontcmd;
            else
                name += fontcmd + "," + fontstyle;
            // The trailing line break becomes part of FontCmd when the Font setter calls this.
            name += "\r\n";
            return name;
        }
    }
   
}
