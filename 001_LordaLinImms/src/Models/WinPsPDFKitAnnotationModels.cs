/*
 * Annotation data named by WinPSPDFKit. Each annotation has a bounding box whose coordinates are
 * held as strings. Free-text annotations add contents; image annotations add base64 image data, a
 * description and a content type.
 */
namespace LordaLin.Imms.Models;

public abstract class WinPSPDFKitBaseAnnotationModel
{
    public BoundingBox Rect { get; init; }

    public sealed class BoundingBox
    {
        public string Left { get; init; }
        public string Top { get; init; }
        public string Width { get; init; }
        public string Height { get; init; }
    }
}

public sealed class WinPSPDFKitFreeTextAnnotationModel : WinPSPDFKitBaseAnnotationModel
{
    public string Contents { get; init; }
}

public sealed class WinPSPDFKitImageAnnotationModel : WinPSPDFKitBaseAnnotationModel
{
    public string Base64Image { get; init; }
    public string Description { get; init; }
    public string ContentType { get; init; }
}
