/*
 * Declares what's-new media storage keyed by app version and media id: save, existence check, and
 * a nullable path.
 */
using System.IO;

namespace LordaLin.Imms.Utilities;

public interface IWhatsNewFileManager
{
    Task Save(string appVersion, string mediaId, Stream stream, CancellationToken ct = default);

    bool Exists(string appVersion, string mediaId);

    string? GetFilePath(string appVersion, string mediaId);
}
