namespace LordaLin.Imms.Utilities.RemoteDrawings;

/// <summary>
/// Exposes whether the current process still has an active IMMS session that a
/// remote drawing download can authenticate against.
/// </summary>
public interface IRemoteDrawingSessionGuard
{
    /// <summary>
    /// Returns <c>true</c> when the active session/cache services exist. Autodesk
    /// still independently authorizes 3D URN drawings via Remote Drawings tokens;
    /// SharePoint/document-sync downloads may proceed after a logout wipes the
    /// session because they use browser cookies and host resource authorization.
    /// </summary>
    bool CanStartRemoteDrawingDownload();
}
