// Stand-in for Microsoft.Xaml.Behaviors' Behavior<T>: a behavior typed by the element it attaches to.
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

public abstract class Behavior<T> : Behavior where T : DependencyObject
{
    protected new T AssociatedObject => (T)base.AssociatedObject!;
}
