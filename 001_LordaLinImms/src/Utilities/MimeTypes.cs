namespace LordaLin.Imms.Utilities;

/// <summary>
/// The file types the app knows, by extension (without the dot, case-insensitive): the MIME type
/// of a file name, and the extensions of a MIME type.
/// </summary>
public static class MimeTypes
{
    public static IReadOnlyDictionary<string, string> Mappings { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        ["bmp"] = "image/bmp",
        ["gif"] = "image/gif",
        ["heic"] = "image/heic",
        ["jpg"] = "image/jpeg",
        ["jpeg"] = "image/jpeg",
        ["png"] = "image/png",
        ["svg"] = "image/svg+xml",
        ["tif"] = "image/tiff",
        ["tiff"] = "image/tiff",
        ["webp"] = "image/webp",
        ["pdf"] = "application/pdf",
        ["doc"] = "application/msword",
        ["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
        ["xls"] = "application/vnd.ms-excel",
        ["xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
        ["ppt"] = "application/vnd.ms-powerpoint",
        ["pptx"] = "application/vnd.openxmlformats-officedocument.presentationml.presentation",
        ["dwg"] = "image/vnd.dwg",
        ["dxf"] = "image/vnd.dxf",
        ["xfdf"] = "application/vnd.adobe.xfdf",
        ["zip"] = "application/zip",
        ["json"] = "application/json",
        ["xml"] = "application/xml",
        ["txt"] = "text/plain",
        ["log"] = "text/plain",
        ["csv"] = "text/csv",
        ["html"] = "text/html",
        ["htm"] = "text/html",
        ["rtf"] = "application/rtf",
        ["mp3"] = "audio/mpeg",
        ["m4a"] = "audio/mp4",
        ["wav"] = "audio/wav",
        ["mp4"] = "video/mp4",
        ["mov"] = "video/quicktime",
        ["avi"] = "video/x-msvideo",
    };

    /// <summary>The MIME type of a file name or extension; false when the extension is unknown.</summary>
    public static bool TryGetMimeType(string? fileName, out string mimeType)
    {
        var extension = Path.GetExtension(fileName ?? string.Empty).TrimStart('.');
        if (extension.Length == 0)
            extension = fileName ?? string.Empty;
        return Mappings.TryGetValue(extension, out mimeType!);
    }

    /// <summary>The extensions (without the dot) that map to the MIME type, the usual one first.</summary>
    public static IEnumerable<string> GetMimeTypeExtensions(string? mimeType) =>
        Mappings.Where(it => string.Equals(it.Value, mimeType, StringComparison.OrdinalIgnoreCase)).Select(it => it.Key);
}
