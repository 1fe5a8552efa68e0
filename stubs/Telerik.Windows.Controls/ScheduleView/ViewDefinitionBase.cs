// Stand-in for Telerik's ViewDefinitionBase: a schedule view kind, which computes its visible range around a date.
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.ScheduleView;

namespace Telerik.Windows.Controls;

public abstract class ViewDefinitionBase : DependencyObject
{
    public string? Title { get; set; }

    public Orientation Orientation { get; set; } = Orientation.Vertical;

    public Orientation GetOrientation() => Orientation;

    public abstract DateSpan GetVisibleRange(DateTime currentDate);
}
