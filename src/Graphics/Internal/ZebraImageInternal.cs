namespace Zebra.Sdk.Graphics.Internal
{
    /// <summary>
    /// The pixels of an image, row by row, for dithering.
    /// </summary>
    internal interface ZebraImageInternal
    {
        int Width { get; }

        int Height { get; }

        /// <summary>
        /// One row of pixels as ARGB ints, or null past the last row.
        /// </summary>
        int[] GetRow(int rowIndex);
    }
}
