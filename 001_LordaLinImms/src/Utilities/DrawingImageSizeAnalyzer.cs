/*
 * Estimates whether an uncompressed image of the given size fits in the memory that is currently
 * free, using four bytes per pixel and the free-memory figure from the registered
 * IMemoryUsageProvider.
 */
using LordaLin.Imms.Diagnostics;

namespace LordaLin.Imms.Utilities;

public static class DrawingImageSizeAnalyzer
{
    public const int BytesPerPixel = 4;

    public static bool CanLoadBackingImage(double width, double height)
    {
        var availableMemory  = GetAvailableMemory();
        // For example, 4000 x 3000 pixels needs 48,000,000 bytes; the check fails when that equals
        // or exceeds free memory.
        var requiredMemory   = width * height * BytesPerPixel;
        var canLoadBackingSK = requiredMemory < availableMemory;
        
        Logging.GetLogger(typeof(DrawingImageSizeAnalyzer)).LogInformation
        (
            "Uncompressed image ({Width:N0} x {Height:N0}) size: {RequiredMemory:N0}, available memory: {AvailableMemory:N0}", width, height, requiredMemory, availableMemory
        );

        return canLoadBackingSK;
    }

    public static double GetAvailableMemory()
    {
        var _ = App.Services.GetRequiredService<IMemoryUsageProvider>()
                                    .GetMemoryUsage();
        
        return _.FreeMemory;
    }
}
