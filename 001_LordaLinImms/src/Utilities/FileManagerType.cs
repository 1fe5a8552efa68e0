/*
 * Kinds of file a file manager handles: full files or thumbnails.
 */
namespace LordaLin.Imms.Utilities
{
    public enum FileManagerType
    {
        File,
        Thumbnail
    }
}
