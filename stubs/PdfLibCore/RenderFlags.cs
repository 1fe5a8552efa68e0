// Stand-in for PdfLibCore.Enums' RenderFlags: pdfium render options.
namespace PdfLibCore.Enums;

[Flags]
public enum RenderFlags
{
    None = 0,
    RenderAnnotations = 0x01,
}
