/*
 * The contract EventBus implements: subscribe delegates or objects with attributed handler
 * methods, post events, and hear of handler exceptions and events nobody received.
 */
namespace LordaLin.Imms.Utilities;

public interface IEventBus
{
    event UnhandledExceptionEventHandler UnhandledException;

    event EventHandler<DeadEventArgs> DeadEvent;

    string Id { get; }

    IDisposable Subscribe<T>(Action<T> subscriber);

    IDisposable Subscribe<T>(Action<T> subscriber, IEventDispatcher dispatcher);

    void Unsubscribe<T>(Action<T> subscriber);

    IDisposable Subscribe(object subscriber);

    void Unsubscribe(object subscriber);

    Task Post(object @event);
}
