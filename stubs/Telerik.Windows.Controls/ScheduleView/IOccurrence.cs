// Stand-in for Telerik's IOccurrence: something that takes place from Start to End.

namespace Telerik.Windows.Controls.ScheduleView;

public interface IOccurrence
{
    DateTime Start { get; set; }

    DateTime End { get; set; }
}
