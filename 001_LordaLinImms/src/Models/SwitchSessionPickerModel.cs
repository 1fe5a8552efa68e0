namespace LordaLin.Imms.Models;

public sealed class SwitchSessionPickerModel
{
    /// <summary>
    /// Builds the "new server session" entry, which has no UserSession or last-active date.
    /// </summary>
    private SwitchSessionPickerModel()
    {
        UserSession = null;
        ServerUri = AppResources.NewServerSession;
        LastActive = null;
    }

    public SwitchSessionPickerModel(UserSession userSession)
    {
        UserSession = userSession;
        // Only the host is shown, so sessions on one host with different paths or ports look the
        // same.
        ServerUri = userSession.Uri.Host;
        // Formats with the current culture, so separators may differ from slashes.
        LastActive = userSession.LastActive?.ToString("MM/dd/yy");
    }

    /// <summary>
    /// When this is not null, it implies this instance is a session that already exists.
    /// </summary>
    public UserSession? UserSession { get; }

    public string ServerUri { get; }

    public string? LastActive { get; }

    public static SwitchSessionPickerModel NewSession => new();
}
