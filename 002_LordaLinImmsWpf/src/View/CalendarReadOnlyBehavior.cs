/*
 * Answers the Telerik schedule view's read-only checks with a flat no: the save, edit, drag,
 * resize and delete checks for appointments and the slot-edit check all return false, whatever the
 * settings or the occurrence.
 */
using Telerik.Windows.Controls.ScheduleView;

namespace LordaLin.Imms.Wpf.View;

public class CalendarReadOnlyBehavior : ReadOnlyBehavior
{
    public override bool CanSaveAppointment(IReadOnlySettings readOnlySettings, IOccurrence occurrence) => false;

    public override bool CanEditAppointment(IReadOnlySettings readOnlySettings, IOccurrence occurrence) => false;

    public override bool CanDragAppointment(IReadOnlySettings readOnlySettings, IOccurrence occurrence) => false;

    public override bool CanResizeAppointment(IReadOnlySettings readOnlySettings, IOccurrence occurrence) => false;

    public override bool CanDeleteAppointment(IReadOnlySettings readOnlySettings, IOccurrence occurrence) => false;

    public override bool CanEditSlot(IReadOnlySettings readOnlySettings, Slot slot) => false;
}
