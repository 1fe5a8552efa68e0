/*
 * Holds an authorization error string for when a popup cannot be shown.
 */
namespace LordaLin.Imms.Utilities.RemoteDrawings;

public static class RemoteDrawingAuthorizationErrors
{
    public const string PopupUnavailable = "popup_unavailable";
}
