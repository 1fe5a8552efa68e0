namespace LordaLin.Imms.Models;

/// <summary>
/// An error message displayed in the UI during the sync process 
/// </summary>
public sealed record SyncError
{
    /// <summary>
    /// Text shown to the user for one sync failure.
    /// </summary>
    public string Description { get; init; }

    /// <summary>
    /// (Optional) Used to identify the error returned by the server
    /// instead of showing the list.
    /// </summary>
    public string ErrorMessage { get; init; }
}
