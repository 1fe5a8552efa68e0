// A stand-in for SkiaSharp.QrCode's Vector2Slim: the pixel width and height of a QR image.
namespace SkiaSharp.QrCode.Image;

public readonly record struct Vector2Slim(int X, int Y);
