// Stand-in for Telerik's RadScheduleViewCommands: switch the active view.
using System.Windows.Input;

namespace Telerik.Windows.Controls;

public static class RadScheduleViewCommands
{
    public static RoutedUICommand SetDayViewMode { get; } = new("Day", nameof(SetDayViewMode), typeof(RadScheduleViewCommands));

    public static RoutedUICommand SetWeekViewMode { get; } = new("Week", nameof(SetWeekViewMode), typeof(RadScheduleViewCommands));

    public static RoutedUICommand SetMonthViewMode { get; } = new("Month", nameof(SetMonthViewMode), typeof(RadScheduleViewCommands));
}
