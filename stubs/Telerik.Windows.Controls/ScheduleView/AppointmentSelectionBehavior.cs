// Stand-in for Telerik's AppointmentSelectionBehavior: which appointments a click selects (the clicked one).

namespace Telerik.Windows.Controls.ScheduleView;

public class AppointmentSelectionBehavior
{
    protected virtual IEnumerable<IOccurrence> GetSelectedAppointments(AppointmentSelectionState state, IOccurrence target)
    {
        // Shift is ignored here, while Telerik's behavior selects a range of appointments with
        // Shift.
        if (state.IsControlPressed)
            return state.CurrentSelectedAppointments.Contains(target) ? state.CurrentSelectedAppointments.Where(it => it != target) : state.CurrentSelectedAppointments.Append(target);
        return new[] { target };
    }

    internal IEnumerable<IOccurrence> Select(AppointmentSelectionState state, IOccurrence target) => GetSelectedAppointments(state, target);
}
