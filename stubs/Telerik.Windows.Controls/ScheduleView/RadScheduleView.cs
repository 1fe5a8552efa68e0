// Stand-in for Telerik's RadScheduleView: the appointments of the visible range (day, week or month of CurrentDate) as a list; selecting one runs the selection behavior.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls.ScheduleView;

namespace Telerik.Windows.Controls;

/// <summary>
/// Unlike Telerik's control, which lays appointments out in time slots with dragging, resizing and
/// edit dialogs, this stub lists the visible range's appointments in one ListBox ordered by start
/// and opens no dialog of its own.
/// </summary>
public class RadScheduleView : Control
{
    public static readonly DependencyProperty AppointmentsSourceProperty =
        DependencyProperty.Register(nameof(AppointmentsSource), typeof(IEnumerable), typeof(RadScheduleView), new PropertyMetadata(null, (d, _) => ((RadScheduleView)d).Refresh()));

    public static readonly DependencyProperty ActiveViewDefinitionProperty =
        DependencyProperty.Register(nameof(ActiveViewDefinition), typeof(ViewDefinitionBase), typeof(RadScheduleView), new PropertyMetadata(null, (d, _) => ((RadScheduleView)d).OnRangeInputsChanged()));

    public static readonly DependencyProperty CurrentDateProperty =
        DependencyProperty.Register(nameof(CurrentDate), typeof(DateTime), typeof(RadScheduleView), new FrameworkPropertyMetadata(DateTime.Today, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, _) => ((RadScheduleView)d).OnRangeInputsChanged()));

    private readonly ListBox list = new();
    private readonly List<IOccurrence> selected = new();

    public RadScheduleView()
    {
        ViewDefinitions.CollectionChanged += (_, _) =>
        {
            if (ActiveViewDefinition == null && ViewDefinitions.Count > 0)
                ActiveViewDefinition = ViewDefinitions[0];
        };
        AddVisualChild(list);
        list.SelectionChanged += OnListSelectionChanged;
        CommandBindings.Add(new CommandBinding(RadScheduleViewCommands.SetDayViewMode, (_, _) => Activate<DayViewDefinition>()));
        CommandBindings.Add(new CommandBinding(RadScheduleViewCommands.SetWeekViewMode, (_, _) => Activate<WeekViewDefinition>()));
        CommandBindings.Add(new CommandBinding(RadScheduleViewCommands.SetMonthViewMode, (_, _) => Activate<MonthViewDefinition>()));
    }

    public ObservableCollection<ViewDefinitionBase> ViewDefinitions { get; } = new();

    public IEnumerable? AppointmentsSource
    {
        get => (IEnumerable?)GetValue(AppointmentsSourceProperty);
        set => SetValue(AppointmentsSourceProperty, value);
    }

    public ViewDefinitionBase? ActiveViewDefinition
    {
        get => (ViewDefinitionBase?)GetValue(ActiveViewDefinitionProperty);
        set => SetValue(ActiveViewDefinitionProperty, value);
    }

    public DateTime CurrentDate
    {
        get => (DateTime)GetValue(CurrentDateProperty);
        set => SetValue(CurrentDateProperty, value);
    }

    public DateSpan VisibleRange { get; private set; }

    /// <summary>
    /// Only stored: this stub never consults it, while Telerik's view asks it before an appointment
    /// is edited, dragged, resized or deleted.
    /// </summary>
    public ReadOnlyBehavior? ReadOnlyBehavior { get; set; }

    public AppointmentSelectionBehavior AppointmentSelectionBehavior { get; set; } = new();

    public StyleSelector? AppointmentStyleSelector
    {
        get => list.ItemContainerStyleSelector;
        set => list.ItemContainerStyleSelector = value;
    }

    public IReadOnlyList<IOccurrence> SelectedAppointments => selected;

    public event EventHandler? VisibleRangeChanged;

    public event EventHandler<DialogEventArgs>? ShowDialog;

    public void ScrollIntoView(IOccurrence occurrence)
    {
        if (occurrence.Start < VisibleRange.Start || occurrence.Start >= VisibleRange.End)
            CurrentDate = occurrence.Start.Date;
        list.ScrollIntoView(occurrence);
    }

    /// <summary>Asks the ShowDialog subscribers before a dialog for the view model opens; false when one cancels.</summary>
    protected bool OnShowDialog(object dialogViewModel)
    {
        var args = new DialogEventArgs(dialogViewModel);
        ShowDialog?.Invoke(this, args);
        return !args.Cancel;
    }

    protected override int VisualChildrenCount => 1;

    protected override System.Windows.Media.Visual GetVisualChild(int index) => list;

    protected override Size MeasureOverride(Size constraint)
    {
        list.Measure(constraint);
        return list.DesiredSize;
    }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        list.Arrange(new Rect(arrangeBounds));
        return arrangeBounds;
    }

    private void Activate<T>() where T : ViewDefinitionBase
    {
        if (ViewDefinitions.OfType<T>().FirstOrDefault() is { } definition)
            ActiveViewDefinition = definition;
    }

    private void OnRangeInputsChanged()
    {
        var range = ActiveViewDefinition?.GetVisibleRange(CurrentDate) ?? new DateSpan(CurrentDate.Date, CurrentDate.Date.AddDays(1));
        if (range == VisibleRange)
            return;
        VisibleRange = range;
        Refresh();
        VisibleRangeChanged?.Invoke(this, EventArgs.Empty);
    }

    private void Refresh()
    {
        // The list is rebuilt only when AppointmentsSource or the visible range changes, so adding
        // to an observable source or moving an appointment shows nothing until then, unlike
        // Telerik's view, which follows collection changes.
        list.ItemsSource = AppointmentsSource?.OfType<IOccurrence>()
            .Where(it => it.End > VisibleRange.Start && it.Start < VisibleRange.End)
            .OrderBy(it => it.Start)
            .ToList();
    }

    private void OnListSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.AddedItems.Count == 0 || e.AddedItems[0] is not IOccurrence target)
            return;
        var state = new AppointmentSelectionState(selected.ToList()) { IsControlPressed = Keyboard.Modifiers.HasFlag(ModifierKeys.Control), IsShiftPressed = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) };
        var now = AppointmentSelectionBehavior.Select(state, target).ToList();
        selected.Clear();
        selected.AddRange(now);
    }
}
