/*
 * An exception that carries a remote-drawing error code, a user-facing message taken from
 * application resources, and optional diagnostic detail. Instances come only from the static
 * factories, because the constructor is private. FromResult maps a download result's code to a
 * matching exception.
 */
namespace LordaLin.Imms.Utilities.RemoteDrawings;

public sealed class RemoteDrawingException : Exception
{
    public RemoteDrawingErrorCode ErrorCode { get; }

    /// <summary>
    /// Technical detail kept apart from the user message, such as a URI or an inner error message.
    /// </summary>
    public string? DiagnosticMessage { get; }

    private RemoteDrawingException(
        RemoteDrawingErrorCode errorCode,
        string message,
        string? diagnosticMessage = null)
        : base(message)
    {
        ErrorCode = errorCode;
        DiagnosticMessage = diagnosticMessage;
    }

    public static RemoteDrawingException AuthorizationFailed(
        string? diagnosticMessage = null) =>
        new(
            RemoteDrawingErrorCode.AuthorizationFailed,
            AppResources.RemoteDrawingAuthorizationFailed,
            diagnosticMessage);

    /// <summary>
    /// The URI is stored as diagnostic text. With a null URI, no diagnostic text is kept.
    /// </summary>
    public static RemoteDrawingException DownloadFailed(
        Uri? uri) =>
        new(
            RemoteDrawingErrorCode.DownloadFailed,
            AppResources.RemoteDrawingDownloadFailed,
            uri?.ToString());

    public static RemoteDrawingException InvalidSplnx() =>
        new(
            RemoteDrawingErrorCode.InvalidSplnx,
            AppResources.RemoteDrawingInvalidSplnx);

    /// <summary>
    /// A null result, or any code without its own arm, such as NotRemote, becomes DownloadFailed.
    /// For NoProviderConfiguration, the allowed-host message is kept only when it equals that
    /// resource exactly. For AuthorizationFailed, the result's message becomes the diagnostic
    /// message.
    /// </summary>
    public static RemoteDrawingException FromResult(
        RemoteDrawingDownloadResult? result) =>
        result?.ErrorCode switch
        {
            RemoteDrawingErrorCode.NoConnector =>
                new RemoteDrawingException(
                    RemoteDrawingErrorCode.NoConnector,
                    AppResources.RemoteDrawingNoConnector),

            RemoteDrawingErrorCode.NoProviderConfiguration =>
                new RemoteDrawingException(
                    RemoteDrawingErrorCode.NoProviderConfiguration,
                    result.ErrorMessage == AppResources.RemoteDrawingInvalidAllowedHostConfiguration
                        ? AppResources.RemoteDrawingInvalidAllowedHostConfiguration
                        : AppResources.RemoteDrawingInvalidProviderConfiguration),

            RemoteDrawingErrorCode.AuthorizationFailed =>
                AuthorizationFailed(
                    result.ErrorMessage),

            RemoteDrawingErrorCode.InvalidSplnx =>
                InvalidSplnx(),

            RemoteDrawingErrorCode.InvalidRemoteUri =>
                new RemoteDrawingException(
                    RemoteDrawingErrorCode.InvalidRemoteUri,
                    AppResources.RemoteDrawingNoConnector),

            _ =>
                new RemoteDrawingException(
                    RemoteDrawingErrorCode.DownloadFailed,
                    AppResources.RemoteDrawingDownloadFailed)
        };
}
