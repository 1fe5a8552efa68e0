// Stand-in for Telerik's AppointmentSelectionState: the selection before a click.

namespace Telerik.Windows.Controls.ScheduleView;

public class AppointmentSelectionState
{
    public AppointmentSelectionState(IEnumerable<IOccurrence> currentSelectedAppointments)
    {
        CurrentSelectedAppointments = currentSelectedAppointments;
    }

    public IEnumerable<IOccurrence> CurrentSelectedAppointments { get; }

    public bool IsControlPressed { get; init; }

    public bool IsShiftPressed { get; init; }
}
