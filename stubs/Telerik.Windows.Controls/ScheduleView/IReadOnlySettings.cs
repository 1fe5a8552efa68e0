// Stand-in for Telerik's IReadOnlySettings: the schedule's read-only switches.

namespace Telerik.Windows.Controls.ScheduleView;

public interface IReadOnlySettings
{
    bool IsReadOnly { get; }
}
