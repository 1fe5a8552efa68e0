/*
 * Lists remote drawing error codes with explicit values, from None at 0 through InvalidSplnx at 7.
 */
namespace LordaLin.Imms.Utilities.RemoteDrawings;

public enum RemoteDrawingErrorCode
{
    None = 0,
    NotRemote = 1,
    NoConnector = 2,
    NoProviderConfiguration = 3,
    AuthorizationFailed = 4,
    DownloadFailed = 5,
    InvalidRemoteUri = 6,
    InvalidSplnx = 7
}
