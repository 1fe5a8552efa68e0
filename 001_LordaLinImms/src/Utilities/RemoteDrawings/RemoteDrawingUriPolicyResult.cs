namespace LordaLin.Imms.Utilities.RemoteDrawings;

/// <summary>
/// Outcome of checking a provider URI against the configuration's allowlist.
/// </summary>
/// <param name="Uri">The accepted URI on success; null on failure.</param>
/// <param name="ErrorCode">Stable cross-layer enum value. None means success.</param>
public sealed record RemoteDrawingUriPolicyResult(Uri? Uri,
    RemoteDrawingErrorCode ErrorCode = RemoteDrawingErrorCode.None)
{
    /// <summary>True when ErrorCode is None.</summary>
    public bool IsSuccess => ErrorCode == RemoteDrawingErrorCode.None;

    /// <summary>Creates a no-secret failure result.</summary>
    public static RemoteDrawingUriPolicyResult Failure(RemoteDrawingErrorCode errorCode) =>
        new((Uri?)null, errorCode);
}
