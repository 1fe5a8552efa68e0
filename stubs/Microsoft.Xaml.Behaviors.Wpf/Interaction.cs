// Stand-in for Microsoft.Xaml.Behaviors' Interaction: the Behaviors and Triggers attached properties.
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

public static class Interaction
{
    private static readonly DependencyProperty BehaviorsProperty =
        DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

    private static readonly DependencyProperty TriggersProperty =
        DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction));

    public static BehaviorCollection GetBehaviors(DependencyObject obj) => GetOrCreate<BehaviorCollection>(obj, BehaviorsProperty);

    public static TriggerCollection GetTriggers(DependencyObject obj) => GetOrCreate<TriggerCollection>(obj, TriggersProperty);

    private static T GetOrCreate<T>(DependencyObject obj, DependencyProperty property) where T : class, new()
    {
        if (obj.GetValue(property) is not T collection)
        {
            collection = new T();
            obj.SetValue(property, collection);
            switch (collection)
            {
                case BehaviorCollection behaviors: behaviors.Attach(obj); break;
                case TriggerCollection triggers: triggers.Attach(obj); break;
            }
        }
        return collection;
    }
}
