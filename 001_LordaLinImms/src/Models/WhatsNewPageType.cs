/*
 * Layout of a What's New page: one image, several images, text or video.
 */
namespace LordaLin.Imms.Models
{
    public enum WhatsNewPageType
    {
        Image = 0,
        MultiImage = 1,
        Text = 2,
        Video = 3,
    }
}
