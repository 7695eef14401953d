/*
 * Loads an image file and moves its pixels between a Bitmap and a flat byte array with one byte
 * per pixel, row after row. The path constructor reads the size and, for any format but 1bpp,
 * fills ImageArr at once. ArrayToImage later turns ImageArr, Height and Width back into an 8bpp
 * grey bitmap. Bmp1BppToArray instead reads a 1bpp BMP file's raw pixel bytes straight from disk.
 * Img is shared by these methods and is released by Dispose.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.IO;
namespace AlleNo
{
    internal class ImageProcess
    {
        /// <summary>
        /// Source bitmap opened from a path; it is replaced and disposed in Bmp1BppToArray.
        /// </summary>
        Bitmap Img;
        Bitmap ReImg;
        public int Height;
        public int Width;
        /// <summary>
        /// Pixels in row-major order at index row * Width + column; filled by ImageToArray and read
        /// by ArrayToImage.
        /// </summary>
        public byte[] ImageArr;
        public ImageProcess()
        { }
        /// <summary>
        /// 建構函數
        /// </summary>
        /// <param name="path">影像檔路徑</param>
        public ImageProcess(string path)
        {
            Img = new Bitmap(path);
            Height = Img.Height;
            Width = Img.Width;
            // For 1bpp images ImageArr is left null; their bits are read with Bmp1BppToArray.
            if (Img.PixelFormat != PixelFormat.Format1bppIndexed)
            {
                ImageToArray();
            }
        }
        /// <summary>
        /// 影像轉二進位陣列(圖片必須為灰階)
        /// </summary>
        /// <returns>影像二進位陣列</returns>

        public unsafe byte[] ImageToArray()
        {
            ImageArr = new byte[Height * Width];

            // Locking as 8bpp indexed makes each pixel one byte in the locked buffer.
            BitmapData bitData = Img.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);

            int stride = bitData.Stride;
            IntPtr scan = bitData.Scan0;
            int nDataWidght = Img.Width;
            // Row padding to skip, since the stride is rounded up to a multiple of four bytes:
            // width 10 gives stride 12 and 2 padding bytes.
            int nOffsit     = stride - nDataWidght;
            int Count       = 0;
            byte* p = (byte*)scan;

            for (int i = 0; i < Height; ++i)
            {
                for (int j = 0; j < Width; ++j)
                {
                    ImageArr[Count] = *p;
                    p++;
                    Count++;
                }
                p += nOffsit;
            }

            Img.UnlockBits(bitData);

            return ImageArr;
        }
        /// <summary>
        /// 將1位元BMP 轉為位元組陣列
        /// </summary>
        public byte[] Bmp1BppToArray(string BMPfile)
        {
            if (Img != null)
            {
                Img.Dispose();
            }
            // The bitmap is opened only for its size and released at once, so the file can be read
            // again as a raw stream below.
            Img = new Bitmap(BMPfile);
            Height = Img.Height;
            Width = Img.Width;
            Img.Dispose();
            byte[] ImgFileArray;
            int WidthStride = 0;
            List<byte> list = new List<byte>();
            int ArrayStart = 0;
            FileStream Imgfs = new FileStream(BMPfile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 8046);
            // The file header holds the offset of the pixel rows at byte 10. It is 62 for 14 bytes
            // of file header, 40 bytes of info header and a two-entry colour table, and more for a
            // larger info header or colour table.
            byte[] FileHeader = new byte[14];
            Imgfs.Read(FileHeader, 0, FileHeader.Length);
            ArrayStart = BitConverter.ToInt32(FileHeader, 10);
            //設定檔案讀取位置，Position=ArrayStart，可以省略掉BMP Header;
            Imgfs.Seek(ArrayStart, SeekOrigin.Begin);
            //定義BMP Array 大小;
            ImgFileArray = new byte[Imgfs.Length - ArrayStart];
            //read BMP 所需要的DATA;
            Imgfs.Read(ImgFileArray, 0, ImgFileArray.Length);
            //關檔;
            Imgfs.Close();
            // Bytes of packed bits per row at one bit per pixel: width 20 gives 3.
            double db = Math.Ceiling(Convert.ToDouble(Width) / 8);
            WidthStride = Convert.ToInt16(db);
            // Padding bytes per stored row, found from the data length: with 3 bytes per row
            // padded to 4 and Height 10, (40 - 30) / 10 = 1, so stored row g starts at g * 4.
            int suff = (ImgFileArray.Length - Height * WidthStride) / Height;
            // BMP rows are stored bottom-up, so starting at the last stored row yields the image
            // top-down; the result holds Height * WidthStride bytes with the padding dropped.
            for (int g = (Height - 1); g >= 0; g--)
            {
                for (int h = 0; h < WidthStride; h++)
                {
                    list.Add(ImgFileArray[g * WidthStride + g * suff + h]);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// 二進位陣列轉影像
        /// </summary>
        /// <returns>影像</returns>

        public unsafe Bitmap ArrayToImage()
        {
            // The bytes are grey levels, so the new 8bpp image gets a grey ramp as its palette:
            // entry n is the grey n, n, n.
            ReImg = new Bitmap(Width, Height, PixelFormat.Format8bppIndexed);
            ColorPalette palette = ReImg.Palette;
            for (int i = 0; i < 256; i++)
            {
                palette.Entries[i] = Color.FromArgb(i, i, i);
            }
            ReImg.Palette = palette;

            // Writes ImageArr back in the order ImageToArray read it, skipping the stride padding
            // of each row; ImageArr must already hold Height * Width bytes.
            BitmapData bitData = ReImg.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);

            int stride = bitData.Stride;
            IntPtr scan = bitData.Scan0;
            int nDataWidght = ReImg.Width;
            int nOffsit = stride - nDataWidght;

            int Count = 0;
            byte* p = (byte*)scan;

            for (int i = 0; i < Height; ++i)
            {
                for (int j = 0; j < Width; ++j)
                {
                    *p = ImageArr[Count];
                    p++;
                    Count++;
                }
                p += nOffsit;
            }

            ReImg.UnlockBits(bitData);
            return ReImg;
        }

        public void Dispose()
        {
            try
            {
                // Img is null after the parameterless constructor; the empty catch absorbs the
                // exception this raises.
                Img.Dispose();
            }
            catch (Exception)
            {
            }
        }
    }
}
