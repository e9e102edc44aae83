// Stand-in for OpenCvSharp4.Extensions (not served by the NuGet registry here): only the member
// ralrovo.exe calls. The Mat is encoded by OpenCV itself as BMP and read back by System.Drawing.
using System.Drawing;
using System.IO;

namespace OpenCvSharp.Extensions
{
    public static class BitmapConverter
    {
        public static Bitmap ToBitmap(Mat src)
        {
            using (var Akis = new MemoryStream(src.ToBytes(".bmp")))
            using (var Gecici = new Bitmap(Akis))
                return new Bitmap(Gecici);
        }
    }
}
