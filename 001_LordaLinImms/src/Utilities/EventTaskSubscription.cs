namespace LordaLin.Imms.Utilities;

/// <summary>
/// Adds a handler to an event and completes <see cref="Task"/> with the arguments of the first call
/// that the handler passes on, then removes the handler. Disposing it first removes the handler and
/// cancels the task.
/// </summary>
/// <typeparam name="TDelegate">The event's delegate type.</typeparam>
/// <typeparam name="TEventArgs">The arguments the task completes with.</typeparam>
public sealed class EventTaskSubscription<TDelegate, TEventArgs> : IDisposable
    where TDelegate : Delegate
{
    private readonly TaskCompletionSource<TEventArgs> completion = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly Action<TDelegate> removeHandler;
    private readonly TDelegate handler;
    private int disposed;

    /// <param name="addHandler">Adds the handler to the event.</param>
    /// <param name="removeHandler">Removes the handler from the event.</param>
    /// <param name="createHandler">Builds the handler from the action that completes the task.</param>
    public EventTaskSubscription(Action<TDelegate> addHandler, Action<TDelegate> removeHandler, Func<Action<TEventArgs>, TDelegate> createHandler)
    {
        ArgumentNullException.ThrowIfNull(addHandler);
        ArgumentNullException.ThrowIfNull(createHandler);
        this.removeHandler = removeHandler ?? throw new ArgumentNullException(nameof(removeHandler));

        handler = createHandler(OnEvent);
        addHandler(handler);
    }

    public Task<TEventArgs> Task => completion.Task;

    public void Dispose()
    {
        if (Interlocked.Exchange(ref disposed, 1) != 0)
            return;

        removeHandler(handler);
        completion.TrySetCanceled();
    }

    private void OnEvent(TEventArgs args)
    {
        if (completion.TrySetResult(args))
            Dispose();
    }
}
