/*
 * Builds composite network actions fluently: a plain action gets one hook, and an existing
 * composite is wrapped again with another. The Action overloads adapt a synchronous delegate by
 * running it and returning a completed task, so it finishes before the next step starts.
 */
namespace LordaLin.Imms.Data;

public static class NetworkActionExtensions
{
    public static ICompositeNetworkAction WithPreAction(this INetworkAction action, Func<Task> runBefore)
    {
        return new CompositeNetworkAction(action, runBefore);
    }
    
    public static ICompositeNetworkAction WithPreAction(this INetworkAction action, Action runBefore)
    {
        return new CompositeNetworkAction(action, () =>
        {
            runBefore();
            
            return Task.CompletedTask;
        });
    }
    
    public static ICompositeNetworkAction WithPostAction(this INetworkAction action, Func<Task> runAfter)
    {
        // The named argument leaves runBefore null, so the pre hook becomes the no-op.
        return new CompositeNetworkAction(action, runAfter: runAfter);
    }
    
    public static ICompositeNetworkAction WithPostAction(this INetworkAction action, Action runAfter)
    {
        return new CompositeNetworkAction(action, runAfter: () =>
        {
            runAfter();

            return Task.CompletedTask;
        });
    }
}

public static class CompositeNetworkActionExtensions
{
    /// <summary>
    /// Because of the named arguments, overload resolution picks the INetworkAction constructor.
    /// The existing composite therefore becomes the inner action and runs with its own hooks after
    /// runBefore.
    /// </summary>
    public static ICompositeNetworkAction WithPreAction(this ICompositeNetworkAction action, Func<Task> runBefore)
    {
        return new CompositeNetworkAction(action, runBefore: runBefore, runAfter: action.RunAfter);
    }
    
    public static ICompositeNetworkAction WithPreAction(this ICompositeNetworkAction action, Action runBefore)
    {
        return new CompositeNetworkAction(action, runBefore: () =>
        {
            runBefore();

            return Task.CompletedTask;
        }, runAfter: action.RunAfter);
    }
    
    /// <summary>
    /// The same wrapping applies here: runAfter is awaited only after the whole existing composite,
    /// hooks included, has finished.
    /// </summary>
    public static ICompositeNetworkAction WithPostAction(this ICompositeNetworkAction action, Func<Task> runAfter)
    {
        return new CompositeNetworkAction(action, runBefore: action.RunBefore, runAfter: runAfter);
    }
    
    public static ICompositeNetworkAction WithPostAction(this ICompositeNetworkAction action, Action runAfter)
    {
        return new CompositeNetworkAction(action, runBefore: action.RunBefore, runAfter: () =>
        {
            runAfter();

            return Task.CompletedTask;
        });
    }
}
