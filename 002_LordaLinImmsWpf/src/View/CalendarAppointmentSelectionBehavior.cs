/*
 * Hooks Telerik's appointment selection so that the first selected occurrence, when it is a
 * CalendarAppointment, shows its entity; the selection itself is returned unchanged.
 */
using Telerik.Windows.Controls.ScheduleView;

namespace LordaLin.Imms.Wpf.View;

public class CalendarAppointmentSelectionBehavior : AppointmentSelectionBehavior
{
    protected override IEnumerable<IOccurrence> GetSelectedAppointments(AppointmentSelectionState state, IOccurrence target)
    {
        // Materialised once so that Any, First and the caller don't enumerate the base sequence
        // again.
        var selectedAppointments = base.GetSelectedAppointments(state, target).ToList();

        if (selectedAppointments.Any())
        {
            (selectedAppointments.First() as CalendarAppointment)?.DisplayEntity();
        }

        return selectedAppointments;
    }
}
