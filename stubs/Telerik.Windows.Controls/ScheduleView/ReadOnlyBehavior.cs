// Stand-in for Telerik's ReadOnlyBehavior: which schedule edits are allowed (all unless the schedule is read-only).

namespace Telerik.Windows.Controls.ScheduleView;

public class ReadOnlyBehavior
{
    public virtual bool CanSaveAppointment(IReadOnlySettings readOnlySettings, IOccurrence occurrence) => !readOnlySettings.IsReadOnly;

    public virtual bool CanEditAppointment(IReadOnlySettings readOnlySettings, IOccurrence occurrence) => !readOnlySettings.IsReadOnly;

    public virtual bool CanDragAppointment(IReadOnlySettings readOnlySettings, IOccurrence occurrence) => !readOnlySettings.IsReadOnly;

    public virtual bool CanResizeAppointment(IReadOnlySettings readOnlySettings, IOccurrence occurrence) => !readOnlySettings.IsReadOnly;

    public virtual bool CanDeleteAppointment(IReadOnlySettings readOnlySettings, IOccurrence occurrence) => !readOnlySettings.IsReadOnly;

    public virtual bool CanEditSlot(IReadOnlySettings readOnlySettings, Slot slot) => !readOnlySettings.IsReadOnly;
}
