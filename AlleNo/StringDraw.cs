/*
 * Renders a text string into a monochrome bitmap and offers static helpers that turn colour
 * bitmaps into black and white. CreateStringImage draws the string with the set colours, font and
 * alignment, either on an image of the set size or, in batch mode, on one sized to the measured
 * text. When cutting is asked for, ImageToArray copies the drawn image into the ImageArr field and
 * ImageCutting then reads that field to trim blank columns, so they must run in that order. The
 * drawn image is then thresholded to 1bpp by BitmapTo1Bpp. DitherImage rewrites a 24bpp bitmap in
 * place as black and white using ordered or error-diffusion dithering.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace AlleNo
{
    internal class StringDraw
    {
        private string Str;
        private Color StrCol;
        private Color BacCol;
        /// <summary>
        /// Grey levels of the last drawn image by [row, column], where 255 counts as blank; written
        /// by ImageToArray and read by the cutting methods.
        /// </summary>
        private int[,] ImageArr;
        private int width;
        private int height;
        private string[] LineArray;
        private Font[] TypeArray;

        public int ImageWidth
        {
            set { width = value; }
            get { return width; }
        }
        public int ImageHeight
        {
            set { height = value; }
            get { return height; }
        }
        public string[] Line
        {
            set { LineArray = value; }
            get { return LineArray; }
        }
        public Font[] Type
        {
            set { TypeArray = value; }
            get { return TypeArray; }
        }
        public Color BackColor
        {
            set { BacCol = value; }
            get { return BacCol; }
        }
        public Color StringColor
        {
            set { StrCol = value; }
            get { return StrCol; }
        }
        public string String
        {
            set { Str = value; }
            get { return Str; }
        }
        /// <summary>
        /// Dither_Type 1 and 2 choose ordered dithering with a 6x6 or 4x4 threshold matrix and 3
        /// chooses error diffusion. Any other value leaves each pixel as its rounded grey level.
        /// The bitmap is read as three bytes per pixel.
        /// </summary>
        public static void DitherImage(Bitmap bmpSource, int Dither_Type)
        {
            float[,] threshold6x6 = {
            { 135, 165, 150, 120, 90,  105 },
            { 180, 255, 240, 75,  0,   15 },
            { 195, 210, 225, 60,  45,  30 },
            { 120, 90,  105, 135, 165, 150 },
            { 75,  0,   15,  180, 255, 240 },
            { 60,  45,  30,  195, 210, 225 }
        };
            float[,] threshold4x4 = { { 17, 255, 34, 187 }, { 153, 85, 170, 102 }, { 51, 221, 0, 238 }, { 187, 119, 136, 68 } };
            // Lock the source image
            Rectangle rect = new Rectangle(0, 0, bmpSource.Width, bmpSource.Height);
            BitmapData bmpSourceData = bmpSource.LockBits(rect, ImageLockMode.ReadWrite, bmpSource.PixelFormat);

            float e;
            // Get the address of the first line
            IntPtr ptrSource = bmpSourceData.Scan0;
            // Rows are padded to the stride, a multiple of four bytes, so the buffer is Stride
            // times Height and each row's padding is skipped below.
            int bmpSize = bmpSourceData.Stride * bmpSource.Height;
            byte[] vetSource = new byte[bmpSize];
            Marshal.Copy(ptrSource, vetSource, 0, bmpSize);

            // Allocator memory for dithering process
            float[] vetError = new float[bmpSource.Width];
            // vetError carries the error pushed into the current row and vetNextError collects
            // error for the row below, one entry per column.
            float[] vetNextError = new float[bmpSource.Width];
            float error;
            int i;
            // Vectors with zero initialization
            for (i = 0; i < bmpSource.Width; i++)
            {
                vetError[i] = 0;
                vetNextError[i] = 0;
            }


            int indice = 0, j = 0;

            // Dithering process
            for (; j < bmpSource.Height; j++)
            {
                // At the start of each row the collected error becomes the current row's error and
                // the buffer for the next row is cleared.
                if (Dither_Type == 3)
                {
                    for (int x = 0; x < bmpSource.Width; x++)
                    {
                        vetError[x] = vetNextError[x];
                        vetNextError[x] = 0;
                    }
                }
                for (int m = 0; m < bmpSource.Width; m++)
                {
                    // Luminance from the blue, green and red bytes in that order, as 24bpp pixels
                    // store them; the 0.5 rounds the later truncating cast to byte.
                    e = 0.114f * vetSource[indice + 0] +
                    0.587f * vetSource[indice + 1] +
                    0.299f * vetSource[indice + 2] + 0.5f;
                    switch (Dither_Type)
                    {
                        case 1:
                            // The pixel turns white where its grey level reaches the matrix entry
                            // for its row and column modulo 6: row 7, column 2 compares with
                            // threshold6x6[1, 2] = 240.
                            if (e >= threshold6x6[j % 6, m % 6])
                                e = 255;
                            else
                                e = 0;
                            break;
                        case 2:
                            if (e >= threshold4x4[j % 4, m % 4])
                                e = 255;
                            else
                                e = 0;
                            break;
                        case 3:
                            // Adds the error carried in, then thresholds at 128. Grey 100 with 40
                            // carried in gives 140, so the pixel is white and the error is 140 -
                            // 255 = -115. The right neighbour then receives 7/16 of it, about
                            // -50.3.
                            vetError[m] = e + vetError[m];
                            if (vetError[m] > 128)
                            {
                                e = 255; error = vetError[m] - 255;
                            }
                            else
                            {

                                e = 0; error = vetError[m] - 0;
                            }
                            // Error is spread 7/16 to the right, 1/16 below right, 5/16 below and
                            // 3/16 below left, the Floyd–Steinberg weights. Shares that would fall
                            // outside the image at its edges are dropped.
                            if (m < bmpSource.Width - 1) vetError[m + 1] = vetError[m + 1] + 7.0f / 16.0f * error;
                            if ((m < bmpSource.Width - 1 && j < bmpSource.Height - 1)) vetNextError[m + 1] = vetNextError[m + 1] + 1.0f / 16.0f * error;
                            if (j < bmpSource.Height - 1) vetNextError[m] = vetNextError[m] + 5.0f / 16.0f * error;
                            if (m > 0 && j < bmpSource.Height - 1) vetNextError[m - 1] = vetNextError[m - 1] + 3.0f / 16.0f * error;
                            break;

                    }
                    // The same value goes into all three bytes, so the pixel becomes grey, black
                    // or white.
                    vetSource[indice++] = (byte)e;
                    vetSource[indice++] = (byte)e;
                    vetSource[indice++] = (byte)e;

                }
                // Skips the row padding between Width * 3 and the stride.
                indice += bmpSourceData.Stride - bmpSource.Width * 3;
            }
            Marshal.Copy(vetSource, 0, ptrSource, bmpSize);
            bmpSource.UnlockBits(bmpSourceData);
        }
        private static Bitmap AnyBitmapTo1Bits(Bitmap bmpSource)
        {
            // Width is rounded up to a multiple of 8, so 13 becomes 16 and each row fills whole
            // target bytes. Such a 24bpp row is a multiple of 24 bytes, so the source stride
            // equals Width * 3, which bmpSourceSize relies on.
            int desiredWidth = (bmpSource.Width + 7) / 8 * 8;
            int desiredHeight = bmpSource.Height;

            IntPtr ptrSource;
            IntPtr ptrTarget;
            //将非1位图转成24位位图 
            Bitmap bmpSource2 = new Bitmap(desiredWidth, desiredHeight, PixelFormat.Format24bppRgb);
            Bitmap bmpTarget;


            Graphics g = Graphics.FromImage(bmpSource2);
            // The source is stretched to the rounded width, so a width that is not a multiple of 8
            // is slightly widened rather than padded.
            g.DrawImage(bmpSource, 0, 0, desiredWidth, desiredHeight);
            g.Dispose();
            bmpTarget = new Bitmap(desiredWidth, desiredHeight, PixelFormat.Format1bppIndexed);

            //锁定位图 
            Rectangle rect = new Rectangle(0, 0, bmpSource2.Width, bmpSource2.Height);
            BitmapData bmpSourceData = bmpSource2.LockBits(rect, ImageLockMode.ReadOnly, bmpSource2.PixelFormat);
            BitmapData bmpTargetData = bmpTarget.LockBits(rect, ImageLockMode.ReadWrite, bmpTarget.PixelFormat);
            ptrSource = bmpSourceData.Scan0;
            ptrTarget = bmpTargetData.Scan0;

            int bmpSourceSize = bmpSource2.Width * bmpSource2.Height * 3;
            int bmpTargetSize = bmpTargetData.Stride * bmpSource2.Height;

            byte[] vetSource = new byte[bmpSourceSize];
            byte[] vetTarget = new byte[bmpTargetSize];

            byte[] bitTable = { 128, 64, 32, 16, 8, 4, 2, 1 };       //这个数组用于在循环当中优化时间,亮度标准可以自己选择,最好使用TSV 
            // bitTable sets bit p2 counting from the most significant bit; bitTable2 holds the
            // inverse masks that clear it.
            byte[] bitTable2 = { 127, 255 - 64, 255 - 32, 255 - 16, 255 - 8, 255 - 4, 255 - 2, 255 - 1 };
            Marshal.Copy(ptrSource, vetSource, 0, bmpSourceSize);
            Marshal.Copy(ptrTarget, vetTarget, 0, bmpTargetSize);

            int indice = 0;
            int indice2 = 0;

            //开始转换图片格式 
            for (int j = 0; j < bmpSource2.Height; j++)
            {
                indice2 = j * bmpTargetData.Stride;                           //注意, 目的图片由于是1位位图, 因此不能用j * desiredWidth 来计算偏移 
                int p1 = 0;
                int p2 = 0;
                while (p1 < bmpSource2.Width)
                {
                    // After eight pixels the next target byte is started. Each byte is first set
                    // to all ones, then a bit is cleared for each dark pixel.
                    if (p2 == 8)
                    {
                        p2 = 0;
                        indice2++;
                    }
                    if (p2 == 0)
                    {
                        vetTarget[indice2] = 0xff;
                    }
                    // Only the first byte of the pixel, blue in 24bpp, is tested: below 127 gives
                    // a 0 bit, otherwise a 1 bit.
                    if (vetSource[indice] < 127)
                    {
                        vetTarget[indice2] &= bitTable2[p2];
                    }
                    else
                    {
                        vetTarget[indice2] |= bitTable[p2];
                    }

                    p1++;
                    p2++;
                    indice += 3;
                }
            }

            Marshal.Copy(vetTarget, 0, ptrTarget, bmpTargetSize);
            bmpSource2.UnlockBits(bmpSourceData);
            bmpTarget.UnlockBits(bmpTargetData);
            bmpSource2.Dispose();
            return bmpTarget;
        }
        private unsafe void ImageToArray(Bitmap bmpSource)
        {
            // Keeps only the first byte of each 24bpp pixel, which is the blue channel.
            ImageArr = new int[bmpSource.Height, bmpSource.Width];
            BitmapData bitData = bmpSource.LockBits(new Rectangle(0, 0, bmpSource.Width, bmpSource.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            int stride = bitData.Stride;
            IntPtr scan = bitData.Scan0;
            int nDataWidght = bmpSource.Width * 3;
            // Row padding beyond the Width * 3 pixel bytes.
            int nOffsit = stride - nDataWidght;
            byte* p = (byte*)scan;

            for (int i = 0; i < bmpSource.Height; ++i)
            {
                for (int j = 0; j < bmpSource.Width; ++j)
                {
                    ImageArr[i, j] = *p;
                    p += 3;
                }
                p += nOffsit;
            }

            bmpSource.UnlockBits(bitData);
        }
        /// <summary>
        /// Scans columns from both sides for the first one holding a value other than 255, then
        /// keeps one blank column of margin on each side. Width 100 with ink in columns 10 to 80
        /// gives CutL 9 and CutR 18, which keeps columns 9 to 81. A zero in CutLeft and CutRight
        /// means nothing was found yet, so when there is no ink nothing is cut.
        /// </summary>
        private Bitmap ImageCutting()
        {
            int Width = ImageArr.GetLength(1);
            int Height = ImageArr.GetLength(0);
            int CutLeft = 0, CutRight = 0, CutL = 0, CutR = 0;

            for (int x = 0; x < Width; x++)
            {
                for (int y = 0; y < Height; y++)
                {
                    if (ImageArr[y, x] != 255 && CutLeft == 0)
                    {
                        CutLeft = x;
                    }
                    if (ImageArr[y, Width - 1 - x] != 255 && CutRight == 0)
                    {
                        CutRight = Width - 1 - x;
                    }
                }
            }
            if (CutLeft > 1)
            {
                CutL = CutLeft - 1;
            }
            if (CutRight < Width - 2 && CutRight > 0)
            {
                CutR = Width - 1 - CutRight - 1;
            }
            return CuttingBitmap(CutL, CutR);
        }
        /// <summary>
        /// Copies columns Cutleft through Width - Cutright - 1 of ImageArr into a new 24bpp bitmap,
        /// writing each grey value to all three channels. If no column remains, a blank bitmap is
        /// returned.
        /// </summary>
        private unsafe Bitmap CuttingBitmap(int Cutleft, int Cutright)
        {
            int Width = ImageArr.GetLength(1);
            int Height = ImageArr.GetLength(0);
            Bitmap img = new Bitmap(Height, Width);
            int CWidth = Width - Cutleft - Cutright;
            if (CWidth < 1)
            {
                return img;
            }
            Bitmap bmpCutting = new Bitmap(CWidth, Height, PixelFormat.Format24bppRgb);
            BitmapData bitData = bmpCutting.LockBits(new Rectangle(0, 0, CWidth, Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            int stride = bitData.Stride;
            IntPtr scan = bitData.Scan0;
            int nDataWidght = CWidth * 3;
            int nOffsit = stride - nDataWidght;
            byte* p = (byte*)scan;

            for (int i = 0; i < Height; ++i)
            {
                for (int j = Cutleft; j < Width - Cutright; ++j)
                {
                    *p = (byte)ImageArr[i, j];
                    *(p + 1) = (byte)ImageArr[i, j];
                    *(p + 2) = (byte)ImageArr[i, j];
                    p += 3;
                }
                p += nOffsit;
            }
            bmpCutting.UnlockBits(bitData);
            return bmpCutting;
        }
        /// <summary>
        /// Thresholds each pixel by GDI+ brightness: 0.5 or more sets its bit, with the leftmost
        /// pixel in the most significant bit. Pixel x = 10 lands in byte 1 with mask 0x80 &gt;&gt;
        /// 2 = 0x20. Each row is built in its own array and copied to Scan0 + Stride * y, so the
        /// padding bytes are left as LockBits gave them.
        /// </summary>
        public static Bitmap BitmapTo1Bpp(Bitmap img)
        {
            int w = img.Width;
            int h = img.Height;
            Bitmap bmp = new Bitmap(w, h, PixelFormat.Format1bppIndexed);
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadWrite, PixelFormat.Format1bppIndexed);
            for (int y = 0; y < h; y++)
            {
                byte[] scan = new byte[(w + 7) / 8];
                for (int x = 0; x < w; x++)
                {
                    if (img.GetPixel(x, y).GetBrightness() >= 0.5)
                        scan[x / 8] |= (byte)(0x80 >> (x % 8));
                }
                Marshal.Copy(scan, 0, (IntPtr)((long)data.Scan0 + data.Stride * y), scan.Length);
            }
            bmp.UnlockBits(data);
            return bmp;
        }
        /// <summary>
        /// Returns null for a null or empty string. The first bitmap is made from the width and
        /// height fields before the mode is checked, so both must be positive on entry in either
        /// mode. In batch mode those fields are then overwritten with the measured size, so
        /// ImageWidth and ImageHeight report it afterwards. Both paths end in BitmapTo1Bpp, so any
        /// bitmap returned is 1bpp.
        /// </summary>
        public Bitmap CreateStringImage(Font font, bool VCenter, bool HCenter, bool Batch, bool cut)
        {
            if (Str == null || Str == "")
            {
                return null;
            }
            Bitmap img = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            Graphics g = Graphics.FromImage(img);

            if (Batch)
            {
                StringFormat format = StringFormat.GenericTypographic;
                format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
                // Width is measured with the default format and height with the typographic format
                // that also counts trailing spaces, each rounded up to whole pixels. The first
                // bitmap and Graphics serve only for this measuring.
                width = Convert.ToInt32(Math.Ceiling(g.MeasureString(Str, font).Width));
                height = Convert.ToInt32(Math.Ceiling(g.MeasureString(Str, font, 0, format).Height));
                img = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                g = Graphics.FromImage(img);
                g.Clear(BacCol);
                Rectangle rec = new Rectangle(0, 0, width, height);

                // Both brush colours are StrCol, so the gradient paints one solid colour.
                System.Drawing.Drawing2D.LinearGradientBrush brush = new System.Drawing.Drawing2D.LinearGradientBrush(new Rectangle(0, 0, img.Width, img.Height), StrCol, StrCol, 1.2f, true);
                StringFormat strFormat = new StringFormat();

                // Maps the two flags to horizontal Alignment and vertical LineAlignment, centring
                // along each axis whose flag is set.
                if (VCenter && !HCenter)
                {
                    strFormat.Alignment = StringAlignment.Near;
                    strFormat.LineAlignment = StringAlignment.Center;
                }
                else if (HCenter && !VCenter)
                {
                    strFormat.Alignment = StringAlignment.Center;
                    strFormat.LineAlignment = StringAlignment.Near;
                }
                else if (HCenter && VCenter)
                {
                    strFormat.Alignment = StringAlignment.Center;
                    strFormat.LineAlignment = StringAlignment.Center;
                }
                else
                {
                    strFormat.Alignment = StringAlignment.Near;
                    strFormat.LineAlignment = StringAlignment.Near;
                }

                g.DrawString(Str, font, brush, rec, strFormat);
                // ImageToArray must fill ImageArr before ImageCutting reads it.
                if (cut == true)
                {
                    ImageToArray(img);
                    img = ImageCutting();
                }
                img = BitmapTo1Bpp(img);
                return img;
            }
            // Fixed-size path: draws into the bitmap of the set width and height.
            g.Clear(BacCol);

            Rectangle rec2 = new Rectangle(0, 0, width, height);
            System.Drawing.Drawing2D.LinearGradientBrush brush2 = new System.Drawing.Drawing2D.LinearGradientBrush(rec2, StrCol, StrCol, 1.2f, true);
            StringFormat strFormat2 = new StringFormat();
            if (VCenter == true)
            {
                strFormat2.LineAlignment = StringAlignment.Center;
            }
            else
            {
                strFormat2.LineAlignment = StringAlignment.Near;
            }
            if (HCenter == true)
            {
                strFormat2.Alignment = StringAlignment.Center;
            }
            else
            {
                strFormat2.Alignment = StringAlignment.Near;
            }

            g.DrawString(Str, font, brush2, rec2, strFormat2);
            if (cut == true)
            {
                ImageToArray(img);
                img = ImageCutting();
            }
            img = BitmapTo1Bpp(img);
            return img;
        }
    }
}
