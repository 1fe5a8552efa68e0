// Stand-in for Microsoft.Xaml.Behaviors' IAttachedObject: something that attaches to an element.
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

public interface IAttachedObject
{
    DependencyObject? AssociatedObject { get; }

    void Attach(DependencyObject dependencyObject);

    void Detach();
}
