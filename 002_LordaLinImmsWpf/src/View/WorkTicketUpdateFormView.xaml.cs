/*
 * Drives a WPF work-ticket edit form by reusing a shared form layout, FormLayout, and pushing
 * view-model state into its controls. The constructor fixes the static parts: which containers
 * show and the format of the estimated-time picker. OnViewModelChanged then wires reactive
 * subscriptions from the view model's Model to the layout, and all of them end with the
 * CompositeDisposable it is given. The assigned-user, activity and resource-usage lists are
 * rebuilt from scratch on every change rather than patched. The add buttons get their click
 * handlers only once, and the method ends by starting the model's change monitoring.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Layouts;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using System;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "WorkTicketUpdateWindow.WorkTicketUpdateContent")]
public sealed partial class WorkTicketUpdateFormView : UserControlView<WorkTicketUpdateFormViewModel>
{
    /// <summary>
    /// Created once in the constructor with no can-execute condition. UpdateContainersVisibility
    /// hands it to the effective-time container as its delete command.
    /// </summary>
    private ReactiveCommand<Unit, Unit> ClearEffectiveTimeCommand { get; }

    /// <summary>
    /// Click handlers added with += are not tied to the disposables. Without this flag, each new
    /// view model would stack another handler, and one click would invoke the command several
    /// times.
    /// </summary>
    private bool sectionsConfigured;

    public WorkTicketUpdateFormView()
    {
        InitializeComponent();

        // Shown by default. UpdateUi collapses it, together with its error, once the model is not
        // in create mode.
        FormLayout.ReportedDateContainer.Visibility = Visibility.Visible;
        FormLayout.CategorizeSectionHeader.Visibility = Visibility.Collapsed;
        FormLayout.CategorySection.Visibility = Visibility.Visible;

        // Copies the current culture and sets a 24-hour short time pattern. Nine hours five
        // minutes then shows as "09 h 05 m".
        FormLayout.EstimatedTimeSection.EntryValuePicker.Culture =
            new CultureInfo(CultureInfo.CurrentCulture.Name)
            {
                DateTimeFormat = { ShortTimePattern = "HH 'h' mm 'm'" }
            };
        // FindResource throws if no resource with this key can be reached from FormLayout.
        FormLayout.EstimatedTimeSection.EntryValuePicker.Style = (System.Windows.Style)FormLayout.FindResource("RadCompactTimePickerStyle");

        FormLayout.CaseDescriptionContainer.Visibility = Visibility.Collapsed;

        // The case-only entries have nothing behind them on a work ticket (its model has no flags
        // for them and this view binds none): issues, cause, resolution, job number, budget,
        // estimated cost, external number, notified persons and devices.
        FormLayout.SymptomsContainer.Visibility = Visibility.Collapsed;
        FormLayout.ProblemCauseContainer.Visibility = Visibility.Collapsed;
        FormLayout.ResolutionContainer.Visibility = Visibility.Collapsed;
        FormLayout.JobNumberContainer.Visibility = Visibility.Collapsed;
        FormLayout.ServiceBudgetContainer.Visibility = Visibility.Collapsed;
        FormLayout.EstimatedCostContainer.Visibility = Visibility.Collapsed;
        FormLayout.EstimatedCostCurrencyContainer.Visibility = Visibility.Collapsed;
        FormLayout.ExternalNumberSection.Visibility = Visibility.Collapsed;
        FormLayout.NotifiedPersonsSection.Visibility = Visibility.Collapsed;
        FormLayout.DevicesContainer.Visibility = Visibility.Collapsed;

        ClearEffectiveTimeCommand = ReactiveCommand.Create(DoClearEffectiveTime);
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        // Runs before the null check so the base class sees every view-model change, including a
        // change to null.
        base.OnViewModelChanged(disposables);

        if (ViewModel is null)
        {
            return;
        }

        FormLayout.Configure(
            ViewModel,
            disposables);

        FormLayout.LocationContainer.ClickCommand = ViewModel.ShowLocationsCommand;

        // Each WhenAnyValue below emits the current value on subscribe. The layout is therefore
        // filled at once and then kept in step.
        ViewModel.WhenAnyValue(vm => vm.Model.LocationName)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(location => FormLayout.LocationContainer.EntryValue = location)
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.Model.EstimatedTime)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(time => FormLayout.EstimatedTimeSection.EntryValue = time)
            .DisposeWith(disposables);

        // Carries the picker back to the model. Skip(1) drops the value WhenAnyValue emits on
        // subscribe. The Where drops values equal to the model's, which breaks the loop with the
        // subscription above: the model sets 02:00, the picker shows 02:00, and the echoed 02:00
        // is dropped.
        FormLayout.EstimatedTimeSection
            .WhenAnyValue(v => v.EntryValue)
            .Skip(1)
            .Where(time => time != ViewModel.Model.EstimatedTime)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(time => ViewModel.Model.EstimatedTime = time)
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.Model.EstimatedTimeError)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(error => FormLayout.EstimatedTimeError.ErrorText = error)
            .DisposeWith(disposables);

        // A null or empty task name collapses the whole follow-up block. The next subscription
        // fills in its text.
        ViewModel.WhenAnyValue(vm => vm.Model.FollowUpTaskName)
            .Select(taskName => string.IsNullOrEmpty(taskName) ? Visibility.Collapsed : Visibility.Visible)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(visibility => FormLayout.FollowUpTaskLayout.Visibility = visibility)
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.Model.FollowUpTaskName)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(name => FormLayout.FollowUpTaskLayout.EntryValue = name)
            .DisposeWith(disposables);

        // Runs UpdateUi for every non-null Model, including the current one on subscribe. It
        // passes the same disposables, so the files section's wiring ends with this view model.
        ViewModel
            .WhenAnyValue(vm => vm.Model)
            .Where(model => model is not null)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateUi(disposables))
            .DisposeWith(disposables);

        // Also reached through UpdateUi. Running it twice is harmless because it only assigns
        // properties.
        ViewModel
            .WhenAnyValue(vm => vm.Model.IsCreate)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateContainersVisibility())
            .DisposeWith(disposables);

        // Fires only on emissions where IsCreate is false.
        ViewModel
            .WhenAnyValue(vm => vm.Model.IsCreate)
            .Where(it => it is false)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => System.Windows.Data.BindingOperations.ClearBinding(FormLayout.LocationContainer, FormClickableValueEntryLayout.ClickCommandProperty))
            .DisposeWith(disposables);

        // Each change set from Connect, including the first, which holds the current items,
        // triggers a full rebuild rather than applying the individual changes.
        ViewModel.Model.AssignedUsers
            .Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateAssignedUsers())
            .DisposeWith(disposables);

        ViewModel.Model.Activities
            .Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateActivities())
            .DisposeWith(disposables);

        ViewModel.Model.ResourceUsages
            .Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateResourceUsages())
            .DisposeWith(disposables);

        ViewModel
            .WhenAnyValue(vm => vm.Model.Location)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateLocationContainer())
            .DisposeWith(disposables);

        // The effective-time delete button is shown only while a value exists. Clearing it through
        // ClearEffectiveTimeCommand hides the button again.
        ViewModel
            .WhenAnyValue(vm => vm.Model.EffectiveTime)
            .Select(effectiveTime => effectiveTime.HasValue ? Visibility.Visible : Visibility.Collapsed)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(visibility => FormLayout.EffectiveTimeContainer.DeleteButtonVisibility = visibility)
            .DisposeWith(disposables);

        // Only click handlers sit behind the flag. Every subscription above is recreated for each
        // view model.
        if (!sectionsConfigured)
        {
            ConfigureAssignedUsersSection();
            ConfigureActivitiesSection();
            ConfigureResourceUsagesSections();
            sectionsConfigured = true;
        }
        // Runs on every view-model change, so the time-zone list and its two-way sync are rebuilt
        // against the current model.
        ActivateDateTimeZone(disposables);

        // Called last, after all subscriptions above have been set up.
        ViewModel.Model.StartChangeMonitoring();
    }

    private void ConfigureAssignedUsersSection()
    {
        if (ViewModel is null)
        {
            return;
        }

        // The handlers read the ViewModel property at click time, not at attach time. Although
        // they are attached only once, they reach whichever view model is current.
        FormLayout.AddAssignedUsersLayout.AddButton.Click += (sender, args) =>
        {
            // The point passed is Point.Empty.
            ViewModel.AddAssignedCommand.InvokeCommand(System.Drawing.Point.Empty);
        };

        FormLayout.AddAssignedUsersLayout.AddCurrentUser.Click += (sender, args) =>
        {
            ViewModel.AssignCurrentUser();
        };
    }

    private void ConfigureActivitiesSection()
    {
        FormLayout.AddActivityLayout.Click += (sender, args) =>
        {
            ViewModel?.AddActivityCommand.InvokeCommand(Unit.Default);
        };
    }

    private void ConfigureResourceUsagesSections()
    {
        FormLayout.AddMaterialUsageLayout.Click += (sender, args) =>
        {
            // true adds a material usage and false a miscellaneous one, matching the Type filters
            // in UpdateResourceUsages.
            ViewModel?.AddResourceUsageCommand.InvokeCommand(true);
        };

        FormLayout.AddMiscellaneousUsageLayout.Click += (sender, args) =>
        {
            ViewModel?.AddResourceUsageCommand.InvokeCommand(false);
        };
    }

    private void UpdateUi(CompositeDisposable disposables)
    {
        if (ViewModel is null)
        {
            return;
        }

        // In edit mode the files section is built and the reported date is hidden, overriding the
        // constructor's default.
        if (ViewModel.Model.IsCreate == false)
        {
            FormLayout.UpdateFilesSection(ViewModel, disposables);
            FormLayout.ReportedDateContainer.Visibility = Visibility.Collapsed;
            FormLayout.ReportedDateError.Visibility = Visibility.Collapsed;
        }

        // The hint strings from the model become the entry labels.
        FormLayout.CategorySection.EntryValue = ViewModel.Model.CategoryName;
        FormLayout.ReportedDateContainer.EntryName = ViewModel.Model.ReportedHint;
        FormLayout.DescriptionContainer.EntryName = ViewModel.Model.DescriptionHint;

        UpdateActivities();
        UpdateResourceUsages();
        UpdateContainersVisibility();
    }

    private void UpdateContainersVisibility()
    {
        if (ViewModel is null)
        {
            return;
        }

        // Create mode shows categorize and estimated time and hides files. Edit mode does the
        // reverse.
        FormLayout.CategorizeSection.Visibility = ViewModel.Model.IsCreate ? Visibility.Visible : Visibility.Collapsed;

        FormLayout.FilesSection.Visibility = ViewModel.Model.IsCreate ? Visibility.Collapsed : Visibility.Visible;

        FormLayout.EstimatedTimeSection.Visibility = ViewModel.Model.IsCreate ? Visibility.Visible : Visibility.Collapsed;

        // The time zone the dates are entered in, shown when the contract's differs from the
        // device's.
        FormLayout.TimeZoneContainer.Visibility = ViewModel.Model.IsTimeZoneVisible ? Visibility.Visible : Visibility.Collapsed;

        // Requires both backdating and edit mode. In create mode, or without backdating, the
        // container stays collapsed.
        FormLayout.EffectiveTimeContainer.Visibility = ViewModel.Model.IsBackdatingEnabled && ViewModel.Model.IsCreate is false
            ? Visibility.Visible
            : Visibility.Collapsed;
        
        FormLayout.EffectiveTimeContainer.DeleteCommand = ClearEffectiveTimeCommand;
    }

    /// <summary>
    /// Fills the time-zone selector with the contract's and the device's zones and binds the choice
    /// both ways to IsLocalTimeZone, as the case form does.
    /// </summary>
    private void ActivateDateTimeZone(CompositeDisposable disposables)
    {
        if (ViewModel is null)
        {
            return;
        }

        // Materialised once so that ItemsSource, the index lookup in SelectTimeZone and the name
        // lookup below all work on the same list in the same order.
        var models = ViewModel.Model.GetTimeZoneModels().ToList();
        FormLayout.TimeZoneContainer.EntryName = AppResources.TimeZone;
        FormLayout.TimeZoneContainer.EntryValueComboBox.ItemsSource = models.Select(it => it.DisplayName);
        SelectTimeZone(models, disposables);
        // Maps the chosen display name back to its model. When names repeat, the first match wins,
        // and an unknown name counts as local (true). The last Where writes only on a real change,
        // so setting SelectedIndex from SelectTimeZone does not write the same value back.
        FormLayout.TimeZoneContainer.EntryValueComboBox
            .Events()
            .SelectionChanged
            .Where(it => it.AddedItems.Count > 0)
            .Select(it => it.AddedItems[0]?.ToString())
            .Select(displayName => models.FirstOrDefault(model => model.DisplayName == displayName)?.IsLocalTimeZone ?? true)
            .Where(isLocalTimeZone => ViewModel?.Model is { } model && model.IsLocalTimeZone != isLocalTimeZone)
            .Subscribe(isLocalTimeZone => ViewModel!.Model.IsLocalTimeZone = isLocalTimeZone)
            .DisposeWith(disposables);
    }

    private void SelectTimeZone(IList<TimeZoneModel> models, CompositeDisposable disposables)
    {
        ViewModel?
            .WhenAnyValue(vm => vm.Model.IsLocalTimeZone)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isLocalTimeZone =>
            {
                // Takes the first zone whose flag matches. If none matches, the current selection
                // stays as it is.
                var selectedTimeZone = models.FirstOrDefault(timeZoneModel => timeZoneModel.IsLocalTimeZone == isLocalTimeZone);
                if (selectedTimeZone is null)
                {
                    return;
                }

                // The index is valid because ItemsSource was built from this same list in the same
                // order.
                FormLayout.TimeZoneContainer.EntryValueComboBox.SelectedIndex = models.IndexOf(selectedTimeZone);
            })
            .DisposeWith(disposables);
    }

    private void UpdateAssignedUsers()
    {
        if (ViewModel is null)
        {
            return;
        }

        // Rows are cleared and rebuilt from the current items. Iterating a ToList copy keeps the
        // loop on a fixed snapshot.
        FormLayout.AssignedUsersContainer.Items.Clear();

        foreach (var user in ViewModel.Model.AssignedUsers.Items.ToList())
        {
            var userContainer = new LabelDeleteLayout(user.FullName);

            // A click on the row removes that user by Id. Each iteration captures its own user.
            userContainer.Click += (sender, args) =>
            {
                ViewModel.DeleteAssigned(user.Id);
            };

            // The delete button shows only when the model allows removing assignees.
            userContainer.DeleteButton.Visibility = ViewModel.Model.CanDeleteAssignee
                ? Visibility.Visible
                : Visibility.Collapsed;

            FormLayout.AssignedUsersContainer.Items.Add(userContainer);
        }

        // The current-user button is considered only when adding is allowed at all. Otherwise the
        // whole add layout is hidden.
        if (ViewModel.Model.CanAddAssignee)
        {
            FormLayout.AddAssignedUsersLayout.Visibility = Visibility.Visible;

            FormLayout.AddAssignedUsersLayout.AddCurrentUser.Visibility = ViewModel.Model.IsAssignCurrentUserButtonVisible
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
        else
        {
            FormLayout.AddAssignedUsersLayout.Visibility = Visibility.Collapsed;
        }
    }

    private void UpdateActivities()
    {
        if (ViewModel?.Model is null)
        {
            return;
        }

        // Clearing happens before the permission check, so old rows are removed even when the
        // section is then hidden.
        FormLayout.ActivitiesContainer.Items.Clear();

        if (ViewModel.Model.CanCreateActivity)
        {
            FormLayout.ActivitiesSection.Visibility = Visibility.Visible;

            foreach (var activityModel in ViewModel.Model.Activities.Items.ToList())
            {
                // Each row's handlers capture that row's activityModel, so the edit and delete
                // commands receive its own Uuid.
                var updateActivityLayout = new UpdateActivityLayout(activityModel);
                updateActivityLayout.DetailsButton.Click += (sender, args) =>
                {
                    ViewModel.EditActivityCommand.InvokeCommand(activityModel.Uuid);
                };

                updateActivityLayout.DeleteButton.Click += (sender, args) =>
                {
                    ViewModel.DeleteActivityCommand.InvokeCommand(activityModel.Uuid);
                };

                // Hides the billable-labor part of a row when that activity's labor model is
                // disabled.
                updateActivityLayout.BillableLaborContainer.Visibility =
                    activityModel.BillableLaborModel.Disabled
                        ? Visibility.Collapsed
                        : Visibility.Visible;

                FormLayout.ActivitiesContainer.Items.Add(updateActivityLayout);
            }
        }
        else
        {
            FormLayout.ActivitiesSection.Visibility = Visibility.Collapsed;
        }
    }

    private void UpdateResourceUsages()
    {
        if (ViewModel?.Model is null)
        {
            return;
        }

        // Material and miscellaneous usages come from the same list. Each half filters by Type and
        // is gated by its own permission.
        FormLayout.MaterialUsagesContainer.Items.Clear();

        if (ViewModel.Model.CanCreateMaterialUsage)
        {
            FormLayout.MaterialUsagesSection.Visibility = Visibility.Visible;

            foreach (var resourceUsageModel in ViewModel.Model.ResourceUsages.Items
                         .Where(it => it.Type == ResourceUsageModelType.MaterialUsage)
                         .ToList())
            {
                var updateResourceUsageLayout = new UpdateResourceUsageLayout(resourceUsageModel);
                updateResourceUsageLayout.DetailsButton.Click += (sender, args) =>
                {
                    ViewModel.EditResourceUsageCommand.InvokeCommand(resourceUsageModel.Uuid);
                };

                updateResourceUsageLayout.DeleteButton.Click += (sender, args) =>
                {
                    ViewModel.DeleteResourceUsageCommand.InvokeCommand(resourceUsageModel.Uuid);
                };

                FormLayout.MaterialUsagesContainer.Items.Add(updateResourceUsageLayout);
            }
        }
        else
        {
            FormLayout.MaterialUsagesSection.Visibility = Visibility.Collapsed;
        }

        // Same steps as the material half, for miscellaneous usages.
        FormLayout.MiscellaneousUsagesContainer.Items.Clear();

        if (ViewModel.Model.CanCreateMiscellaneousUsage)
        {
            FormLayout.MiscellaneousUsagesSection.Visibility = Visibility.Visible;

            foreach (var resourceUsageModel in ViewModel.Model.ResourceUsages.Items
                         .Where(it => it.Type == ResourceUsageModelType.MiscellaneousUsage)
                         .ToList())
            {
                var updateResourceUsageLayout = new UpdateResourceUsageLayout(resourceUsageModel);
                updateResourceUsageLayout.DetailsButton.Click += (sender, args) =>
                {
                    ViewModel.EditResourceUsageCommand.InvokeCommand(resourceUsageModel.Uuid);
                };

                updateResourceUsageLayout.DeleteButton.Click += (sender, args) =>
                {
                    ViewModel.DeleteResourceUsageCommand.InvokeCommand(resourceUsageModel.Uuid);
                };

                FormLayout.MiscellaneousUsagesContainer.Items.Add(updateResourceUsageLayout);
            }
        }
        else
        {
            FormLayout.MiscellaneousUsagesSection.Visibility = Visibility.Collapsed;
        }
    }

    private void UpdateLocationContainer()
    {
        if (ViewModel is null)
        {
            return;
        }

        // Visible when creating or when a location exists. In edit mode with a null Location, the
        // container is hidden.
        FormLayout.LocationContainer.Visibility = ViewModel.Model.IsCreate || ViewModel.Model.Location is not null
            ? Visibility.Visible
            : Visibility.Collapsed;
        FormLayout.LocationContainer.EntryValue = ViewModel.Model.LocationName;
    }

    private void DoClearEffectiveTime()
    {
        // Setting null makes the EffectiveTime subscription hide the delete button.
        ViewModel.Model.EffectiveTime = null;
    }
}
