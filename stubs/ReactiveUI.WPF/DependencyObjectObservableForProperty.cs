// Stand-in for ReactiveUI.WPF's DependencyObjectObservableForProperty: observes a WPF dependency property for WhenAny/Bind.
using System.ComponentModel;
using System.Linq.Expressions;
using Expression = System.Linq.Expressions.Expression;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;

namespace ReactiveUI.Wpf;

public class DependencyObjectObservableForProperty : ICreatesObservableForProperty
{
    public int GetAffinityForObject(Type type, string propertyName, bool beforeChanged = false)
    {
        if (!typeof(DependencyObject).IsAssignableFrom(type))
            return 0;
        return GetDependencyProperty(type, propertyName) != null ? 4 : 0;
    }

    public IObservable<IObservedChange<object, object?>> GetNotificationForProperty(object sender, Expression expression, string propertyName, bool beforeChanged = false, bool suppressWarnings = false)
    {
        var type = sender.GetType();
        var property = GetDependencyProperty(type, propertyName)
            ?? throw new ArgumentException($"{type.FullName} has no dependency property {propertyName}.");
        var descriptor = DependencyPropertyDescriptor.FromProperty(property, type);
        return Observable.Create<IObservedChange<object, object?>>(observer =>
        {
            EventHandler handler = (_, _) => observer.OnNext(new ObservedChange<object, object?>(sender, expression, default));
            descriptor.AddValueChanged(sender, handler);
            return () => descriptor.RemoveValueChanged(sender, handler);
        });
    }

    private static DependencyProperty? GetDependencyProperty(Type type, string propertyName)
    {
        for (var t = type; t != null; t = t.BaseType)
        {
            var field = t.GetField(propertyName + "Property", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly);
            if (field?.GetValue(null) is DependencyProperty property)
                return property;
        }
        return null;
    }
}
