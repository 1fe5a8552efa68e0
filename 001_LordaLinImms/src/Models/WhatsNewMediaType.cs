/*
 * Media kind of a What's New item: image or video.
 */
namespace LordaLin.Imms.Models
{
    public enum WhatsNewMediaType
    {
        Image = 0,
        Video = 1,
    }
}
