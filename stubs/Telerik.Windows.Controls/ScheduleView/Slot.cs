// Stand-in for Telerik's Slot: a span of schedule time.

namespace Telerik.Windows.Controls.ScheduleView;

public class Slot
{
    public Slot(DateTime start, DateTime end)
    {
        Start = start;
        End = end;
    }

    public DateTime Start { get; }

    public DateTime End { get; }
}
