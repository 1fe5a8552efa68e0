/*
 * Relays completed user authentication from the event bus to handlers registered here. The
 * constructor subscribes the instance to the bus and Dispose unsubscribes it. Completion invokes
 * every registered handler on the main thread, while a canceled re-authentication drops them all.
 */
using System;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

public class NetworkActionMonitor : IDisposable, INetworkActionMonitor
{
    private readonly IEventBus eventBus;

    private event EventHandler<EventArgs>? userAuthenticated;

    public NetworkActionMonitor(IEventBus eventBus)
    {
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        eventBus.Subscribe(this);
    }

    public void AddEventHandler(EventHandler<EventArgs> eventHandler)
    {
        // Registering a delegate that is already present is ignored, so one authentication invokes
        // it once, not once per AddEventHandler call.
        if (!ContainsEventHandler(eventHandler))
        {
            userAuthenticated += eventHandler;
        }
    }

    public void RemoveEventHandler(EventHandler<EventArgs> eventHandler)
    {
        if (ContainsEventHandler(eventHandler))
        {
            userAuthenticated -= eventHandler;
        }
    }

    public void Dispose()
    {
        eventBus.Unsubscribe(this);
    }

    private bool ContainsEventHandler(EventHandler<EventArgs> eventHandler)
    {
        // A null event means no handler is registered; otherwise the delegate is looked up in the
        // current invocation list.
        return userAuthenticated != null && userAuthenticated.GetInvocationList().Contains(eventHandler);
    }

    [Subscribe(EventHandlerType.MainThread)]
    private void OnUserAuthenticationCompleted(AuthenticationCompletedEvent @event)
    {
        userAuthenticated?.Invoke(this, EventArgs.Empty);
    }

    [Subscribe(EventHandlerType.MainThread)]
    private void OnReAuthenticationCanceled(ReAuthenticationCanceledEvent @event)
    {
        // Clears every handler at once; callers must register again to hear about a later
        // authentication.
        userAuthenticated = null;
    }
}
