namespace LordaLin.Imms.Utilities.RemoteDrawings;

/// <summary>
/// Validates that remote-downloaded bytes are an IMMS .splnx drawing package.
/// </summary>
public interface IRemoteSplnxValidator
{
    /// <summary>
    /// Returns false when the bytes are not a drawing package.
    /// </summary>
    Task<bool> IsValidAsync(Stream stream, CancellationToken ct = default);
}
