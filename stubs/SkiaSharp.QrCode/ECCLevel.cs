// A stand-in for SkiaSharp.QrCode's ECCLevel: the QR error-correction level (L 7 %, M 15 %, Q 25 %, H 30 %).
namespace SkiaSharp.QrCode;

public enum ECCLevel
{
    L,
    M,
    Q,
    H
}
