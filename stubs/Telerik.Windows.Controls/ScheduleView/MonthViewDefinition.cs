// Stand-in for Telerik's MonthViewDefinition: the month of the date.
using Telerik.Windows.Controls.ScheduleView;

namespace Telerik.Windows.Controls;

public class MonthViewDefinition : ViewDefinitionBase
{
    public MonthViewDefinition()
    {
        Orientation = System.Windows.Controls.Orientation.Horizontal;
    }

    /// <summary>
    /// Only the calendar month; Telerik's month view also covers the adjoining days that fill out
    /// its weeks.
    /// </summary>
    public override DateSpan GetVisibleRange(DateTime currentDate)
    {
        var start = new DateTime(currentDate.Year, currentDate.Month, 1);
        return new(start, start.AddMonths(1));
    }
}
