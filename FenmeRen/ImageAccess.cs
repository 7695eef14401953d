/*
 * Loads label images from disk and reduces them to black and white for thermal printing.
 * OpenImageFile sends PCX files to OpenPCXFileToBitmap, which decodes the run-length data itself,
 * and sends every other format through GDI+. Both paths end in a 24bpp bitmap. DitherImage then
 * rewrites that bitmap in place as pure black and white pixels, unless the dither type is Default;
 * AutoDither forces error diffusion. AnyBitmapTo1Bits packs any image into a 1bpp bitmap by a
 * fixed threshold, while RotateImage and GraphicsRotation turn an image or a drawing surface.
 * DitherImage steps 3 bytes per pixel, so it must only be given 24bpp bitmaps such as those the
 * loaders produce.
 */
using System.Runtime.InteropServices;
using System;
using System.IO;
using System.Drawing;
using Microsoft.Win32;
using Neodynamic.SDK.Barcode;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace FenmeRen
{
    /// <summary>
    /// Holds only static helpers and no fields, so the methods can be called in any order. Every
    /// bitmap a method returns is new and belongs to the caller to dispose.
    /// </summary>
    class ImageAccess
    {
        /// <summary>
        /// Mirrors the 128-byte PCX header: 4 bytes, 6 Int16 values, a 48-byte palette, 2 bytes, 4
        /// Int16 values and 54 filler bytes (4 + 12 + 48 + 2 + 8 + 54 = 128). The readers below
        /// fill it field by field with BinaryReader, little-endian, rather than marshaling it, in
        /// this same order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        class PCXHeader
        {
            public byte manufacturer;
            public byte version;
            /// <summary>
            /// Not checked; the decoder always treats the pixel data as run-length encoded.
            /// </summary>
            public byte encoding;
            /// <summary>
            /// Counted per plane. Only 1 and 8 are decoded, and 1 is the value PCXFileIsMonochrome
            /// tests for.
            /// </summary>
            public byte bitsPerPixel;
            /// <summary>
            /// Image bounds in pixels, inclusive at both ends.
            /// </summary>
            public Int16 xMin;
            public Int16 yMin;
            public Int16 xMax;
            public Int16 yMax;
            public Int16 hResolution;
            public Int16 vResolution;
            /// <summary>
            /// The 16-colour RGB header palette, 3 bytes per entry. The readers turn it into a
            /// string of one char per byte. The decoder only uses the 256-colour palette stored
            /// after the pixel data.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 48)]
            public string palette;
            public byte videoMode;
            /// <summary>
            /// Multiplied by bytesPerLine to give the encoded bytes of one scanline.
            /// </summary>
            public byte colorPlanes;
            public Int16 bytesPerLine;
            public Int16 paletteType;  // 1 color /2 grey
            public Int16 shResolution;
            public Int16 svResolution;
            /// <summary>
            /// Pads the header to 128 bytes, so pixel data begins at offset 128.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 54)]
            public string filler;
        }
        /// <summary>
        /// Returns a 24bpp bitmap dithered according to Dither_Type. When AutoDither is true, error
        /// diffusion is always used instead. A missing file gives null, as OpenPCXFileToBitmap does.
        /// </summary>
        internal static Bitmap OpenImageFile(string FileName, int Dither_Type, bool AutoDither)
        {
            Bitmap bmp;
            int dt = Dither_Type;
            Bitmap bmpTemp;

            // AutoDither overrides whatever Dither_Type was passed.
            if (AutoDither)
            {
                dt = (int)DitherType.Diffusion;
            }

            FileInfo fi = new FileInfo(FileName);
            if (!fi.Exists)
            {
                return null;
            }

            // GetExtension keeps the dot, so ".pcx" upper-cased puts "PCX" at index 1 and passes
            // the > 0 test. The PCX reader receives the original Dither_Type and AutoDither and
            // applies the same override itself.
            if (Path.GetExtension(FileName).ToUpper().IndexOf("PCX") > 0)
            {
                return OpenPCXFileToBitmap(FileName, Dither_Type, AutoDither);
                
            }
            else
            {
                // Accepts any format GDI+ can decode. The file stays locked until bmpTemp is
                // disposed below.
                bmpTemp = new Bitmap(FileName);
                // Flattens the image onto white, so transparent areas print as blank paper and
                // DitherImage gets the 3-byte pixels it needs.
                bmp = AnyBitmapTo24Bits(bmpTemp);
                if (dt != (int)DitherType.Default)
                {
                    // Dithers in place. The Default type leaves the colour image as it is.
                    ImageAccess.DitherImage(bmp, dt);
                }
            }
            
            bmpTemp.Dispose();
  
            return bmp;

        }



        /// <summary>
        /// Copies a bitmap of any pixel format into a new 24bpp image of the same pixel size. The
        /// source is left undisposed for the caller.
        /// </summary>
        internal static Bitmap AnyBitmapTo24Bits(Bitmap bmpSource)
        {
            int nWidth;

            int bmpSource_Height = bmpSource.Height;

            nWidth = bmpSource.Width;

            Bitmap bmp = new Bitmap(nWidth, bmpSource_Height, PixelFormat.Format24bppRgb);

            Graphics g = Graphics.FromImage(bmp);
            // A fresh 24bpp bitmap starts black, so clearing it to white first makes source
            // transparency blend against white.
            g.Clear(Color.White);
            // Giving width and height draws at pixel size. Without them, DrawImage would scale the
            // image by the source DPI.
            g.DrawImage(bmpSource, 0, 0, nWidth, bmpSource_Height);
            g.Dispose();
            
            return bmp;
        }


        
        /// <summary>
        /// Packs an image into 1bpp with a fixed threshold and no dithering of its own, so any
        /// dithering must already be in the pixels.
        /// </summary>
        internal static Bitmap AnyBitmapTo1Bits(Bitmap bmpSource)
        {
            Bitmap bmp;

            // Rounds the width up to a whole byte, so 13 pixels become 16. The 3 extra columns
            // come from the white background and end up as set bits.
            int width = (bmpSource.Width + 7) / 8 * 8;
            int height = bmpSource.Height;
            Bitmap bmpTemp = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            Graphics g = Graphics.FromImage(bmpTemp);
            g.Clear(Color.White);
            g.DrawImage(bmpSource, 0, 0, bmpSource.Width, height);
            g.Dispose();

            bmp = new Bitmap(width, height, PixelFormat.Format1bppIndexed);

            Rectangle rectSize1 = new Rectangle(0, 0, bmpTemp.Width, bmpTemp.Height);
            // Both buffers stay locked until the packed bits are copied back at the end.
            System.Drawing.Imaging.BitmapData bmpData1 = bmpTemp.LockBits(rectSize1, ImageLockMode.ReadOnly, bmpTemp.PixelFormat);
            System.Drawing.Imaging.BitmapData bmpData = bmp.LockBits(rectSize1, ImageLockMode.ReadWrite, bmp.PixelFormat);

            IntPtr ptr = bmpData1.Scan0;
            IntPtr ptr1 = bmpData.Scan0;
            // The 24bpp buffer is |Stride| × height bytes, where Stride is the row length padded
            // to a multiple of 4.
            int bytes1 = Math.Abs(bmpData1.Stride) * bmpTemp.Height;
            int temp1 = bmpTemp.Width * 3; // 图片一行占多少点3个字节图片每行为temp1
            // Each 1bpp row takes Stride bytes, which is at least width / 8.
            int bytes = bmpData.Stride;
            int bytes11 = bytes * bmpTemp.Height;
            byte[] rgb = new byte[bytes1];
            byte[] rgb1 = new byte[bytes11];

            /** 用以位于移动的方式由两边转到中间 **/
            byte[] bit = new byte[] { 0x80, 0x40, 0x20, 0x10, 0x8, 0x4, 0x2, 0x1 }; // 原始位 从最左边到最右边
            // Each bit1[n] is the complement of bit[n]. AND with it clears pixel n of a byte, OR
            // with bit[n] sets it, and 0x80 is the leftmost pixel.
            byte[] bit1 = new byte[] { 0x7F, 0xbf, 0xDF, 0xEF, 0xF7, 0XFB, 0xFD, 0xFE }; // 从最左边到最右边

            System.Runtime.InteropServices.Marshal.Copy(ptr, rgb, 0, bytes1);//复制内存到数组
            // The destination is read in too, so bytes the loop never writes keep the contents
            // LockBits returned.
            System.Runtime.InteropServices.Marshal.Copy(ptr1, rgb1, 0, bytes11);
            // Starts at 1, so every sample reads byte 1 of the BGR triple, the green channel, as
            // the pixel's brightness.
            int loc1 = 1;// 一值图象的指针
            int loc2 = 0;// 二值图象的指针

            for (int row = 0; row < bmpTemp.Height; row++)
            {
                // Each row starts at its own stride offset, so padding bytes at the end of the
                // previous row are skipped.
                loc2 = row * bytes;// bytes 为bitmapdata.stride 也即一行所占的字节数
                int column = 0;
                int bitIndex = 0;
                while (column < bmpTemp.Width)
                {
                    // After 8 pixels, moves on to the next output byte. bitIndex is the position within
                    // the current byte.
                    if (bitIndex == 8)
                    {
                        bitIndex = 0;
                        loc2++;//调到下一个位置
                    }
                    if (bitIndex == 0)
                    {
                        rgb1[loc2] = 0xff; ;//开始位置的位都置成1，解决开始位置反向只有一个字符点子的情况
                    }
                    // Green below 127 clears the bit, which is palette index 0 and black in the
                    // default 1bpp palette. Green of 127 or more sets it, index 1, white. Example:
                    // green 100 at bitIndex 2 turns 0xFF into 0xDF.
                    if (rgb[loc1] < 127)
                    {
                        //back
                        rgb1[loc2] = (byte)(rgb1[loc2] & bit1[bitIndex]);// 两个数按位与 
                    }
                    else
                    {
                        //fore
                        rgb1[loc2] = (byte)(rgb1[loc2] | bit[bitIndex]);// 两个数按位或
                    }

                    column++;
                    bitIndex++;
                    loc1 += 3;// 24位 也即三个字节表示一个点
                }
                // Skips the padding at the end of a 24bpp row. Because the width is a multiple of
                // 8, a row is 24·k bytes, already a multiple of 4, so this adds 0 here.
                loc1 += (bmpData1.Stride - temp1);
            }

            // Writes the packed bits back before unlocking. Only the 1bpp bitmap is returned; the
            // 24bpp copy is disposed.
            System.Runtime.InteropServices.Marshal.Copy(rgb1, 0, ptr1, bytes11);
            bmpTemp.UnlockBits(bmpData1);
            bmp.UnlockBits(bmpData);
            bmpTemp.Dispose();
            return bmp;
            

        }
        /// <summary>
        /// Returns a new bitmap just large enough to hold the image turned by angle degrees. The
        /// turn is clockwise on screen because GDI+ y points down, and the three-point DrawImage
        /// overload does the drawing.
        /// </summary>
        internal static Bitmap RotateImage(Bitmap image, float angle)
        {
            if (image == null)
                throw new ArgumentNullException("image");

            double srcwidth = image.Width;
            double srcheight = image.Height;

            double hudu = angle * System.Math.PI / 180; //将角度转换为弧度
            double hudu2 = hudu;
            // Negative angles are brought into range by whole turns, so -90 becomes 270 degrees.
            while (hudu2 < 0)
            {
                hudu2 = hudu2 + 2 * System.Math.PI;
            }

            double dwidth, dwidth1, dwidth2, dheight, dheight1;
            // For a w×h image the bounding box is (w·|cos| + h·|sin|) wide by (w·|sin| + h·|cos|)
            // high. The first and third quadrants use one pairing of sides with sin and cos, the
            // second and fourth the other, and both give these sums. Example at 0 degrees for
            // 100×50: dwidth is 100, dwidth1 0, dwidth2 50 and dheight1 0, giving a 100×50 box.
            if ((hudu2 >= 0 & hudu2 < System.Math.PI / 2) || ((hudu2 >= System.Math.PI) && hudu2 < System.Math.PI * 1.5f))
            {
                dwidth = System.Math.Abs(System.Math.Cos(hudu2)) * srcwidth;
                dwidth1 = System.Math.Abs(System.Math.Sin(hudu2)) * srcwidth;
                dwidth2 = System.Math.Abs(System.Math.Cos(hudu2)) * srcheight;
                dheight1 = System.Math.Abs(System.Math.Sin(hudu2)) * srcheight;
            }
            else
            {
                dwidth = System.Math.Abs(System.Math.Sin(hudu2)) * srcheight;
                dwidth1 = System.Math.Abs(System.Math.Cos(hudu2)) * srcheight;
                dwidth2 = System.Math.Abs(System.Math.Sin(hudu2)) * srcwidth;
                dheight1 = System.Math.Abs(System.Math.Cos(hudu2)) * srcwidth;
            }
            dheight = dwidth1 + dwidth2;
            double dwidthTotal = dwidth + dheight1;

            // Rounded up so that no edge pixel is cut off.
            int nwidth = ((int)(System.Math.Ceiling(dwidthTotal)));
            int nheight = (int)System.Math.Ceiling(dheight);
            // The default 32bpp ARGB format leaves the corners the rotated image does not cover
            // transparent.
            Bitmap destImage = new Bitmap(nwidth, nheight);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(destImage))
            {


                // DrawImage maps the source's upper-left, upper-right and lower-left corners to
                // these three points, in that order. Each quadrant needs its own set because a
                // different corner touches each edge of the box. At 0 degrees for 100×50 the
                // points are (0,0), (100,0) and (0,50), a plain copy.
                System.Drawing.Point[] points;
                if (hudu2 >= 0 && hudu2 < System.Math.PI / 2)
                {
                    points = new System.Drawing.Point[]{

						new System.Drawing.Point((int)(dheight1),0),
						new System.Drawing.Point(nwidth,(int) dwidth1),
						new System.Drawing.Point(0,(int)dwidth2)
					};
                }
                else if (hudu2 >= System.Math.PI / 2 && hudu2 < System.Math.PI)
                {
                    points = new System.Drawing.Point[]{
						new System.Drawing.Point(nwidth,(int) dwidth1),
						new System.Drawing.Point((int)dwidth,nheight),
						new System.Drawing.Point((int)dheight1,0)
					};
                }
                else if (hudu2 >= System.Math.PI && hudu2 < System.Math.PI * 1.5)
                {
                    points = new System.Drawing.Point[]{
						new System.Drawing.Point((int)dwidth,nheight),
						new System.Drawing.Point(0,(int)dwidth2),
						new System.Drawing.Point(nwidth,(int) dwidth1)
					};
                }
                else
                {
                    points = new System.Drawing.Point[]{
						new System.Drawing.Point(0,(int)dwidth2),
						new System.Drawing.Point((int)dheight1,0),
						new System.Drawing.Point((int)dwidth,nheight)
					};
                }
                g.DrawImage(image, points);
            }
            return destImage;
        }
        /// <summary>
        /// Rewrites a 24bpp bitmap in place so that every pixel is pure black or white. Dither_Type
        /// selects error diffusion, a 6×6 clustered matrix, a 4×4 dispersed matrix, or a plain
        /// threshold for Default and any other value.
        /// </summary>
        internal static void DitherImage(Bitmap bmpSource, int Dither_Type)
        {  
            // Threshold levels from 0 to 255, tiled over the image by row j mod 6 and column i mod
            // 6.
            float[,] ClusteredPattern = { { 135, 165, 150, 120, 90, 105 }, { 180, 255, 240,  75,  0,  15 }, 
                 { 195, 210, 225,  60, 45,  30 }, { 120,  90, 105, 135, 165, 150 }, {  75,   0,  15, 180, 255, 240 }, { 60,  45,  30, 195, 210, 225 } };

            // Threshold levels tiled over the image by row j mod 4 and column i mod 4.
            float[,] DispersedPattern = { { 24,248, 40, 200 }, { 152, 88, 168, 104 }, 
									 { 56,216, 8, 232 }, { 184, 120, 136, 72  } };
            float pixel;

             IntPtr ptrSource;
            Rectangle rect = new Rectangle(0, 0, bmpSource.Width, bmpSource.Height);
            BitmapData lockSource =
                bmpSource.LockBits(rect, ImageLockMode.ReadWrite, bmpSource.PixelFormat);

            ptrSource = lockSource.Scan0;

            // Covers the whole buffer including row padding, Stride × height bytes.
            int lineBytes = lockSource.Stride * bmpSource.Height;
            // Bytes actually used per row. The rest, up to Stride, is padding and is skipped after
            // each row.
            int nWidth = bmpSource.Width * 3;

            Byte[] pixels = new byte[lineBytes];
            System.Runtime.InteropServices.Marshal.Copy(ptrSource, pixels, 0, lineBytes);

           switch (Dither_Type)
            {
                // Floyd–Steinberg error diffusion using two row buffers. aErrorIn holds the error
                // reaching the current row and aErrorOut collects error for the next one; the
                // values are handed over at the start of each row.
                case (int)DitherType.Diffusion:
                    float[] aErrorIn = new float[bmpSource.Width];
                    float[] aErrorOut = new float[bmpSource.Width];
                    float eIn;

                    for (int i = 0; i < bmpSource.Width; i++)
                    {
                        aErrorIn[i] = 0.0f;
                        aErrorOut[i] = 0.0f;
                    }

                    int pixelIdx = 0;
                  
                    for (int j = 0; j < bmpSource.Height; j++)
                    {
                        for (int i = 0; i < bmpSource.Width; i++)
                        {
                            aErrorIn[i] = aErrorOut[i];
                            aErrorOut[i] = 0.0f;
                        }

                        for (int i = 0; i < bmpSource.Width; i++)
                        {
                            // Grey level read in BGR byte order: 0.114·B + 0.587·G + 0.299·R, plus
                            // 0.5.
                            pixel = (0.114f * pixels[pixelIdx]) + (0.587f * pixels[pixelIdx + 1]) + (0.299f * pixels[pixelIdx + 2]) + 0.5f;

                            switch (Dither_Type)
                            {
                                // 3 is the numeric value of DitherType.Diffusion, the only case
                                // this inner switch handles.
                                case 3:
                                    aErrorIn[i] = pixel + aErrorIn[i];
                                    // A pixel plus its carried error above 128 becomes white,
                                    // otherwise black, and the remainder eIn is passed on.
                                    // Example: grey 100 with no incoming error becomes black with
                                    // eIn 100. The right neighbour then gains 43.75 (7/16), and
                                    // the pixels below-left, below and below-right gain 18.75,
                                    // 31.25 and 6.25.
                                    if (aErrorIn[i] > 128.0f)
                                    {
                                        pixel = 255.0f;
                                        eIn = (aErrorIn[i] - 255.0f);
                                    }
                                    else
                                    {
                                        pixel = 0;
                                        eIn = (aErrorIn[i] - 0);
                                    }
                                    // The edge tests drop error that would fall outside the image
                                    // instead of wrapping it into the next row.
                                    if (i < bmpSource.Width - 1) aErrorIn[i + 1] = aErrorIn[i + 1] + 0.4375f * eIn;
                                    if ((i < bmpSource.Width - 1) && (j < bmpSource.Height - 1))
                                        aErrorOut[i + 1] = aErrorOut[i + 1] + 0.0625f * eIn;
                                    if (j < bmpSource.Height - 1)
                                        aErrorOut[i] = aErrorOut[i] + 0.3125f * eIn;
                                    if ((i > 0) && (j < bmpSource.Height - 1))
                                        aErrorOut[i - 1] = aErrorOut[i - 1] + 0.1875f * eIn;
                                    break;
                            }

                            // The same value goes to B, G and R, leaving a grey pixel of 0 or 255.
                            pixels[pixelIdx++] = (byte)(pixel);
                            pixels[pixelIdx++] = (byte)(pixel);
                            pixels[pixelIdx++] = (byte)(pixel);
                        }
                        // Skips row padding. A 5-pixel row uses 15 bytes of a 16-byte stride, so 1
                        // is added.
                        pixelIdx += (lockSource.Stride - nWidth);
                    }

                    break;
                default:
                    pixelIdx = 0;
                    for (int j = 0; j < bmpSource.Height; j++)
                    {
                        for (int i = 0; i < bmpSource.Width; i++)
                        {

                            pixel = (0.114f * pixels[pixelIdx]) + (0.587f * pixels[pixelIdx + 1]) + (0.299f * pixels[pixelIdx + 2]) + 0.5f;

                            switch (Dither_Type)
                            {
                                // Plain threshold at mid-grey, used for Default and for any value
                                // not listed below.
                                default:
                                    if (pixel >= 127.5)
                                    {
                                        pixel = 255;
                                    }
                                    else
                                    {
                                        pixel = 0;
                                    }
                                    break;
                                case (int)DitherType.Clustered:
                                    // A pixel turns white when its grey level reaches the matrix
                                    // entry at its position. Flat grey 128, which is 128.5 after
                                    // the added 0.5, reaches 18 of the 36 entries, so half the
                                    // cells print white.
                                    if (pixel >= ClusteredPattern[j % 6, i % 6])
                                    {
                                        pixel = 255;
                                    }
                                    else
                                    {
                                        pixel = 0;
                                    }
                                    break;
                                case (int)DitherType.Dispersed:
                                    // Same rule with the 4×4 matrix. Flat grey 128 reaches 24, 40,
                                    // 88, 104, 56, 8, 120 and 72, which is 8 of the 16 entries.
                                    if (pixel >= DispersedPattern[j % 4, i % 4])
                                    {
                                        pixel = 255;
                                    }
                                    else
                                    {
                                        pixel = 0;
                                    }
                                    break;
                            }

                            pixels[pixelIdx++] = (byte)(pixel);
                            pixels[pixelIdx++] = (byte)(pixel);
                            pixels[pixelIdx++] = (byte)(pixel);
                        }
                        pixelIdx += (lockSource.Stride - nWidth);
                    }
                    break;
            }
           
           
            // The bitmap only changes here, when the buffer is copied back before UnlockBits.
            System.Runtime.InteropServices.Marshal.Copy(pixels, 0, ptrSource, lineBytes);
            bmpSource.UnlockBits(lockSource);


        }
        /// <summary>
        /// Sets up gp so that an ImageWidth×ImageHeight image drawn at the origin comes out turned
        /// by 90, 180 or 270 degrees and still within positive coordinates. Any other value leaves
        /// gp unchanged, and this must be called before drawing.
        /// </summary>
        internal static void GraphicsRotation(Graphics gp, int Rotation, int ImageWidth, int ImageHeight)
        {
            switch (Rotation)
            {
                // The rotation acts on points before the translation, so (x, y) becomes
                // (ImageHeight − y, x) and the image fills 0..ImageHeight across and 0..ImageWidth
                // down.
                case 90:
                    gp.TranslateTransform(ImageHeight, 0F);
                    gp.RotateTransform(90F);
                    break;
                // Here (x, y) becomes (ImageWidth − x, ImageHeight − y).
                case 180:
                    gp.TranslateTransform(ImageWidth, ImageHeight);
                    gp.RotateTransform(180F);
                    break;
                // Here (x, y) becomes (y, ImageWidth − x).
                case 270:
                    gp.TranslateTransform(0F, ImageWidth);
                    gp.RotateTransform(270F);
                    break;
                case 0:
                    break;
                default:
                    break;
                    
            }
        }

        /// <summary>
        /// Returns true only when the file exists, is longer than 128 bytes and its header says 1
        /// bit per pixel. colorPlanes is not consulted.
        /// </summary>
        internal static bool PCXFileIsMonochrome(string FileName)
        {
            bool v;

            if (!File.Exists(FileName))
            {
                return false;
            }

            byte[] b = File.ReadAllBytes(FileName);

            PCXHeader header = new PCXHeader();
            MemoryStream msReader = new MemoryStream(b);
            int fs = (int)msReader.Length;

            // Get the binary reader for the stream...
            BinaryReader br = new BinaryReader(msReader);

            
            // A file of 128 bytes or less keeps the default header, whose bitsPerPixel of 0 makes
            // the result false.
            if (fs > 128)		//header exist
            {
                // Read the header in.
                msReader.Seek(0, SeekOrigin.Begin);


                header.manufacturer = br.ReadByte();
                header.version = br.ReadByte();
                header.encoding = br.ReadByte();
                header.bitsPerPixel = br.ReadByte();
                header.xMin = br.ReadInt16();
                header.yMin = br.ReadInt16();
                header.xMax = br.ReadInt16();
                header.yMax = br.ReadInt16();
                header.hResolution = br.ReadInt16();
                header.vResolution = br.ReadInt16();

                // Each palette byte is widened one-to-one into a char, so the string holds the raw
                // byte values.
                byte[] temp = br.ReadBytes(48);
                char[] chars = new char[48];
                for (int i = 0; i < 48; i++)
                {
                    chars[i] = (char)temp[i];
                }
                header.palette = new string(chars);

                header.videoMode = br.ReadByte();
                header.colorPlanes = br.ReadByte();
                header.bytesPerLine = br.ReadInt16();
                header.paletteType = br.ReadInt16();
                header.shResolution = br.ReadInt16();
                header.svResolution = br.ReadInt16();

                byte[] tempFill = br.ReadBytes(54);
                char[] charsFill = new char[54];
                for (int i = 0; i < 54; i++)
                {
                    charsFill[i] = (char)tempFill[i];
                }
                header.filler = new string(charsFill);
            }

            br.Close();
            msReader.Dispose();
            if (header.bitsPerPixel == 1)
            {
                v = true;
            }
            else
            {
                v = false;
            }
            return v;
        }
        /// <summary>
        /// Decodes a run-length-encoded PCX of 1 or 8 bits per pixel into a 24bpp bitmap, dithered
        /// the same way as in OpenImageFile. Returns null for a missing file, a header of 128 bytes
        /// or less, any other bit depth, or unusable dimensions.
        /// </summary>
        internal static Bitmap OpenPCXFileToBitmap(string FileName, int Dither_Type, bool AutoDither)
        {
            if (!File.Exists(FileName))
            {
                return null;
            }

            byte[] b = File.ReadAllBytes(FileName);

            PCXHeader header = new PCXHeader();
            MemoryStream msReader = new MemoryStream(b);
            int fs = (int)msReader.Length;

            // Get the binary reader for the stream...
            BinaryReader br = new BinaryReader(msReader);

            
            if (fs > 128)		//header exist
            {
                // Read the header in.
                msReader.Seek(0, SeekOrigin.Begin);


                header.manufacturer = br.ReadByte();
                header.version = br.ReadByte();
                header.encoding = br.ReadByte();
                header.bitsPerPixel = br.ReadByte();
                header.xMin = br.ReadInt16();
                header.yMin = br.ReadInt16();
                header.xMax = br.ReadInt16();
                header.yMax = br.ReadInt16();
                header.hResolution = br.ReadInt16();
                header.vResolution = br.ReadInt16();

                byte[] temp = br.ReadBytes(48);
                char[] chars = new char[48];
                for (int i = 0; i < 48; i++)
                {
                    chars[i] = (char)temp[i];
                }
                header.palette = new string(chars);

                header.videoMode = br.ReadByte();
                header.colorPlanes = br.ReadByte();
                header.bytesPerLine = br.ReadInt16();
                header.paletteType = br.ReadInt16();
                header.shResolution = br.ReadInt16();
                header.svResolution = br.ReadInt16();

                byte[] tempFill = br.ReadBytes(54);
                char[] charsFill = new char[54];
                for (int i = 0; i < 54; i++)
                {
                    charsFill[i] = (char)tempFill[i];
                }
                header.filler = new string(charsFill);
            }

            br.Close();
            msReader.Dispose();

            // Example: xMin 0 and xMax 639 give a width of 640.
            int bitmapWidth = header.xMax - header.xMin + 1;
            int bitmapHeght = header.yMax - header.yMin + 1;

            // Decoded bytes per scanline are planes × bytesPerLine, rounded up to a multiple of 4
            // to match a GDI+ row stride. For example, 1 × 81 gives 84. Only the first
            // planes × bytesPerLine of them are encoded in the file; the rest are zero padding.
            int linebyteWidth=header.colorPlanes * header.bytesPerLine;
            int encodedWidth = linebyteWidth;
            int remainder;
            int divisor = 4;

            Math.DivRem(linebyteWidth, divisor, out remainder);
            if (remainder > 0)
            {
                linebyteWidth = (linebyteWidth / divisor + 1) * divisor;
            }
            long totalBytes = (long)linebyteWidth * bitmapHeght;
            // A product above int.MaxValue, or a negative one from odd bounds, becomes -1 and is
            // rejected below.
            int numBytes = (totalBytes >= 0 && totalBytes <= int.MaxValue) ? (int)totalBytes : -1;

            if (bitmapWidth > 0 && bitmapHeght > 0 && numBytes >= 0)
            {

                int Line;
                byte[] ImagePixels = new byte[numBytes];


                // Only 1- and 8-bit images are decoded. Any other depth falls through to the final
                // null.
                if ((header.bitsPerPixel == 1) || (header.bitsPerPixel == 8))
                {
                    // cur indexes the decoded buffer, and cur1 reads the file starting at 128,
                    // just past the header.
                    int cur = 0;
                    int cur1 = 128;
                    int i1;
                    byte marker;
                    int count;

                    byte plaintext;
                    for (Line = 0; Line < bitmapHeght; ++Line)
                    {
                        i1 = 0;
                        while (i1 < encodedWidth && cur1 < fs)
                        {
                            marker = b[cur1++];
                            count = marker;
                            // A byte with its top two bits set marks a run: its low 6 bits give
                            // 0–63 repeats of the next byte, so 0xC3 0x7F writes 0x7F three times.
                            // Any other byte is a single literal value.
                            if ((count & 0xc0) == 0xc0)
                            {
                                count &= 0x3f;
                                // Stops if the file ends between a run marker and its value.
                                if (cur1 >= fs)
                                    break;
                                plaintext = b[cur1++];
                                for (int i = 0; i < count; ++i)
                                {
                                    ImagePixels[cur++] = plaintext;
                                    // A run is cut off at the end of the line, and its remaining
                                    // count is not carried into the next line.
                                    if (++i1 >= encodedWidth)
                                        break;
                                }
                            }
                            else
                            {
                                if (i1 > linebyteWidth)
                                    break;
                                ImagePixels[cur++] = (byte)count;
                                ++i1;
                            }
                        }
                        // The padding, and lines that end early because the data ran out, are
                        // filled with zeros, so every line keeps its offset.
                        if (i1 < linebyteWidth)
                        {
                            for (; i1 < linebyteWidth; ++i1)
                                ImagePixels[cur++] = 0;
                        }
                    }
                    Bitmap bmp1;
                   
                        if (header.bitsPerPixel == 1)
                        {
                            bmp1 = new Bitmap(bitmapWidth, bitmapHeght, PixelFormat.Format1bppIndexed);
                        }
                        else
                        {
                            bmp1 = new Bitmap(bitmapWidth, bitmapHeght, PixelFormat.Format8bppIndexed);
                        }

                        // Palette returns a copy, so changes only take effect when it is assigned
                        // back below.
                        ColorPalette colorPalette = bmp1.Palette;

                        // After the pixel data, a byte of 12 followed by 768 bytes is read as 256
                        // RGB entries. A 1bpp bitmap takes only the first 2. If that block is
                        // absent, the bitmap's default palette stays.
                        if (cur1 < fs)
                        {
                            byte marker1 = b[cur1++];
                            if (marker1 == 12 && cur1 + 256 * 3 <= fs)
                            {
                                int red, green, blue, alpha;
                                for (int i = 0; i < 256 && i < colorPalette.Entries.Length; ++i)
                                {
                                    red = b[cur1++];
                                    green = b[cur1++];
                                    blue = b[cur1++];
                                    alpha = 255;
                                    colorPalette.Entries[i] = Color.FromArgb(alpha, red, green, blue);
                                }
                            }

                        }
                        
                        bmp1.Palette = colorPalette;

                    // 图片大小 -> Rect
                    Rectangle Rect = new Rectangle(0, 0, bitmapWidth, bitmapHeght);

                    // 数据储存 BmpData 范围为 图片删格大小，可读写
                    BitmapData BmpData = bmp1.LockBits(Rect, ImageLockMode.ReadWrite, bmp1.PixelFormat);


                    IntPtr TempPtr = BmpData.Scan0;

                    int RowBytes = BmpData.Stride;

                    // Copies no more than the locked buffer holds. numBytes uses the padded line
                    // width, which can exceed stride × height when bytesPerLine is larger than the
                    // pixel width needs.
                    int copyBytes = Math.Min(numBytes, Math.Abs(RowBytes) * bitmapHeght);
                    System.Runtime.InteropServices.Marshal.Copy(ImagePixels, 0, TempPtr, copyBytes);
                    bmp1.UnlockBits(BmpData);

                    int DitherType0 = Dither_Type;
                    if (AutoDither)
                    {
                        DitherType0 = (int)DitherType.Diffusion;
                    }

                    // Drawing through the palette turns indexes into true colours in a 24bpp
                    // image, the format DitherImage requires.
                    Bitmap bmp = new Bitmap(bitmapWidth, bitmapHeght, PixelFormat.Format24bppRgb);
                    Graphics g = Graphics.FromImage(bmp);
                    g.DrawImage(bmp1, 0, 0, bitmapWidth, bitmapHeght);
                    g.Dispose();

                    bmp1.Dispose();

                    if (DitherType0 != (int)DitherType.Default)
                    {
                        ImageAccess.DitherImage(bmp, DitherType0);
                    }

                    return bmp;
                }



            }

            return null;
        }
    }
}
