// Stand-in for ZXing.Net's System.Drawing binding: BitmapLuminanceSource, the luminance of a System.Drawing.Bitmap for the served ZXing.Net decoder.
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ZXing;

public class BitmapLuminanceSource : BaseLuminanceSource
{
    protected BitmapLuminanceSource(int width, int height)
        : base(width, height)
    {
    }

    public BitmapLuminanceSource(Bitmap bitmap)
        : base(bitmap.Width, bitmap.Height)
    {
        var width = bitmap.Width;
        var height = bitmap.Height;
        var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        try
        {
            var row = new byte[width * 4];
            for (var y = 0; y < height; y++)
            {
                Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                for (var x = 0; x < width; x++)
                {
                    // BGRA in memory; ITU-R BT.601 weights, transparent pixels count as white.
                    int b = row[x * 4], g = row[x * 4 + 1], r = row[x * 4 + 2], a = row[x * 4 + 3];
                    var luminance = (r * 19562 + g * 38550 + b * 7424) >> 16;
                    luminances[y * width + x] = (byte)(((luminance * a) >> 8) + (255 * (255 - a) >> 8));
                }
            }
        }
        finally
        {
            bitmap.UnlockBits(data);
        }
    }

    protected override LuminanceSource CreateLuminanceSource(byte[] newLuminances, int width, int height)
        => new BitmapLuminanceSource(width, height) { luminances = newLuminances };
}
