// Stand-in for PdfLibCore.Enums' PageOrientations: the rotation a page is rendered with.
namespace PdfLibCore.Enums;

public enum PageOrientations
{
    Normal = 0,
    Rotated90CW = 1,
    Rotated180 = 2,
    Rotated90CCW = 3,
}
