// Stand-in for ZXing.Net's System.Drawing binding: BarcodeReader, the served generic reader over System.Drawing.Bitmap.
using System.Drawing;

namespace ZXing;

public class BarcodeReader : BarcodeReader<Bitmap>
{
    public BarcodeReader()
        : base(null, bitmap => new BitmapLuminanceSource(bitmap), null)
    {
    }
}
