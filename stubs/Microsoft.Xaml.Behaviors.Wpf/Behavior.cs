// Stand-in for Microsoft.Xaml.Behaviors' Behavior: attaches to an element and calls OnAttached/OnDetaching.
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

public abstract class Behavior : DependencyObject, IAttachedObject
{
    public DependencyObject? AssociatedObject { get; private set; }

    public void Attach(DependencyObject dependencyObject)
    {
        if (ReferenceEquals(dependencyObject, AssociatedObject))
            return;
        if (AssociatedObject != null)
            throw new InvalidOperationException("The behavior is already attached to another element.");
        // The library's Behavior also throws when the element is not of the type the behavior is
        // associated with, but this stub takes any element.
        AssociatedObject = dependencyObject;
        OnAttached();
    }

    public void Detach()
    {
        OnDetaching();
        AssociatedObject = null;
    }

    protected virtual void OnAttached()
    {
    }

    protected virtual void OnDetaching()
    {
    }
}
