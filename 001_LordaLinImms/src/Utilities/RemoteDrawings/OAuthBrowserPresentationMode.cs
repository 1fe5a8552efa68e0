namespace LordaLin.Imms.Utilities.RemoteDrawings;

/// <summary>
/// Selects the temporary platform browser experience for remote drawing
/// authorization. Browser results are advisory only; OidcClient state is still
/// validated by provider code before acquiring drawing tokens.
/// </summary>
public enum OAuthBrowserPresentationMode
{
    /// <summary>
    /// Explicit values for the presentation modes.
    /// </summary>
    Popup = 0,
    FullPageRedirect = 1
}
