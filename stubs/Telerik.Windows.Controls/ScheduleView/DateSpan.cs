// Stand-in for Telerik's DateSpan: a range of dates.

namespace Telerik.Windows.Controls.ScheduleView;

public readonly record struct DateSpan(DateTime Start, DateTime End);
