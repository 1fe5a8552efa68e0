// A stand-in for SkiaSharp.QrCode's QrCode image: computes the QR matrix with QRCoder and draws it with SkiaSharp into an encoded image.
using QRCoder;

namespace SkiaSharp.QrCode.Image;

public class QrCode(string content, Vector2Slim size, SKEncodedImageFormat format = SKEncodedImageFormat.Png, int quality = 100)
{
    public void GenerateImage(Stream outputImage, bool forceUtf8 = false, ECCLevel eccLevel = ECCLevel.L)
    {
        using var generator = new QRCodeGenerator();
        using var data = generator.CreateQrCode(content, Enum.Parse<QRCodeGenerator.ECCLevel>(eccLevel.ToString()), forceUtf8);
        var modules = data.ModuleMatrix;
        var count = modules.Count;

        using var surface = SKSurface.Create(new SKImageInfo(size.X, size.Y));
        var canvas = surface.Canvas;
        canvas.Clear(SKColors.White);
        var cell = Math.Min(size.X, size.Y) / (float)count;
        using var paint = new SKPaint { Color = SKColors.Black, IsAntialias = false };
        for (var row = 0; row < count; row++)
        {
            for (var column = 0; column < count; column++)
            {
                if (modules[row][column])
                {
                    canvas.DrawRect(column * cell, row * cell, cell, cell, paint);
                }
            }
        }

        using var image = surface.Snapshot();
        using var encoded = image.Encode(format, quality);
        encoded.SaveTo(outputImage);
    }
}
