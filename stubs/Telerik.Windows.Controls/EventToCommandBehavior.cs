// Stand-in for Telerik's EventToCommandBehavior: the attached EventBindings of an element.
using System.Windows;

namespace Telerik.Windows.Controls;

public static class EventToCommandBehavior
{
    public static readonly DependencyProperty EventBindingsProperty =
        DependencyProperty.RegisterAttached("ShadowEventBindings", typeof(EventBindingCollection), typeof(EventToCommandBehavior));

    public static EventBindingCollection GetEventBindings(DependencyObject element)
    {
        if (element.GetValue(EventBindingsProperty) is not EventBindingCollection bindings)
        {
            bindings = new EventBindingCollection(element);
            element.SetValue(EventBindingsProperty, bindings);
        }
        return bindings;
    }
}
