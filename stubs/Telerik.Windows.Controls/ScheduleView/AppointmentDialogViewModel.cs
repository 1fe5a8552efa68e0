// Stand-in for Telerik's AppointmentDialogViewModel: the view model of the schedule's edit-appointment dialog.

namespace Telerik.Windows.Controls.ScheduleView;

public class AppointmentDialogViewModel
{
}
