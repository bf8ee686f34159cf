using System.Drawing;
using System.IO;
using Zebra.Sdk.Graphics.Internal;

namespace Zebra.Sdk.Graphics
{
    /// <summary>
    /// A Factory class that creates implementations of ZebraImageI.
    /// </summary>
    public class ZebraImageFactory
    {
        /// <summary>
        /// Only the static GetImage overloads are meant to be used.
        /// </summary>
        private ZebraImageFactory() { }

        /// <summary>
        /// Gets a ZebraImage object from an Image object.
        /// </summary>
        /// <param name="image">the Image object containing the image and data.</param>
        /// <returns>a ZebraImage from the Image given.</returns>
        public static ZebraImageI GetImage(Image image)
        {
            // Each overload only wraps its source in ZebraImage. Any load or format error comes
            // from that constructor.
            return new ZebraImage(image);
        }

        /// <summary>
        /// Gets a ZebraImage object from a file.
        /// </summary>
        /// <param name="fullPath">the path to the file containing the image.</param>
        /// <returns>a ZebraImage from the file given.</returns>
        public static ZebraImageI GetImage(string fullPath)
        {
            return new ZebraImage(fullPath);
        }

        /// <summary>
        /// Gets a ZebraImage object from a Stream.
        /// </summary>
        /// <param name="imageData">the Stream containing the image.</param>
        /// <returns>a ZebraImage from the Stream given.</returns>
        public static ZebraImageI GetImage(Stream imageData)
        {
            return new ZebraImage(imageData);
        }
    }
}
