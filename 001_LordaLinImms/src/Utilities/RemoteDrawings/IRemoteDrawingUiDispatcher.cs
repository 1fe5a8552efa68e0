namespace LordaLin.Imms.Utilities.RemoteDrawings;

/// <summary>
/// Abstracts platform UI-thread execution so Remote Drawings can be tested and
/// can launch platform-owned authorization surfaces from the correct UI thread.
/// </summary>
public interface IRemoteDrawingUiDispatcher
{
    /// <summary>
    /// Invokes an asynchronous operation on the platform UI thread and returns
    /// its result after the UI-thread continuation completes.
    /// </summary>
    Task<T> InvokeAsync<T>(Func<Task<T>> action);
}
