// Stand-in for Telerik's WeekViewDefinition: the week of the date (from the culture's first day).
using System.Globalization;
using Telerik.Windows.Controls.ScheduleView;

namespace Telerik.Windows.Controls;

public class WeekViewDefinition : ViewDefinitionBase
{
    public override DateSpan GetVisibleRange(DateTime currentDate)
    {
        var first = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
        var start = currentDate.Date.AddDays(-(((int)currentDate.DayOfWeek - (int)first + 7) % 7));
        return new(start, start.AddDays(7));
    }
}
