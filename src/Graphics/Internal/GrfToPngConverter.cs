/*
 * Turns packed one-bit-per-pixel data read from a stream into PNG bytes. GrfToPng builds a 1bpp
 * indexed bitmap through GetImage, then saves it as PNG and disposes it. GetImage copies the
 * locked pixel buffer out, sets each pixel from the next source bit in most-significant-first
 * order, and copies the buffer back before unlocking.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;

namespace Zebra.Sdk.Graphics.Internal
{
    class GrfToPngConverter
    {
        public static byte[] GrfToPng(Stream grfData, int width, int height)
        {
            using (var image = GetImage(grfData, width, height))
            {
                return ImageToByteArray(image);
            }
        }

        private static Image GetImage(Stream grfData, int width, int height)
        {
            int idx = 0;
            BitmapData bmd = null;
            Image img = new Bitmap(width, height, PixelFormat.Format1bppIndexed);
            try
            {
                bmd = ((Bitmap)img).LockBits(new Rectangle(0, 0, img.Width, img.Height), ImageLockMode.ReadWrite, img.PixelFormat);

                // The stride includes row padding, so the buffer is sized by stride rather than by
                // width, and padding bits keep their copied values.
                byte[] values = new byte[bmd.Height * bmd.Stride];
                Marshal.Copy(bmd.Scan0, values, 0, values.Length);

                int value = grfData.ReadByte();

                for (int row = 0; row < height; row++)
                {
                    for (int col = 0; col < width; col++)
                    {
                        bool bit = GetBit((byte)value, idx);
                        idx++;

                        // After bit 7 of a byte, the next source byte is fetched and reading
                        // starts again at its top bit.
                        if (idx > 7)
                        {
                            idx = 0;
                            value = grfData.ReadByte();
                        }

                        // Column col is in byte col / 8 of its row. BitArray index 0 is the lowest
                        // bit, so 7 - col % 8 puts column 0 in the top bit; col 10, for example,
                        // is byte 1, bit index 5. The bit is stored inverted.
                        int position = row * bmd.Stride + col / 8;
                        BitArray sourceBitArray = new BitArray(new byte[] { values[position] });
                        sourceBitArray.Set(7 - col % 8, !bit);
                        sourceBitArray.CopyTo(values, position);
                    }
                }

                Marshal.Copy(values, 0, bmd.Scan0, values.Length);
            }
            finally
            {
                if (bmd != null)
                {
                    ((Bitmap)img).UnlockBits(bmd);
                }
            }

            return img;
        }

        private static bool GetBit(byte b, int index)
        {
            // Index 0 selects the most significant bit, and index 2 gives mask 0x20.
            int mask = 1 << (7 - index);
            return (b & mask) != 0;
        }

        private static byte[] ImageToByteArray(Image image)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }
}
