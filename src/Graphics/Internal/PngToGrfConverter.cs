using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Zebra.Sdk.Util.Internal;
using System.Windows.Media.Imaging;

namespace Zebra.Sdk.Graphics.Internal
{
    class PngToGrfConverter
    {
        /// <summary>
        /// Eight pixels are packed into each output byte.
        /// </summary>
        private static int DATA_SIZE = sizeof(byte) * 8;

        public static byte[] PngToGrf(Stream pngData)
        {
            try
            {
                // 1) Get an image and convert it to 1 bit zebra-friendly and PNG format
                //    PNG is required because of the stream copy scheme used to avoid file shenanigans
                using (MemoryStream pngMemoryStream = PngStreamToMemoryStream(pngData))
                {
                    using (Image image = Image.FromStream(pngMemoryStream))
                    {
                        // Any format other than 1bpp is dithered down. A 1bpp PNG is repacked
                        // directly.
                        if (image.PixelFormat != PixelFormat.Format1bppIndexed)
                        {
                            // 1A) Use DitheredImageProvider to convert to format ZebraImage
                            //     ZebraImage is policed to be Format1bppIndexed, but is subclassed to accommodate required utilities

                            MemoryStream memoryStream = new MemoryStream();
                            using (NaughtyBitOutputStream outputStream = new NaughtyBitOutputStream(memoryStream))
                            {
                                DitheredImageProvider.GetDitheredImage((ZebraImageInternal)ZebraImageFactory.GetImage(image), outputStream);

                                return memoryStream.ToArray();
                            }
                        }
                        else
                        {
                            // 1B) pngData stream provided to conversion method is already Format1bppIndexed
                            //     so duplicate the input with a new memorystream, supplementing the pointer to beginning
                            //     then sending it to the .NET BitmapImage conversion engine

                            pngMemoryStream.Position = 0;
                            // PreservePixelFormat keeps the 1bpp layout that WriteFile assumes.
                            BitmapSource bmpSrc = (new PngBitmapDecoder(pngMemoryStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default)).Frames.First();
                            return WriteFile(bmpSrc);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure, including decode errors, reaches the caller as IOException.
                throw new IOException(e.Message, e);
            }
        }

        private static byte[] WriteFile(BitmapSource bmpSrc)
        {
            // This value is in bits. For example, width 10 at 1 bpp gives 10.
            int stride = bmpSrc.PixelWidth * bmpSrc.Format.BitsPerPixel;

            // Rounds up to a 32-bit boundary and converts to bytes: 10 bits becomes 32 bits, which
            // is 4 bytes.
            int paddedStride = ((stride + 31) & ~31) >> 3;

            byte[] data = new byte[bmpSrc.PixelHeight * paddedStride];

            bmpSrc.CopyPixels(data, paddedStride, 0);

            using (MemoryStream memoryStream = new MemoryStream())
            {
                int width = bmpSrc.PixelWidth;
                int height = bmpSrc.PixelHeight;
                // Bytes written per row, rounded up. Width 10 gives 2.
                int rowBytes = width / DATA_SIZE;
                if ((width % DATA_SIZE) > 0) rowBytes++;

                int dataIndex = 0;

                for (int j = 0; j < height; j++)
                {
                    // Each source row starts paddedStride bytes after the previous one.
                    dataIndex = j * paddedStride;
                    for (int k = 0; k < rowBytes; k++)
                    {
                        // Inverted so that source pixels with a set bit come out clear, and clear
                        // ones come out set.
                        int output = Invert(data[dataIndex++]);
                        if (k == (rowBytes - 1))
                        {
                            // Clears the pad bits in the last byte of a row. Width 10 masks 6 bits
                            // with 0xC0, and width 16 masks none.
                            output = MaskOff(output, GetNumBitsToMask(DATA_SIZE, width));
                        }
                        memoryStream.WriteByte((byte)(output));
                    }
                }

                return memoryStream.ToArray();
            }
        }
        private static int GetNumBitsToMask(int dataSize, int realWidth)
        {
            // The outer modulo makes exact multiples of 8 give 0 instead of 8.
            return (dataSize - (realWidth % dataSize)) % dataSize;
        }

        private static int MaskOff(int input, int numBitsToMask)
        {
            return input & ((0xFF << numBitsToMask) & 0xFF) & 0xFF;
        }

        private static int Invert(int input)
        {
            return ~input & 0xFF;
        }

        /// <summary>
        /// Copies from the stream's current position to its end, then rewinds the copy so it can be
        /// decoded from the start.
        /// </summary>
        private static MemoryStream PngStreamToMemoryStream(Stream pngData)
        {
            MemoryStream memoryStream = new MemoryStream();

            int valueBeingCopied = 0;

            while ((valueBeingCopied = pngData.ReadByte()) != -1)
            {
                memoryStream.WriteByte((byte)valueBeingCopied);
            }
            memoryStream.Position = 0;

            return memoryStream;
        }
    }
}
