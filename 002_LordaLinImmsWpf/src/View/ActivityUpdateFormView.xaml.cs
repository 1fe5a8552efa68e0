/*
 * Binds an activity edit form to its view model each time the view is activated. Reactive
 * subscriptions go into the activation's CompositeDisposable. Plain event handlers for the date,
 * time-spent and assignee controls are attached here and removed in OnDeactivated. Changes to the
 * model drive section visibility, the billable toggle, the error list, the assignee rows and an
 * optional time zone selector. The picker handlers pass the edited start, end or time spent back
 * through the model's setters so the other two values follow.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using DynamicData.Binding;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Layouts;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.TimeSpanPicker;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(WindowId = "ActivityUpdateWindow", ContentId = "ActivityUpdateWindow.ActivityUpdateView")]
public partial class ActivityUpdateFormView : UserControlView<ActivityUpdateFormViewModel>
{
    /// <summary>
    /// Mirror of the model's billable labor models, filled on the main thread during activation and
    /// used as the labor items control's ItemsSource.
    /// </summary>
    public readonly IObservableCollection<UserBillableLaborModel> UserBillableLaborModelsBindable = new ObservableCollectionExtended<UserBillableLaborModel>();
    /// <summary>
    /// Last start date passed to SetStartDate. It is reset to the model's start date on activation
    /// so that picker events repeating the same date are ignored.
    /// </summary>
    private DateTime? oldStartDate = DateTime.Now;

    public ActivityUpdateFormView()
    {
        InitializeComponent();
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // Without a view model nothing is bound; the base activation has already run.
        if (ViewModel == null)
        {
            return;
        }

        // At most one header is shown: the case header for service requests, the work ticket
        // header for work tickets, and the task header for PM or device tasks. Any other type
        // collapses all three.
        CaseHeaderLayout.Visibility = ViewModel.Model.RelatedObjectType == ActivityRelatedObjectType.ServiceRequest ? Visibility.Visible : Visibility.Collapsed;
        WorkTicketHeaderLayout.Visibility = ViewModel.Model.RelatedObjectType == ActivityRelatedObjectType.WorkTicket ? Visibility.Visible : Visibility.Collapsed;
        TaskHeaderLayout.Visibility = ViewModel.Model.RelatedObjectType == ActivityRelatedObjectType.PmTask || ViewModel.Model.RelatedObjectType == ActivityRelatedObjectType.DeviceTask ? Visibility.Visible : Visibility.Collapsed;
        // Only the two task types change the header text; every other type keeps the text it
        // already has.
        TaskHeaderLayout.TaskHeaderSectionLayout.HeaderText = ViewModel.Model.RelatedObjectType switch
        {
            ActivityRelatedObjectType.DeviceTask => AppResources.DeviceTask,
            ActivityRelatedObjectType.PmTask => AppResources.PmTask,
            _ => TaskHeaderLayout.TaskHeaderSectionLayout.HeaderText,
        };

        // The binding is disposed with the activation, so a later activation does not leave a
        // second binding filling the same collection.
        ViewModel.Model?.UserBillableLaborModels.BindOnMainThread(UserBillableLaborModelsBindable, disposables);
        BillableLaborSectionLayout.UserBillableLaborItemsControl.ItemsSource = UserBillableLaborModelsBindable;

        // Rebuilds the error list whenever the model's ErrorMessages value changes.
        ViewModel
            .WhenAnyValue(vm => vm.Model.ErrorMessages)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                UpdateErrorMessages();
            })
            .DisposeWith(disposables);

        ViewModel
            .WhenAnyValue(vm => vm.Model.ShouldShowBillableLabor, vm => vm.Model.IsContractActivity, vm => vm.Model.Category)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                // All three conditions must hold. For example, a contract activity hides the
                // section even when a category is chosen and labor should be shown.
                bool isVisible = ViewModel != null &&
                                 ViewModel.Model.Category != null &&
                                 !ViewModel.Model.IsContractActivity &&
                                 ViewModel.Model.ShouldShowBillableLabor;

                BillableLaborSectionLayout.Visibility = isVisible ?
                    Visibility.Visible :
                    Visibility.Collapsed;
            })
            .DisposeWith(disposables);

        // Only true values pass, so the time zone selector is set up when the contract's time zone
        // differs and nothing is undone when the flag turns false.
        ViewModel
            .WhenAnyValue(vm => vm.Model.IsContractTimeZoneDifferent)
            .Where(isContractTimeZoneDifferent => isContractTimeZoneDifferent)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                ActivateDateTimeZone(disposables);
            })
            .DisposeWith(disposables);

        // The toggle's Checked and Unchecked events write true or false into the model's
        // IsBillable.
        BillableLaborSectionLayout.IsActivityBillableToggleSwitchButton.Events().Checked
            .Select(_ => true)
            .BindTo(ViewModel, vm => vm.Model.IsBillable)
            .DisposeWith(disposables);

        BillableLaborSectionLayout.IsActivityBillableToggleSwitchButton.Events().Unchecked
            .Select(_ => false)
            .BindTo(ViewModel, vm => vm.Model.IsBillable)
            .DisposeWith(disposables);

        // The toggle is disabled while IsBillableList is true.
        ViewModel
            .WhenAnyValue(vm => vm.IsBillableList)
            .Select(isBillableList => !isBillableList)
            .ObserveOn(RxApp.MainThreadScheduler)
            .BindTo(BillableLaborSectionLayout.IsActivityBillableToggleSwitchButton, v => v.IsEnabled)
            .DisposeWith(disposables);

        // Comparing with IsChecked skips values the toggle already shows, so a change that came
        // from the toggle is not set back onto it.
        ViewModel
            .WhenAnyValue(vm => vm.Model.IsBillable)
            .Where(isBillable => BillableLaborSectionLayout.IsActivityBillableToggleSwitchButton.IsChecked != isBillable)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isBillable =>
            {
                BillableLaborSectionLayout.IsActivityBillableToggleSwitchButton.IsChecked = isBillable;
            })
            .DisposeWith(disposables);

        // A null category is filtered out, so the not-billable warning keeps its last visibility
        // until a category is chosen. A non-billable category shows the warning.
        ViewModel
            .WhenAnyValue(vm => vm.Model.Category)
            .Where(activityCategory => activityCategory != null)
            .Select(activityCategory => activityCategory.Billable ? Visibility.Collapsed : Visibility.Visible)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(visibility =>
            {
                BillableLaborSectionLayout.ActivityCategoryNotBillableError.Visibility = visibility;
            })
            .DisposeWith(disposables);

        // Subscribe to assignee changes to update UI
        ViewModel.Model.Assignees.Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                // Each change set from the assignee list rebuilds the whole assignee section.
                UpdateAssignees();
            })
            .DisposeWith(disposables);

        // Hooks the add-assignee buttons; they are unhooked in OnDeactivated.
        ConfigureAssigneesSection();

        CopyDescriptionButton.SetLabelText(ViewModel.CopyButtonTitle);

        // The mileage (required above 0 for a travel category, shown then) and the description are
        // typed into the model; the copy button copies the case/work ticket update's description,
        // shown while there is one.
        MileageContainer.EntryName = AppResources.MileageRequired;
        this.OneWayBind(ViewModel, vm => vm.Model.IsActivityMileageRequired, v => v.MileageContainer.Visibility, required => required ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
        // The model's int? mileage is shown as a decimal?. An entered value is written back only
        // if TryConvertToInt32 succeeds; otherwise, or when the entry is empty, the model gets
        // null.
        this.Bind(ViewModel, vm => vm.Model.Mileage, v => v.MileageContainer.EntryValue,
                mileage => (decimal?)mileage,
                value => value.HasValue && DecimalExtensions.TryConvertToInt32(value.Value, out var mileage) ? mileage : (int?)null)
            .DisposeWith(disposables);
        // The entry's name is the model's description hint.
        DescriptionContainer.EntryName = ViewModel.Model.DescriptionHint;
        this.Bind(ViewModel, vm => vm.Model.Description, v => v.DescriptionContainer.EntryValue).DisposeWith(disposables);
        CopyDescriptionButton.AddCommand = ViewModel.CopyEntityUpdateDescriptionCommand;
        this.OneWayBind(ViewModel, vm => vm.Model.ShouldShowCopyEntityUpdateDescription, v => v.CopyDescriptionButton.Visibility, shown => shown ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);

        // The labor rate opens the rate term picker and shows the primary labor's rate term; the
        // billable time spent shows the primary labor's and is written to every labor row. Each
        // labor row opens its assignee's labor category picker (the section's row template).
        BillableLaborSectionLayout.RateTermLayout.ClickCommand = ViewModel.ShowRateTermListCommand;
        this.OneWayBind(ViewModel, vm => vm.PrimaryLabor.RateTermString, v => v.BillableLaborSectionLayout.RateTermLayout.EntryValue).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.PrimaryLabor.Duration, v => v.BillableLaborSectionLayout.DurationLayout.EntryValue).DisposeWith(disposables);
        // Skip(1) drops the value WhenAnyValue emits at subscription. The Where drops values equal
        // to the primary labor's duration, so the one-way bind above does not echo back. A
        // duration of 1:30 is sent as DateTime.MinValue plus 1:30; an empty entry sends null.
        BillableLaborSectionLayout.DurationLayout
            .WhenAnyValue(v => v.EntryValue)
            .Skip(1)
            .Where(duration => ViewModel?.PrimaryLabor is { } labor && duration != labor.Duration)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(duration => ViewModel?.SetBillableLaborTimeSpent(duration.HasValue ? DateTime.MinValue + duration.Value : null))
            .DisposeWith(disposables);

        // While the activity cannot be deleted, the actions layout gets a null delete command.
        this.OneWayBind(ViewModel, vm => vm.Model.CanBeDeleted, v => v.FormActionsLayout.DeleteCommand, canBeDeleted =>
        {
            if (!canBeDeleted)
            {
                return null;
            }

            return ViewModel.DeleteCommand;
        })
        .DisposeWith(disposables);
        FormActionsLayout.SaveCommand = ViewModel.SaveCommand;
        FormActionsLayout.CloseCommand = ViewModel.TryCloseCommand;

        // The category entry opens the category picker; the pickers write the dates and the time
        // spent to the model, and the handlers below then set the other two to match.
        CategoryContainer.ClickCommand = ViewModel.ShowActivityCategoryListCommand;
        this.OneWayBind(ViewModel, vm => vm.Model.ActivityCategoryString, v => v.CategoryContainer.EntryValue).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model.ActivityContractString, v => v.ContractEntry.EntryValue).DisposeWith(disposables);
        // Two-way bindings for start, time spent and end. The picker handlers attached below call
        // the model's setters after these write the picked value.
        this.Bind(ViewModel, vm => vm.Model.StartDate, v => v.StartDateEntryLayout.EntryValue).DisposeWith(disposables);
        this.Bind(ViewModel, vm => vm.Model.Duration, v => v.TimeSpentEntryLayout.EntryValue).DisposeWith(disposables);
        this.Bind(ViewModel, vm => vm.Model.EndDate, v => v.EndDateEntryLayout.EntryValue).DisposeWith(disposables);

        // Seeds the comparison in StartDateContainer_OnSourceUpdated, so a selection event
        // repeating the loaded start date does not call SetStartDate.
        oldStartDate = ViewModel.Model?.StartDate;

        // Attached with += on every activation, so OnDeactivated must remove them or a later
        // activation would run each handler twice.
        StartDateEntryLayout.EntryValuePicker.SelectionChanged += StartDateContainer_OnSourceUpdated;
        TimeSpentEntryLayout.EntryValuePicker.ValueChanged += TimeSpentContainer_OnSourceUpdated;
        EndDateEntryLayout.EntryValuePicker.SelectionChanged += EndDateContainer_OnSourceUpdated;
        // Called last, after every binding and handler above is in place.
        ViewModel.Model?.StartChangeMonitoring();
    }

    /// <summary>
    /// Removes the plain event handlers attached during activation; the reactive subscriptions are
    /// released through the activation's disposables.
    /// </summary>
    protected override void OnDeactivated()
    {
        StartDateEntryLayout.EntryValuePicker.SelectionChanged -= StartDateContainer_OnSourceUpdated;
        TimeSpentEntryLayout.EntryValuePicker.ValueChanged -= TimeSpentContainer_OnSourceUpdated;
        EndDateEntryLayout.EntryValuePicker.SelectionChanged -= EndDateContainer_OnSourceUpdated;
        AddAssigneeLayout.AddButton.Click -= AddAssigneeButton_OnClick;
        AddAssigneeLayout.AddCurrentUser.Click -= AddCurrentUserButton_OnClick;
        base.OnDeactivated();
    }

    /// <summary>
    /// Passes a list copy of the current messages to the error container, then scrolls to the
    /// bottom when there is at least one message.
    /// </summary>
    private void UpdateErrorMessages()
    {
        if (ViewModel == null)
        {
            return;
        }

        ErrorContainer?.Refresh(ViewModel.Model.ErrorMessages.ToList());

        if (ViewModel.Model.ErrorMessages.Any())
        {
            ScrollViewer.ScrollToBottom();
        }
    }

    /// <summary>
    /// Ignores a missing start date and a date equal to oldStartDate. For example, with old 09:00,
    /// picking 10:00 calls SetStartDate(10:00) and stores 10:00, and a repeated 10:00 event is
    /// skipped. A null oldStartDate never blocks the call.
    /// </summary>
    private void StartDateContainer_OnSourceUpdated(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (ViewModel?.Model?.StartDate == null || (oldStartDate != null && ViewModel.Model.StartDate.Value == oldStartDate.Value))
        {
            return;
        }

        ViewModel.SetStartDate(ViewModel.Model.StartDate.Value);

        oldStartDate = ViewModel.Model.StartDate;
    }

    /// <summary>
    /// Turns the model's Duration into a DateTime on DateTime.MinValue's date. For example, 2:15
    /// becomes 0001-01-01 02:15, which is then given to SetTimeSpentDateTime.
    /// </summary>
    private void TimeSpentContainer_OnSourceUpdated(object sender, ValueChangedEventArgs e)
    {
        ViewModel?.Model.SetTimeSpentDateTime(
            DateTime.MinValue.Date + ViewModel.Model.Duration);
    }

    /// <summary>
    /// Hands the model's current end date, already written by the binding, to SetEndDate.
    /// </summary>
    private void EndDateContainer_OnSourceUpdated(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        ViewModel?.Model.SetEndDate(ViewModel.Model.EndDate);
    }

    /// <summary>
    /// Removing before adding leaves exactly one handler per button however often this runs.
    /// </summary>
    private void ConfigureAssigneesSection()
    {
        if (ViewModel == null)
        {
            return;
        }

        AddAssigneeLayout.AddButton.Click -= AddAssigneeButton_OnClick;
        AddAssigneeLayout.AddButton.Click += AddAssigneeButton_OnClick;

        AddAssigneeLayout.AddCurrentUser.Click -= AddCurrentUserButton_OnClick;
        AddAssigneeLayout.AddCurrentUser.Click += AddCurrentUserButton_OnClick;
    }

    private void AddAssigneeButton_OnClick(object sender, EventArgs e)
    {
        // Button clicks are forwarded to the view model's commands.
        ViewModel?.AddAssigneeCommand.InvokeCommand();
    }

    private void AddCurrentUserButton_OnClick(object sender, EventArgs e)
    {
        ViewModel?.AddCurrentUserCommand.InvokeCommand();
    }

    private void UpdateAssignees()
    {
        if (ViewModel == null)
        {
            return;
        }

        // The header reads plural while creating the activity and singular otherwise.
        AssigneesSectionHeader.HeaderText = ViewModel.Model.IsCreate ? AppResources.AssigneesRequired : AppResources.AssigneeRequired;

        AssigneesContainer.Items.Clear();

        // Iterates over a ToList copy and adds one removable row per assignee after clearing the
        // old rows.
        foreach (User user in ViewModel.Model.Assignees.Items.ToList())
        {
            LabelDeleteLayout layout = new LabelDeleteLayout(user.FullName);
            // Each row's handler captures its own user, so a click deletes that row's assignee by
            // id.
            layout.Click += (_, _) =>
            {
                ViewModel.DeleteAssignee(user.Id);
            };
            AssigneesContainer.Items.Add(layout);
        }

        AddAssigneeLayout.Visibility = ViewModel.Model.CanAddAssignee ? Visibility.Visible : Visibility.Collapsed;

        // When adding is not allowed, the whole add layout is collapsed and the current-user
        // button keeps its previous visibility.
        if (ViewModel.Model.CanAddAssignee)
        {
            AddAssigneeLayout.AddCurrentUser.Visibility = ViewModel.Model.CanAddCurrentUser ?
            Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Fills the combo box with the time zone display names and keeps its selection in step with
    /// the model's IsActivityInLocalTimeZone in both directions.
    /// </summary>
    private void ActivateDateTimeZone(CompositeDisposable disposables)
    {
        if (ViewModel == null || !ViewModel.Model.IsContractTimeZoneDifferent) return;

        // A single list serves as the combo's source, for IndexOf and for name lookups, so indexes
        // match the shown names.
        var timeZoneModels = ViewModel.Model.GetTimeZoneModels().ToList();
        TimeZoneContainer.EntryValueComboBox.ItemsSource = timeZoneModels.Select(it => it.DisplayName);
        // The selection is applied only after the combo box has loaded, and again whenever the
        // model's flag changes.
        TimeZoneContainer.EntryValueComboBox.Loaded += (_, _) =>
        {
            ViewModel
                .WhenAnyValue(vm => vm.Model.IsActivityInLocalTimeZone)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(isLocalTimeZone =>
                {
                    // Picks the first model whose IsLocalTimeZone matches. For example, with
                    // [local, contract] and a false flag, index 1 is selected. With no match, the
                    // selection is left unchanged.
                    var selectedItem = timeZoneModels.FirstOrDefault(timeZoneModel => timeZoneModel.IsLocalTimeZone == isLocalTimeZone);
                    if (selectedItem is null) return;
                    TimeZoneContainer.EntryValueComboBox.SelectedIndex = timeZoneModels.IndexOf(selectedItem);
                })
                .DisposeWith(disposables);
        };

        // Events with no added item are ignored. A display name that matches no model, or a null
        // item, is read as the local time zone.
        TimeZoneContainer.EntryValueComboBox.Events().SelectionChanged
            .Where(it => it.AddedItems.Count > 0)
            .Select(it => it.AddedItems[0]?.ToString())
            .Select(displayName => timeZoneModels.FirstOrDefault(model => model.DisplayName == displayName)?.IsLocalTimeZone ?? true)
            .Subscribe(isLocalTimeZone => ViewModel.Model.IsActivityInLocalTimeZone = isLocalTimeZone)
            .DisposeWith(disposables);
    }
}
