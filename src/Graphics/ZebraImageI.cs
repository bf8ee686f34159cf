namespace Zebra.Sdk.Graphics
{
    /// <summary>
    /// An image that can be converted for a printer.
    /// </summary>
    public interface ZebraImageI
    {
        /// <summary>
        /// The width of the image in pixels.
        /// </summary>
        int Width { get; }

        /// <summary>
        /// The height of the image in pixels.
        /// </summary>
        int Height { get; }

        /// <summary>
        /// Stretches the image to the given size; returns false, leaving it unchanged, when either
        /// size is not above 0.
        /// </summary>
        bool ScaleImage(int width, int height);
    }
}
