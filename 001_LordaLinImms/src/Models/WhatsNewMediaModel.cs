/*
 * Data for a what's-new page: app version, release date, a page type that defaults to Text,
 * display text, and media slots. The slots are one video, one image and a list of images, each
 * item with a media type, URL and id.
 */
using System.Collections.Generic;

namespace LordaLin.Imms.Models;


public sealed class WhatsNewPageModel
{
    public string AppVersion { get; init; }
    public System.DateTime ReleaseDate { get; init; }
    public WhatsNewPageType PageModelType { get; init; } = WhatsNewPageType.Text;
    public WhatsNewMediaModel VideoMediaModel { get; init; }
    public WhatsNewMediaModel ImageMediaModel { get; init; }
    public ICollection<WhatsNewMediaModel> ImageMediaModels { get; init; }
    public string DisplayText { get; init; }
}

public sealed class WhatsNewMediaModel
{
    public WhatsNewMediaType MediaType { get; init; }

    public string MediaUrl { get; init; }

    public string MediaId { get; init; }
}
