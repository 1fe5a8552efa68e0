// Stand-in for Telerik's ScheduleViewStyleSelector: picks an appointment style for the active view.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls;

public class ScheduleViewStyleSelector : StyleSelector
{
    public virtual Style? SelectStyle(object item, DependencyObject container, ViewDefinitionBase activeViewDefinition) => null;

    public override Style? SelectStyle(object item, DependencyObject container)
        => container.ParentOfType<RadScheduleView>()?.ActiveViewDefinition is { } view ? SelectStyle(item, container, view) : null;
}
