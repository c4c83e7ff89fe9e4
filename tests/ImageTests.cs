/*
 * Tests the Image helpers on bitmaps built in memory: proportional shrinking to a maximum side,
 * centre cropping and saving in a format chosen by file extension. SaveBitmap writes into a fresh
 * temporary folder.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace Lorlarix.Tests
{
    public class ImageTests
    {
        [Fact]
        public void ConstrainImageShrinksTheLongerSideOnly()
        {
            // Limiting 200x100 to 50 scales both sides by 50/200, which gives 50x25. The portrait
            // case mirrors this, and GetImageMaxSize then reports the longer side, 50.
            Bitmap landscape = Image.ConstrainImage(new Bitmap(200, 100), 50);
            Assert.Equal(new Size(50, 25), landscape.Size);
            Bitmap portrait = Image.ConstrainImage(new Bitmap(100, 200), 50);
            Assert.Equal(new Size(25, 50), portrait.Size);
            Assert.Equal(50, Image.GetImageMaxSize(portrait));
            var small = new Bitmap(40, 30);
            // A bitmap already within the limit comes back as the same instance, not a copy.
            Assert.Same(small, Image.ConstrainImage(small, 50));
        }

        [Fact]
        public void CropToKeepsTheCentreAtTheNewSize()
        {
            // red, green and blue thirds: a square crop keeps the green one
            var bm = new Bitmap(300, 100);
            using (Graphics g = Graphics.FromImage(bm))
            {
                g.FillRectangle(Brushes.Red, 0, 0, 100, 100);
                g.FillRectangle(Brushes.Lime, 100, 0, 100, 100);
                g.FillRectangle(Brushes.Blue, 200, 0, 100, 100);
            }
            // The middle of the 300x100 image lies in the lime third, x 100 to 199. So whether the
            // centre is scaled or cut directly, pixel (10,10) of the 20x20 result must be lime.
            Bitmap cropped = Image.CropTo(bm, 20, 20);
            Assert.Equal(new Size(20, 20), cropped.Size);
            Assert.Equal(Color.Lime.ToArgb(), cropped.GetPixel(10, 10).ToArgb());
        }

        [Fact]
        public void SaveBitmapWritesPngAsIsAndElseJpeg()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            FileInfo png = Image.SaveBitmap(new Bitmap(10, 10), Path.Combine(dir, "a.png"), 50);
            FileInfo jpg = Image.SaveBitmap(new Bitmap(10, 10), Path.Combine(dir, "a.jpg"), 50);
            // The PNG signature and the JPEG start-of-image marker show that the format follows
            // the extension.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(png.FullName).Take(4));
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(jpg.FullName).Take(2));
        }
    }
}
