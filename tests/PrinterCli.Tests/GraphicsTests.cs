/*
 * Covers the "graphic" job and the graphic converter behind it, which turns an image into a "~DG"
 * command. The command carries the name, the total bytes, the bytes per row and the bitmap as hex.
 * Image builds black-and-white bitmaps from a predicate. SaveImage writes them to temporary files
 * for the command-line runs. Convert calls the converter directly and returns its output as text.
 * The expected strings are traced from the bit layout: one bit per pixel, black set, and each row
 * padded to whole bytes.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using Zebra.Sdk.Graphics;
using Zebra.Sdk.Printer;

namespace PrinterCli.Tests
{
    public class GraphicsTests : IClassFixture<StandInFixture>
    {
        private readonly StandInFixture fixture;

        public GraphicsTests(StandInFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// A width x height image, black where black(x, y) holds, white elsewhere.
        /// </summary>
        private static Bitmap Image(int width, int height, Func<int, int, bool> black)
        {
            // SetPixel on every pixel is slow, but the images here are at most 16 × 16.
            Bitmap image = new Bitmap(width, height);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    image.SetPixel(x, y, black(x, y) ? Color.Black : Color.White);
                }
            }
            return image;
        }

        private static string SaveImage(Bitmap image, ImageFormat format)
        {
            // The extension is the format's name, so the same image can be saved once as PNG and
            // once as BMP.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "." + format);
            image.Save(file, format);
            return file;
        }

        /// <summary>
        /// What ConvertGraphic writes for the image, as text.
        /// </summary>
        private static string Convert(Bitmap image, int width, int height)
        {
            MemoryStream output = new MemoryStream();
            // A width and height of 0 leave the image at its own size. Output is collected in
            // memory and read back as ASCII.
            PrinterUtil.ConvertGraphic("E:IMG.GRF", ZebraImageFactory.GetImage(image), width, height, output);
            return Encoding.ASCII.GetString(output.ToArray());
        }

        [Fact]
        public void GraphicJobStoresTheImageOnThePrinterOrInALocalFile()
        {
            // A 10 × 2 image, black in columns 0–4. Each row is 11111 then 00000, padded to 16
            // bits: 11111000 00000000, or F8 00. Two rows give 4 bytes at 2 per row.
            Bitmap image = Image(10, 2, (x, y) => x < 5);
            string png = SaveImage(image, ImageFormat.Png), bmp = SaveImage(image, ImageFormat.Bmp);
            string saved = Path.GetTempFileName(), stored = fixture.Printer.FilePath("E:LOGO.GRF");
            try
            {
                Assert.Equal(0, ConsoleCapture.Run("graphic", png, "--name", "E:LOGO.GRF", "--printer", fixture.Address).ExitCode);
                // "-n" is the short form of "--name". The BMP of the same picture must give the
                // same bytes as the PNG.
                Assert.Equal(0, ConsoleCapture.Run("graphic", bmp, "-n", "E:LOGO.GRF", "--save", saved).ExitCode);
                // The job has closed the file: it can be opened with no sharing.
                new FileStream(saved, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
                // The header reads total bytes 4, bytes per row 2, then the 4 bytes as hex.
                Assert.Equal("~DGE:LOGO.GRF,4,2,F800F800", File.ReadAllText(saved));
                // The store happens after the program returns, so the test polls for the file, up
                // to two seconds.
                for (int i = 0; i < 100 && !File.Exists(stored); i++)
                {
                    System.Threading.Thread.Sleep(20);
                }
                // The printer keeps only the raw bitmap bytes, without the header or hex encoding.
                Assert.Equal(new byte[] { 0xF8, 0x00, 0xF8, 0x00 }, File.ReadAllBytes(stored));
            }
            finally
            {
                File.Delete(png);
                File.Delete(bmp);
                File.Delete(saved);
            }
        }

        [Theory]
        [InlineData("--width", "Must specify both width and height or neither.")]
        [InlineData(null, "not found")]
        public void OneSizeOnlyOrAMissingImageIsTheCommandsError(string size, string message)
        {
            string png = SaveImage(Image(8, 1, (x, y) => true), ImageFormat.Png);
            // The first case gives only "--width 10", with no height. The second names a file that
            // does not exist by adding ".missing" to a real image's path.
            string[] args = size == null ? new[] { "graphic", png + ".missing" } : new[] { "graphic", png, size, "10" };
            ConsoleCapture run = ConsoleCapture.Run(args);
            File.Delete(png);
            Assert.Equal(1, run.ExitCode);
            Assert.Contains(message, run.Error);
        }

        /// <summary>
        /// Black pixels are set bits and white ones clear; each row is padded with clear bits to whole
        /// bytes, and the header counts those bytes.
        /// </summary>
        [Theory]
        [InlineData(8, "~DGE:IMG.GRF,2,1,9224")]
        [InlineData(10, "~DGE:IMG.GRF,4,2,92402480")]
        public void RowsArePaddedToWholeBytesAndBlackIsASetBit(int width, string expected)
        {
            // Pixels are black where (x + y) % 3 == 0. At width 8, row 0 is black at x = 0, 3, 6,
            // giving 10010010 = 92, and row 1 at x = 2, 5, giving 00100100 = 24. At width 10, row
            // 0 is 1001001001 padded to 92 40, and row 1 is 0010010010 padded to 24 80.
            Assert.Equal(expected, Convert(Image(width, 2, (x, y) => (x + y) % 3 == 0), 0, 0));
        }

        [Theory]
        [InlineData(0, 0, "~DGE:IMG.GRF,2,1,")]
        [InlineData(20, 0, "~DGE:IMG.GRF,2,1,")]
        [InlineData(20, 5, "~DGE:IMG.GRF,15,3,")]
        public void BothSizesScaleTheImageAndTheHeaderCountsItsBytes(int width, int height, string header)
        {
            // The source is an all-black 4 × 2 image, so only the size changes between cases.
            // Width 20 alone leaves it unscaled (1 byte per row, 2 rows). 20 × 5 gives 20 bits,
            // padded to 3 bytes per row, times 5 rows = 15.
            string command = Convert(Image(4, 2, (x, y) => true), width, height);
            Assert.StartsWith(header, command);
            int total = int.Parse(header.Split(',')[1]);
            // The second header field is the total byte count. Each byte is two hex characters, so
            // the command length is fixed by the header.
            Assert.Equal(header.Length + 2 * total, command.Length);
        }

        [Fact]
        public void GrayIsDitheredToAMixOfBlackAndWhite()
        {
            // A 16 × 16 image in mid gray (128, 128, 128): 2 bytes per row and 32 bytes in all,
            // matching the header skipped below.
            Bitmap gray = new Bitmap(16, 16);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(gray))
            {
                g.Clear(Color.FromArgb(128, 128, 128));
            }
            string hex = Convert(gray, 0, 0).Substring("~DGE:IMG.GRF,32,2,".Length);
            int black = Enumerable.Range(0, 32).Sum(i => CountBits(System.Convert.ToByte(hex.Substring(2 * i, 2), 16)));
            // 256 pixels in all. Between 96 and 160 black, roughly 37 % to 63 %, shows a mix
            // rather than all black or all white.
            Assert.InRange(black, 96, 160);
        }

        private static int CountBits(byte b)
        {
            // Counts the set bits by testing each of the 8 bit positions.
            return Enumerable.Range(0, 8).Count(i => (b >> i & 1) == 1);
        }
    }
}
