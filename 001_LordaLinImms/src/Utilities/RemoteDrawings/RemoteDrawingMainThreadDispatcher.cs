/*
 * Runs an async UI action on the main thread, marshalling only when the caller is on another
 * thread.
 */
namespace LordaLin.Imms.Utilities.RemoteDrawings;

public sealed class RemoteDrawingMainThreadDispatcher : IRemoteDrawingUiDispatcher
{
    private readonly IMainThread mainThread;

    public RemoteDrawingMainThreadDispatcher(IMainThread mainThread)
    {
        this.mainThread = mainThread ?? throw new ArgumentNullException(nameof(mainThread));
    }

    public Task<T> InvokeAsync<T>(Func<Task<T>> action)
    {
        ArgumentNullException.ThrowIfNull(action);

        if (!mainThread.IsMainThread)
        {
            return mainThread.InvokeOnMainThreadAsync(action);
        }

        // Already on the main thread, so the action runs inline without a dispatch.
        return action();
    }
}
