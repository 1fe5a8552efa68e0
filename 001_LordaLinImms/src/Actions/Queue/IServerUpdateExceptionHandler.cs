using LordaLin.Imms.Data;

namespace LordaLin.Imms.Actions.Queue;

/// <summary>
/// Interface for any class handling server update exceptions.
/// </summary>
public interface IServerUpdateExceptionHandler
{
    /// <summary>
    /// Handles an exception that occurred during a call from the given service to the given action.
    /// </summary>
    Task<bool> OnServerUpdateExceptionAsync(
        Exception e,
        IServerUpdateAction action,
        DataContext dc,
        CancellationToken ct = default
    );
}
