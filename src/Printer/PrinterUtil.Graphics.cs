using System.IO;
using System.Text;
using Zebra.Sdk.Graphics;
using Zebra.Sdk.Graphics.Internal;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Printer
{
    public static partial class PrinterUtil
    {
        /// <summary>
        /// Writes the image as a ZPL download-graphic command (~DG) that stores it on the printer under
        /// the name: scaled first when both sizes are above 0, dithered to black and white, a set bit
        /// printing black.
        /// </summary>
        public static void ConvertGraphic(string nameOnPrinter, ZebraImageI image, int width, int height, Stream output)
        {
            if (width > 0 && height > 0)
            {
                image.ScaleImage(width, height);
            }
            byte[] data;
            using (MemoryStream bits = new MemoryStream())
            {
                DitheredImageProvider.GetDitheredImage((ZebraImageInternal)image, new NaughtyBitOutputStream(bits));
                data = bits.ToArray();
            }
            int rowBytes = (image.Width + 7) / 8;
            StringBuilder command = new StringBuilder();
            command.AppendFormat("~DG{0},{1},{2},", nameOnPrinter, data.Length, rowBytes);
            foreach (byte b in data)
            {
                command.Append(b.ToString("X2"));
            }
            byte[] bytes = Encoding.ASCII.GetBytes(command.ToString());
            output.Write(bytes, 0, bytes.Length);
            output.Flush();
        }
    }
}
