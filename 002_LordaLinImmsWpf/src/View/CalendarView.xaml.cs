/*
 * Fills a schedule view with activities, cases, work tickets and unavailable blocks from the
 * model, and switches it between day, week and month modes. Each new model rebuilds the
 * appointments, restores the selected mode and, in day mode, scrolls to that date's first event.
 * Mode and range changes made in the control go back to the view model through
 * SetCalendarTypeCommand and SetDateCommand. Each appointment carries a callback that opens its
 * entity's details, the control's own appointment dialog is cancelled, and a create-button adorner
 * is added only when activities may be created.
 */
using LordaLin.Imms.Wpf.Utilities;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ScheduleView;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.View.Adorners;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View;


/// <summary>
/// Interaction logic for CalendarView.xaml
/// </summary>
[ContentPresentation(ContentId = "NavigationView.NavCenterView")]
public partial class CalendarView : UserControlView<CalendarViewModel>
{
    /// <summary>
    /// Events shorter than this are given this length.
    /// </summary>
    private const int MinimalEventDurationMinutes = 30;

    public CalendarView()
    {
        InitializeComponent();
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // Null models are filtered out because UpdateUi reads the model's lists directly.
        ViewModel?
            .WhenAnyValue(vm => vm.Model)
            .Where(model => model != null)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateUi)
            .DisposeWith(disposables);

        // Keeps the control's mode in line when the view model's selection changes.
        ViewModel?
            .WhenAnyValue(vm => vm.SelectedCalendar)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateSelectedCalendar)
            .DisposeWith(disposables);

        // Today (the navigation bar's button) pulses ShouldDisplayToday: the schedule goes to today.
        ViewModel?
            .WhenAnyValue(vm => vm.ShouldDisplayToday)
            .Where(shouldDisplayToday => shouldDisplayToday)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => ScheduleView.CurrentDate = DateTime.Today)
            .DisposeWith(disposables);

        // With no view model, or when CanCreateActivity is false, no create button is added.
        if (ViewModel is not { CanCreateActivity: true }) { return; }

        var createButtonAdorner = new CreateButtonAdorner(CalendarGrid);
        // If the grid has no adorner layer, the adorner is not shown, but the event binding below
        // is still attached.
        AdornerLayer.GetAdornerLayer(CalendarGrid)?.Add(createButtonAdorner);

        // A mouse-up on the adorner opens the activity creation form without passing event args.
        EventToCommandBehavior.GetEventBindings(createButtonAdorner)
            .Add(new EventBinding
            {
                EventName            = "MouseUp",
                Command              = ViewModel.ShowActivityCreationForm,
                PassEventArgsToCommand = false,
            });
    }

    private void UpdateUi(CalendarModel model)
    {
        // Falls back to the day calendar when there is no view model.
        var selectedCalendar = ViewModel?.SelectedCalendar ?? SelectedCalendar.DayCalendar;
        UpdateSelectedCalendar(selectedCalendar);

        // Removing before adding leaves exactly one subscription for each handler, though UpdateUi
        // runs for every model.
        ScheduleView.ShowDialog          -= CalendarShowDialog;
        ScheduleView.VisibleRangeChanged -= CalendarVisibleRangeChanged;
        ScheduleView.ShowDialog          += CalendarShowDialog;
        ScheduleView.VisibleRangeChanged += CalendarVisibleRangeChanged;

        // The four kinds are joined in this order, and each appointment is tagged with its
        // EventType for DisplayEntity.
        ScheduleView.AppointmentsSource = model.Activities.Select(it => GenerateAppointment(it, EventType.Activity))
            .Concat(model.Cases.Select(it => GenerateAppointment(it, EventType.Case)))
            .Concat(model.WorkTickets.Select(it => GenerateAppointment(it, EventType.WorkTicket)))
            .Concat(model.UnavailableBlocks.Select(it => GenerateAppointment(it, EventType.UnavailableBlock)));

        ScrollToFirstEvent(selectedCalendar);
    }

    private CalendarAppointment GenerateAppointment(CalendarEvent @event, EventType type)
    {
        return new CalendarAppointment(@event.Name, @event.Start, AdjustEndDate(@event.Start, @event.End), @event.Description,
            @event.ArgbColor, type, @event.EntityId, DisplayEntity);
    }

    /// <summary>
    /// Example: 9:00 to 9:10 lasts 10 minutes, under 30, so it ends at 9:30. 9:00 to 10:00 is kept
    /// as is, and an end before the start also becomes start plus 30.
    /// </summary>
    private static DateTime AdjustEndDate(DateTime startDate, DateTime endDate)
    {
        return (endDate - startDate).TotalMinutes < MinimalEventDurationMinutes
            ? startDate.AddMinutes(MinimalEventDurationMinutes)
            : endDate;
    }

    /// <summary>
    /// The mode command runs only when the active definition differs; an unknown calendar type
    /// throws.
    /// </summary>
    private void UpdateSelectedCalendar(SelectedCalendar selectedCalendar)
    {
        switch (selectedCalendar.Type)
        {
            case SelectedCalendar.CalendarType.Day:
            {
                if (ScheduleView.ActiveViewDefinition is not DayViewDefinition)
                {
                    RadScheduleViewCommands.SetDayViewMode.Execute(null, ScheduleView);
                }

                break;
            }
            case SelectedCalendar.CalendarType.Week:
            {
                if (ScheduleView.ActiveViewDefinition is not WeekViewDefinition)
                {
                    RadScheduleViewCommands.SetWeekViewMode.Execute(null, ScheduleView);
                }

                break;
            }
            case SelectedCalendar.CalendarType.Month:
            {
                if (ScheduleView.ActiveViewDefinition is not MonthViewDefinition)
                {
                    RadScheduleViewCommands.SetMonthViewMode.Execute(null, ScheduleView);
                }

                break;
            }
            default:
                throw new ArgumentOutOfRangeException(nameof(selectedCalendar), selectedCalendar, null);
        }
    }

    /// <summary>
    /// Only day mode scrolls. With no date it uses today, and it picks the earliest appointment
    /// starting that day, doing nothing if there is none.
    /// </summary>
    private void ScrollToFirstEvent(SelectedCalendar selectedCalendar)
    {
        if (selectedCalendar.Type != SelectedCalendar.CalendarType.Day)
        {
            return;
        }

        var date = selectedCalendar.Date ?? DateTime.Now;

        var firstEvent = ScheduleView.AppointmentsSource.OfType<CalendarAppointment>()
            .Where(it => it.Start.Date == date.Date)
            .OrderBy(it => it.Start)
            .FirstOrDefault();

        if (firstEvent is null) { return; }

        ScheduleView.ScrollIntoView(firstEvent);
    }

    /// <summary>
    /// Unavailable blocks have no details to show; an unknown type throws.
    /// </summary>
    private void DisplayEntity(EventType type, long entityId)
    {
        switch (type)
        {
            case EventType.Activity:
                ViewModel?.ShowActivityDetailsCommand.InvokeCommand(entityId);
                break;
            case EventType.Case:
                ViewModel?.ShowCaseDetailsCommand.InvokeCommand(entityId);
                break;
            case EventType.UnavailableBlock:
                break;
            case EventType.WorkTicket:
                ViewModel?.ShowWorkTicketDetailsCommand.InvokeCommand(entityId);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(type));
        }
    }

    /// <summary>
    /// Only the appointment dialog is cancelled; any other dialog still opens.
    /// </summary>
    private static void CalendarShowDialog(object? sender, DialogEventArgs e)
    {
        // do not open the appointment dialog after double click
        if (e.DialogViewModel is AppointmentDialogViewModel)
        {
            e.Cancel = true;
        }
    }

    /// <summary>
    /// When the active definition is none of the three, only the visible start date is sent.
    /// </summary>
    private void CalendarVisibleRangeChanged(object? sender, EventArgs e)
    {
        if (ScheduleView.ActiveViewDefinition is DayViewDefinition)
        {
            ViewModel?.SetCalendarTypeCommand.InvokeCommand(SelectedCalendar.CalendarType.Day);
        }
        else if (ScheduleView.ActiveViewDefinition is WeekViewDefinition)
        {
            ViewModel?.SetCalendarTypeCommand.InvokeCommand(SelectedCalendar.CalendarType.Week);
        }

        if (ScheduleView.ActiveViewDefinition is MonthViewDefinition)
        {
            ViewModel?.SetCalendarTypeCommand.InvokeCommand(SelectedCalendar.CalendarType.Month);
        }

        // Sends the first visible date, for example the first day shown in week or month mode.
        ViewModel?.SetDateCommand.InvokeCommand(ScheduleView.VisibleRange.Start);
    }
}
