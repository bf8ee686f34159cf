using System.IO;

namespace Zebra.Sdk.Graphics.Internal
{
    /// <summary>
    /// Turns an image into one bit a pixel by error diffusion (Floyd-Steinberg).
    /// </summary>
    internal static class DitheredImageProvider
    {
        /// <summary>
        /// Writes the image's rows to the output, one bit a pixel, most significant first, each row
        /// padded to whole bytes; a set bit is white, and so is the padding. Transparent pixels count
        /// as white.
        /// </summary>
        public static void GetDitheredImage(ZebraImageInternal image, Stream output)
        {
            int width = image.Width;
            int height = image.Height;
            int rowBytes = (width + 7) / 8;
            // The errors carried to the current row and to the next one, one slot of margin each side.
            int[] current = new int[width + 2];
            int[] next = new int[width + 2];
            for (int y = 0; y < height; y++)
            {
                int[] row = image.GetRow(y);
                byte[] bits = new byte[rowBytes];
                for (int x = 0; x < width; x++)
                {
                    int gray = Gray(row[x]) + current[x + 1] / 16;
                    bool white = gray >= 128;
                    int error = gray - (white ? 255 : 0);
                    current[x + 2] += error * 7;
                    next[x] += error * 3;
                    next[x + 1] += error * 5;
                    next[x + 2] += error;
                    if (white)
                    {
                        bits[x / 8] |= (byte)(0x80 >> (x % 8));
                    }
                }
                // The padding bits after the last pixel are white.
                if (width % 8 != 0)
                {
                    bits[rowBytes - 1] |= (byte)(0xFF >> (width % 8));
                }
                output.Write(bits, 0, rowBytes);

                int[] done = current;
                current = next;
                next = done;
                System.Array.Clear(next, 0, next.Length);
            }
        }

        /// <summary>
        /// The luminance of an ARGB pixel laid over white, 0 (black) to 255 (white).
        /// </summary>
        private static int Gray(int argb)
        {
            int alpha = (argb >> 24) & 0xFF;
            int luminance = (299 * ((argb >> 16) & 0xFF) + 587 * ((argb >> 8) & 0xFF) + 114 * (argb & 0xFF)) / 1000;
            return (luminance * alpha + 255 * (255 - alpha)) / 255;
        }
    }
}
