/*
 * Coarse file category: Image, Video, Pdf, with Other as the catch-all.
 */
namespace LordaLin.Imms.Data.Extensions
{
    public enum FileType
    {
        Image,
        Video,
        Pdf,
        Other
    } // FileType
} // LordaLin.Imms.Data.Extensions
