using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Utilities.RemoteDrawings;

/// <summary>
/// Downloads remote drawings and checks them against the expected digest.
/// </summary>
public interface IRemoteDrawingDownloadService
{
    /// <summary>
    /// This overload keeps the interactive default.
    /// </summary>
    Task<RemoteDrawingDownloadResult> DownloadAsync(
        Drawing drawing,
        byte[] digest,
        CancellationToken ct = default);

    /// <summary>
    /// Downloads a drawing, optionally allowing interactive authorization. Background
    /// callers should pass <c>false</c> so Remote Drawings never opens UI off the session
    /// hub; user-initiated flows omit this parameter to keep the interactive default.
    /// </summary>
    Task<RemoteDrawingDownloadResult> DownloadAsync(
        Drawing drawing,
        byte[] digest,
        bool allowInteractiveAuthorization,
        CancellationToken ct = default);
}
