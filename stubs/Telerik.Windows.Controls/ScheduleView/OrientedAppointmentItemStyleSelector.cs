// Stand-in for Telerik's OrientedAppointmentItemStyleSelector: horizontal or vertical appointment style by the view's orientation.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls;

public class OrientedAppointmentItemStyleSelector : ScheduleViewStyleSelector
{
    public Style? HorizontalStyle { get; set; }

    public Style? VerticalStyle { get; set; }

    public override Style? SelectStyle(object item, DependencyObject container, ViewDefinitionBase activeViewDefinition)
        => activeViewDefinition.GetOrientation() == Orientation.Horizontal ? HorizontalStyle : VerticalStyle;
}
