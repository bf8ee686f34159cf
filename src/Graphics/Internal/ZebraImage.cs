using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Zebra.Sdk.Graphics.Internal
{
    /// <summary>
    /// This is the implementation of the ZebraImageI interface.  It stores
    /// a backing image as an instance variable.
    /// </summary>
    internal class ZebraImage : ZebraImageInternal, ZebraImageI, IDisposable
    {
        // Backing image
        private Image image;
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Create a ZebraImage from an Image.
        /// </summary>
        /// <param name="image">the image from which to construct the ZebraImage</param>
        public ZebraImage(Image image)
        {
            // A null image is rejected here, so every member can read image without a null check.
            this.image = image ?? throw new System.ArgumentException("image arg cannot be null");
        }

        /// <summary>
        /// Create a ZebraImage from an image file.
        /// </summary>
        /// <param name="imageFilePath">path of the image file from which to construct the ZebraImage</param>
        public ZebraImage(string imageFilePath)
        {
            if (imageFilePath == null) throw new System.ArgumentException("image path arg cannot be null");
            // The file is closed once it is copied into memory; the bitmap keeps that copy as the
            // source stream it needs for its whole lifetime.
            using (FileStream inputStream = new FileStream(imageFilePath, FileMode.Open, FileAccess.Read))
            {
                MemoryStream imageStream = new MemoryStream();
                inputStream.CopyTo(imageStream);
                image = new Bitmap(imageStream);
            }
            if (image == null) throw new IOException("unknown image type");
        }

        /// <summary>
        /// Create a ZebraImage from a Stream.
        /// </summary>
        /// <param name="imageStream">stream of the image from which to construct the ZebraImage</param>
        public ZebraImage(Stream imageStream)
        {
            image = new Bitmap(imageStream);
            if (image == null) throw new IOException("unknown image type");
        }

        /// <summary>
        /// Get the height of the image.
        /// </summary>
        public int Height
        {
            get
            {
                return image.Height;
            }
        }

        /// <summary>
        /// Get the width of the image.
        /// </summary>
        public int Width
        {
            get
            {
                return image.Width;
            }
        }

        /// <summary>
        /// Returns null for any row at or past Height. Each entry is one pixel as an ARGB int, read
        /// with GetPixel.
        /// </summary>
        public int[] GetRow(int rowIndex)
        {
            if (rowIndex >= Height) return null;
            int[] row = new int[Width];
            GetRGB(0, rowIndex, Width, 1, row, 0, Width);
            return row;
        }

        public void GetRGB(int startX, int startY, int width, int height, int[] rgbArray, int offset, int scanSize)
        {
            if (rgbArray == null) rgbArray = new int[offset + (height * scanSize)];
            int index = offset;
            int rowStart = offset;
            // Each output row starts scanSize entries after the previous one. For example, width 4
            // and scanSize 6 fill entries 0..3 and then 6..9, leaving 4 and 5 untouched.
            for (int y = startY; y < startY + height; y++)
            {
                for (int x = startX; x < startX + width; x++)
                {
                    // The cast means GetRGB works only while the backing image is a Bitmap; every
                    // constructor and ScaleImage keep it one.
                    rgbArray[index++] = ((Bitmap)image).GetPixel(x, y).ToArgb();
                }
                rowStart += scanSize;
                index = rowStart;
            }
        }

        public bool ScaleImage(int width, int height)
        {
            // A zero or negative size returns false and leaves the image unchanged.
            if (width <= 0 || height <= 0) return false;

            // Use a pixelformat that is likely to work for Image.FromStream
            PixelFormat pixelFormat = image.PixelFormat == PixelFormat.Undefined ? PixelFormat.Format32bppPArgb : image.PixelFormat;

            // Temporarily draw on a bitmap before saving into image
            using (Bitmap scaledImage = new Bitmap(width, height))
            {
                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(scaledImage))
                {
                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    var destinationRectangle = new Rectangle(0, 0, width, height);
                    // The whole source is stretched into the target rectangle, with each axis
                    // scaled on its own, so the aspect ratio is not kept.
                    graphics.DrawImage(image, destinationRectangle, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
                    // The clone is a separate bitmap, so it outlives the disposal of scaledImage
                    // at the end of the using block; the image it replaces is released.
                    image.Dispose();
                    image = scaledImage.Clone(destinationRectangle, pixelFormat);
                    return true;
                }
            }
        }

        /// <summary>
        /// Get a dithered version of this image in b64 encoded PNG format.  If the
        /// image is scaled or converted, you must call this method to get it in a
        /// form suitable for sending to a printer.
        /// </summary>
        /// <returns>dithered image in b64 PNG format</returns>
        public byte[] GetDitheredB64EncodedPng()
        {
            using (BinaryWriter bos = new BinaryWriter(new MemoryStream()))
            {
                WriteDitheredPng(bos.BaseStream);
                // The Base64 has no line breaks and is returned as UTF-8 bytes, so 3 PNG bytes
                // become 4 output bytes.
                return Encoding.UTF8.GetBytes(Convert.ToBase64String(((MemoryStream)bos.BaseStream).ToArray(), Base64FormattingOptions.None));
            }
        }

        /// <summary>
        /// Write a dithered version of this image in PNG format to a stream.
        /// </summary>
        /// <param name="destinationStream">the stream to write to</param>
        /// <exception cref="Exception">if an error occurs writing the image</exception>
        public void WriteDitheredPng(Stream destinationStream)
        {
            //The default Png encoder doesn't pick PNG 1BPP monochrome format so we need
            //to create a second image in that format and draw the dithered image into that.

            byte[] imageData;
            using (BinaryWriter bos = new BinaryWriter(new MemoryStream()))
            {
                DitheredImageProvider.GetDitheredImage(this, bos.BaseStream);
                imageData = ((MemoryStream)bos.BaseStream).ToArray();
            }

            //the data is in the correct one bit per pixel format, but it does not pad each pixel row
            //to full bytes, thus, misaligning all rows after row 0 if image width is not divisible by 8.
            //removepixelPaddingFromRaster works around this issue.
            int rowWidthInBytes = Width / 8 + (Width % 8 == 0 ? 0 : 1);
            // Format1bppIndexed rows are padded to Stride, a multiple of 4 bytes. A width of 10
            // gives a Stride of 4, while each dithered row is rowWidthInBytes = 2 bytes.
            using (Image bufferedImage = new Bitmap(image.Width, image.Height, PixelFormat.Format1bppIndexed))
            {
                // The dithered data is indexed with rowWidthInBytes and the bitmap with its
                // Stride, so each row is copied bit by bit from one layout to the other.
                RemovePixelPaddingFromRaster(Width, Height, new MemoryStream(imageData), bufferedImage, rowWidthInBytes);
                bufferedImage.Save(destinationStream, ImageFormat.Png);
            }
        }

        //remove padding, keying off of image width and height so the edge of the image is never moved,
        //doing the work directly on the images binary raster to increase performance.
        private void RemovePixelPaddingFromRaster(int width, int height, Stream ditheredBytes, Image bufferedImage, int rowWidthInBytes)
        {
            // Both casts assume that the streams passed in are MemoryStreams.
            byte[] ditheredBytesArray = ((MemoryStream)ditheredBytes).ToArray();
            byte[] outputBinaryRaster;
            BitmapData bufferedImageData = null;
            try
            {
                // The bitmap is locked in its own 1bpp format, so Stride and Scan0 describe the
                // packed raster. Every lock is released in the finally block.
                bufferedImageData = ((Bitmap)bufferedImage).LockBits(new Rectangle(0, 0, bufferedImage.Width, bufferedImage.Height), ImageLockMode.ReadWrite, bufferedImage.PixelFormat);
                outputBinaryRaster = new byte[bufferedImageData.Height * bufferedImageData.Stride];
                // The current raster is copied out first, so padding bytes keep their values and
                // each pixel overwrites only its own bit.
                Marshal.Copy(bufferedImageData.Scan0, outputBinaryRaster, 0, outputBinaryRaster.Length);


                byte bit = 0;
                for (int y = 0; y < bufferedImageData.Height; y++)
                {
                    for (int x = 0; x < bufferedImageData.Width; x++)
                    {

                        //get the bit that is to be set
                        bit = ditheredBytesArray[y * rowWidthInBytes + x / 8];
                        // Bits are read most significant first. Pixel x=9 reads byte 1 with the
                        // mask 1 << 6 = 0x40.
                        bit = (byte)((bit & (1 << (7 - (x % 8)))) == 0 ? 0 : 1);

                        //index to the byte in output array 
                        int outputArrayIndex = y * bufferedImageData.Stride + x / 8;

                        //set the bit in the output array
                        BitArray bitSet = new BitArray(new[] { outputBinaryRaster[outputArrayIndex] });
                        // BitArray numbers bits from the least significant, so index 7 - (x % 8)
                        // is the same bit as the mask used above.
                        bitSet.Set(7 - (x % 8), Convert.ToBoolean(bit));
                        bitSet.CopyTo(outputBinaryRaster, outputArrayIndex);
                    }
                }

                // The raster must be written back before UnlockBits, or the changes are lost.
                Marshal.Copy(outputBinaryRaster, 0, bufferedImageData.Scan0, outputBinaryRaster.Length);
            }
            finally
            {
                if (bufferedImageData != null)
                {
                    ((Bitmap)bufferedImage).UnlockBits(bufferedImageData);
                }
            }
        }

        // This code added to correctly implement the disposable pattern.
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing. With disposing false, the image is left alone.
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (image != null)
                        image.Dispose();
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Perform tasks associated with freeing, releasing or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Disposal happens only through this call.
            Dispose(true);
        }
    }
}
