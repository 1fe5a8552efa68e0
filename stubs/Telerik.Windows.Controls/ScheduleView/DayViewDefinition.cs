// Stand-in for Telerik's DayViewDefinition: one day.
using Telerik.Windows.Controls.ScheduleView;

namespace Telerik.Windows.Controls;

public class DayViewDefinition : ViewDefinitionBase
{
    public override DateSpan GetVisibleRange(DateTime currentDate) => new(currentDate.Date, currentDate.Date.AddDays(1));
}
