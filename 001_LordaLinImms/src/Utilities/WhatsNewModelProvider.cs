/*
 * Supplies a fixed set of what's-new page models built in code, one text page and one image page,
 * and derives the current what's-new version from them. Version takes the AppVersion of the model
 * with the latest ReleaseDate. Every call to GetModels, including the one inside Version, builds
 * new model objects.
 */
using System.Runtime.InteropServices;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

public static class WhatsNewModelProvider
{
    /// <summary>
    /// The text page's release time, 1716107048000 ms after the epoch, is 5000 ms later than the
    /// image page's, so this yields "3.5.43-00". First would throw on an empty list, which
    /// GetModels never returns.
    /// </summary>
    public static string Version => GetModels()
        .OrderByDescending(model => model.ReleaseDate)
        .First()
        .AppVersion;

    public static ICollection<WhatsNewPageModel> GetModels()
    {
        const int count = 2;
        List<WhatsNewPageModel> models = new(count);
        // The list is grown to two empty slots so the span below can fill them; every slot must be
        // assigned before return, and a new model needs both a higher count and its own slot.
        CollectionsMarshal.SetCount(models, count);
        // The span points into the list's current storage and is only used before the list is
        // returned.
        var span = CollectionsMarshal.AsSpan(models);

        span[0] = GetVersion3_5_43_0();
        span[1] = GetVersion3_5_42_0();

        return models;
    }

    private static WhatsNewPageModel GetVersion3_5_43_0()
    {
        return new WhatsNewPageModel
        {
            PageModelType = WhatsNewPageType.Text,
            AppVersion = "3.5.43-00",
            ReleaseDate = DateTime.UnixEpoch.AddMilliseconds(1716107048000),
            DisplayText =
                "Lorem ipsum dolor sit amet, consectetur adipiscing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua. Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo consequat. Duis aute irure dolor in reprehenderit in voluptate velit esse cillum dolore eu fugiat nulla pariatur. Excepteur sint occaecat cupidatat non proident, sunt in culpa qui officia deserunt mollit anim id est laborum.",
        };
    }

    private static WhatsNewPageModel GetVersion3_5_42_0()
    {
        return new WhatsNewPageModel
        {
            PageModelType = WhatsNewPageType.Image,
            AppVersion = "3.5.42-00",
            ReleaseDate = DateTime.UnixEpoch.AddMilliseconds(1716107043000),
            ImageMediaModel = new WhatsNewMediaModel
            {
                MediaType = WhatsNewMediaType.Image,
                MediaUrl =
                    "https://www.vendor-portal.example/images/mobile/issue_analysis_and_management_ipad_20190429_v0.1.png",
                MediaId = "35420-Image-01",
            },
            DisplayText = "This brings up the information for the whats new for this version",
        };
    }
}
