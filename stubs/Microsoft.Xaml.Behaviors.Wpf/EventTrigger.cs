// Stand-in for Microsoft.Xaml.Behaviors' EventTrigger: runs its actions when the element raises the named event.
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

namespace Microsoft.Xaml.Behaviors;

[ContentProperty(nameof(Actions))]
public class EventTrigger : DependencyObject, IAttachedObject
{
    private Delegate? handler;
    private EventInfo? eventInfo;

    /// <summary>
    /// The library's EventName defaults to Loaded, but this stub leaves it null, so a trigger
    /// without a name hooks no event.
    /// </summary>
    public string? EventName { get; set; }

    public Collection<InvokeCommandAction> Actions { get; } = new();

    public DependencyObject? AssociatedObject { get; private set; }

    public void Attach(DependencyObject dependencyObject)
    {
        AssociatedObject = dependencyObject;
        eventInfo = EventName == null ? null : dependencyObject.GetType().GetEvent(EventName);
        if (eventInfo?.EventHandlerType == null)
            return;
        var invoke = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance)!;
        handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, invoke);
        eventInfo.AddEventHandler(dependencyObject, handler);
    }

    public void Detach()
    {
        if (eventInfo != null && handler != null && AssociatedObject != null)
            eventInfo.RemoveEventHandler(AssociatedObject, handler);
        AssociatedObject = null;
    }

    private void OnEvent(object sender, EventArgs e)
    {
        foreach (var action in Actions)
            action.Invoke(AssociatedObject, e);
    }
}
