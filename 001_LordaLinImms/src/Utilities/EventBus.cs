using System.Collections.Concurrent;
using System.Reflection;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Delivers each posted event to the subscribed delegates and to the <see cref="SubscribeAttribute"/>
/// methods of the subscribed objects whose parameter takes the event. A handler marked
/// <see cref="EventHandlerType.MainThread"/> runs through the dispatcher given at construction, the
/// others on the posting thread. Subscribed objects are held weakly, so a collected subscriber drops
/// out; a subscription ends by disposing its handle or by Unsubscribe.
/// </summary>
public sealed class EventBus : IEventBus
{
    private static readonly ConcurrentDictionary<Type, HandlerMethod[]> HandlerMethods = new();

    private readonly IEventDispatcher eventDispatcher;
    private readonly Lock gate = new();
    private readonly List<Subscription> subscriptions = [];

    /// <param name="id">Name of the bus.</param>
    /// <param name="eventDispatcher">Runs the <see cref="EventHandlerType.MainThread"/> handlers; without it they run on the posting thread.</param>
    public EventBus(string id, IEventDispatcher eventDispatcher = null)
    {
        Id = id;
        this.eventDispatcher = eventDispatcher;
    }

    public event UnhandledExceptionEventHandler UnhandledException;

    public event EventHandler<DeadEventArgs> DeadEvent;

    public string Id { get; }

    public IDisposable Subscribe<T>(Action<T> subscriber) => Subscribe(subscriber, null);

    public IDisposable Subscribe<T>(Action<T> subscriber, IEventDispatcher dispatcher)
    {
        ArgumentNullException.ThrowIfNull(subscriber);

        return Add([new Subscription(subscriber, weak: false, typeof(T), (target, @event) => ((Action<T>)target)((T)@event), dispatcher)]);
    }

    public void Unsubscribe<T>(Action<T> subscriber) => Remove(subscriber);

    public IDisposable Subscribe(object subscriber)
    {
        ArgumentNullException.ThrowIfNull(subscriber);

        var methods = HandlerMethods.GetOrAdd(subscriber.GetType(), FindHandlerMethods);
        return Add(methods.Select(m => new Subscription(subscriber, weak: true, m.EventType, m.Invoke,
            m.HandlerType == EventHandlerType.MainThread ? eventDispatcher : null)).ToArray());
    }

    public void Unsubscribe(object subscriber) => Remove(subscriber);

    public Task Post(object @event)
    {
        ArgumentNullException.ThrowIfNull(@event);

        var eventType = @event.GetType();
        Subscription[] receivers;
        lock (gate)
        {
            subscriptions.RemoveAll(s => s.Target is null);
            receivers = subscriptions.Where(s => s.EventType.IsAssignableFrom(eventType)).ToArray();
        }

        if (receivers.Length == 0)
        {
            DeadEvent?.Invoke(this, new DeadEventArgs(@event));
            return Task.CompletedTask;
        }

        List<Task> scheduled = null;
        foreach (var subscription in receivers)
        {
            if (subscription.Dispatcher is null)
            {
                Deliver(subscription, @event);
                continue;
            }

            var delivered = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            subscription.Dispatcher.Schedule(() =>
            {
                Deliver(subscription, @event);
                delivered.SetResult();
            });
            (scheduled ??= []).Add(delivered.Task);
        }

        return scheduled is null ? Task.CompletedTask : Task.WhenAll(scheduled);
    }

    private void Deliver(Subscription subscription, object @event)
    {
        // The subscription is checked again here because a dispatched handler runs later, after its
        // subscriber may have left.
        var target = subscription.Removed ? null : subscription.Target;
        if (target is null)
            return;

        try
        {
            subscription.Invoke(target, @event);
        }
        catch (Exception e)
        {
            UnhandledException?.Invoke(this, new System.UnhandledExceptionEventArgs(e, false));
        }
    }

    private IDisposable Add(Subscription[] added)
    {
        lock (gate)
            subscriptions.AddRange(added);

        return new Registration(this, added);
    }

    private void Remove(object subscriber)
    {
        lock (gate)
        {
            subscriptions.RemoveAll(s =>
            {
                var target = s.Target;
                var match = target is null || ReferenceEquals(target, subscriber) || (target is Delegate && target.Equals(subscriber));
                s.Removed |= match;
                return match;
            });
        }
    }

    private void Remove(Subscription[] removed)
    {
        lock (gate)
        {
            foreach (var subscription in removed)
            {
                subscription.Removed = true;
                subscriptions.Remove(subscription);
            }
        }
    }

    /// <summary>
    /// Finds the instance methods marked with <see cref="SubscribeAttribute"/> on the type and its base
    /// types; an overridden handler is listed once and reached through virtual dispatch.
    /// </summary>
    private static HandlerMethod[] FindHandlerMethods(Type type)
    {
        var handlers = new List<HandlerMethod>();
        var seen = new HashSet<MethodInfo>();
        for (var t = type; t is not null && t != typeof(object); t = t.BaseType)
        {
            foreach (var method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                var attribute = method.GetCustomAttribute<SubscribeAttribute>(inherit: false);
                var parameters = method.GetParameters();
                if (attribute is null || parameters.Length != 1 || !seen.Add(method.GetBaseDefinition()))
                    continue;

                handlers.Add(new HandlerMethod(parameters[0].ParameterType, attribute.HandlerType,
                    (target, @event) => method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, [@event], null)));
            }
        }

        return handlers.ToArray();
    }

    private sealed record HandlerMethod(Type EventType, EventHandlerType HandlerType, Action<object, object> Invoke);

    private sealed class Subscription(object target, bool weak, Type eventType, Action<object, object> invoke, IEventDispatcher dispatcher)
    {
        private readonly object strongTarget = weak ? null : target;
        private readonly WeakReference<object> weakTarget = weak ? new WeakReference<object>(target) : null;

        public object Target => strongTarget ?? (weakTarget.TryGetTarget(out var alive) ? alive : null);

        public Type EventType { get; } = eventType;

        public Action<object, object> Invoke { get; } = invoke;

        public IEventDispatcher Dispatcher { get; } = dispatcher;

        public volatile bool Removed;
    }

    private sealed class Registration(EventBus bus, Subscription[] added) : IDisposable
    {
        public void Dispose() => bus.Remove(added);
    }
}
