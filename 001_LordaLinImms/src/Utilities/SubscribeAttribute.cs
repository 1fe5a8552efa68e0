namespace LordaLin.Imms.Utilities;

/// <summary>
/// Marks a method with one parameter, the event type, that the <see cref="EventBus"/> calls for each
/// posted event of that type once the method's object is subscribed. The handler type names the thread
/// it runs on.
/// </summary>
[AttributeUsage(AttributeTargets.Method, Inherited = true)]
public sealed class SubscribeAttribute : Attribute
{
    public EventHandlerType HandlerType { get; }

    public SubscribeAttribute(EventHandlerType eventHandlerType = EventHandlerType.Default)
    {
        HandlerType = eventHandlerType;
    }
}
