/*
 * Pulls the download id out of a download details URI. It takes the unescaped path segment right
 * after a 'downloads' segment, so '/projects/p/downloads/a%20b' gives 'a b'.
 */
namespace LordaLin.Imms.Utilities.RemoteDrawings.AutodeskAcc;

public static class AutodeskAccDownloadIds
{
    public static string? FromDownloadDetailsUri(string? value)
    {
        return Uri.TryCreate(value, UriKind.Absolute, out var uri) ? FromDownloadDetailsUri(uri) : value;
    }

    public static string? FromDownloadDetailsUri(Uri? uri)
    {
        if (uri == null) return null;

        var path = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.OriginalString.Split(['?', '#'])[0];

        var segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        for (var i = 0; i < segments.Length - 1; i++)
        {
            if (!segments[i].Equals("downloads", StringComparison.OrdinalIgnoreCase)) continue;

            return Uri.UnescapeDataString(segments[i + 1]);
        }

        // With no such segment, or with 'downloads' as the last segment, the whole URI string is
        // returned.
        return uri.ToString();
    }
}
