/*
 * Kinds of stored annotation: an image or a text file.
 */
namespace LordaLin.Imms.Utilities
{
    public enum AnnotationType
    {
        Image,
        TextFile
    }
}
