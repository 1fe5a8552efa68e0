/*
 * Binds a case update form's layout controls to a CaseUpdateFormViewModel and its Model with
 * ReactiveUI. When a view model is set, OnViewModelChanged subscribes control values, labels,
 * visibilities and error texts to model properties. It also adds a few reverse subscriptions that
 * push user edits back to the model: case description, estimated cost, external number, the
 * multiple-cases switch and the time zone. Changes to the model's item lists call Update* methods,
 * which clear and rebuild their containers row by row. Every subscription goes into the
 * CompositeDisposable passed in, so the wiring lives until that set is disposed. Change monitoring
 * on the model starts only after all wiring is in place.
 */
using System.Globalization;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Extensions;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Extensions;
using LordaLin.Imms.Wpf.View.Layouts;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "CaseUpdateWindow.CaseUpdateContent")]
public sealed partial class CaseUpdateFormView : UserControlView<CaseUpdateFormViewModel>
{
    /// <summary>
    /// Created once in the constructor. UpdateContainersVisibility hands it to the effective time
    /// container as its delete command each time it runs. Running it clears Model.EffectiveTime,
    /// and the EffectiveTime subscription then collapses that delete button.
    /// </summary>
    private ReactiveCommand<Unit, Unit> ClearEffectiveTimeCommand { get; }

    /// <summary>
    /// Sets the initial section state before any view model exists. UpdateUi later overwrites
    /// NotifiedPersonsSection visibility from AreNotifiedPersonsVisible once a model is present.
    /// </summary>
    public CaseUpdateFormView()
    {
        InitializeComponent();

        FormLayout.CategorySection.Visibility = Visibility.Collapsed;
        FormLayout.NotifiedPersonsSection.Visibility = Visibility.Visible;

        ClearEffectiveTimeCommand = ReactiveCommand.Create(DoClearEffectiveTime);
    }

    /// <summary>
    /// Does nothing beyond the base call when the new view model is null. Otherwise the order is:
    /// shared layout setup, the property subscriptions, the section commands, time zone wiring, the
    /// switch and container commands, and finally StartChangeMonitoring.
    /// </summary>
    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        if (ViewModel is null)
        {
            return;
        }

        // Shared form setup runs first, so the form-specific wiring below can override what it
        // sets.
        FormLayout.Configure(ViewModel, disposables);

        // The banner text is read once here and is not observed; only the banner's visibility
        // follows HasRestrictedFields afterwards.
        FormLayout.RestrictedFieldsBannerLayout.Text = ViewModel.RestrictedFieldsText;
        FormLayout.LocationContainer.ClickCommand = ViewModel.ShowLocationsCommand;

        // WhenAnyValue emits the current value on subscribe, so the banner starts in the right
        // state. ObserveOn moves every control write to the UI thread, because WPF controls may
        // only be touched there.
        ViewModel.WhenAnyValue(vm => vm.HasRestrictedFields)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(hasRestrictedFields =>
            {
                FormLayout.RestrictedFieldsBannerLayout.Visibility = hasRestrictedFields ? Visibility.Visible : Visibility.Collapsed;
            })
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.Model.CanSelectInitialPriority)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(canSelect =>
            {
                FormLayout.PriorityContainer.Visibility = canSelect ? Visibility.Visible : Visibility.Collapsed;
            })
            .DisposeWith(disposables);

        // UpdateLocationContainer also writes this value when Model.Location changes.
        ViewModel.WhenAnyValue(vm => vm.Model.LocationName)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(location => FormLayout.LocationContainer.EntryValue = location)
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.Model.CaseDescription)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(description => FormLayout.CaseDescriptionContainer.EntryValue = description)
            .DisposeWith(disposables);

        // Writes user edits back to the model without a feedback loop. Skip(1) drops the value the
        // control holds when the subscription starts. The Where drops any value that already
        // equals the model's. Example: the model sets "Leak", the subscription above copies "Leak"
        // into the control, this stream sees "Leak" equal to the model, and nothing is written
        // back.
        FormLayout.CaseDescriptionContainer
            .WhenAnyValue(v => v.EntryValue)
            .Skip(1)
            .Where(description => description != ViewModel.Model.CaseDescription)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(description => ViewModel.Model.CaseDescription = description)
            .DisposeWith(disposables);

        // UpdateContainersVisibility sets the same visibility from the same flag whenever IsCreate
        // changes.
        ViewModel.WhenAnyValue(vm => vm.Model.IsCaseDescriptionAllowed)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isVisible =>
            {
                FormLayout.CaseDescriptionContainer.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            })
            .DisposeWith(disposables);

        // The lambda parameter is named priority but carries the problem cause name.
        ViewModel.WhenAnyValue(vm => vm.Model.ProblemCauseName)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(priority => FormLayout.ProblemCauseContainer.EntryValue = priority)
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.Model.ProblemCauseError)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(error => FormLayout.ProblemCauseError.ErrorText = error)
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.Model.ResolutionName)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(name => FormLayout.ResolutionContainer.EntryValue = name)
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.Model.ResolutionError)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(error => FormLayout.ResolutionError.ErrorText = error)
            .DisposeWith(disposables);

        // FollowUpTaskName drives two things: this stream hides the layout for a null or empty
        // name, and the next one copies the text.
        ViewModel.WhenAnyValue(vm => vm.Model.FollowUpTaskName)
            .Select(taskName => string.IsNullOrEmpty(taskName) ? Visibility.Collapsed : Visibility.Visible)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(visibility => FormLayout.FollowUpTaskLayout.Visibility = visibility)
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.Model.FollowUpTaskName)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(name => FormLayout.FollowUpTaskLayout.EntryValue = name)
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.Model.JobNumberName)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(name => FormLayout.JobNumberContainer.EntryValue = name)
            .DisposeWith(disposables);

        // BudgetName becomes the container's label, while the selected budget itself (below)
        // becomes its value.
        ViewModel.WhenAnyValue(vm => vm.Model.BudgetName)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(name => FormLayout.ServiceBudgetContainer.EntryName = name)
            .DisposeWith(disposables);

        // Shows the budget's Name, or the NotSet resource text when no budget is chosen.
        ViewModel.WhenAnyValue(vm => vm.Model.Budget)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(budget => FormLayout.ServiceBudgetContainer.EntryValue = budget?.Name ?? AppResources.NotSet)
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.Model.BudgetError)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(error => FormLayout.BudgetError.ErrorText = error)
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.Model.EstimatedCostTitle)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(name => FormLayout.EstimatedCostContainer.EntryName = name)
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.Model.EstimatedCostAmount)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(number => FormLayout.EstimatedCostContainer.EntryValue = number)
            .DisposeWith(disposables);

        // Same feedback guard as the case description. Here the amount is not assigned to the
        // model directly; it goes to UpdateEstimatedCostAmountCommand as an invariant-culture
        // string. For example, 12.5 is sent as "12.5" whatever the UI culture's decimal separator
        // is. A null amount is passed as null.
        FormLayout.EstimatedCostContainer
            .WhenAnyValue(v => v.EntryValue)
            .Skip(1)
            .Where(amount => amount != ViewModel.Model.EstimatedCostAmount)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(amount => ViewModel.UpdateEstimatedCostAmountCommand.InvokeCommand(amount?.ToString(CultureInfo.InvariantCulture)))
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.Model.EstimatedCostError)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(error => FormLayout.EstimatedCostError.ErrorText = error)
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.Model.EstimatedCostCurrencyTitle)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(name => FormLayout.EstimatedCostCurrencyContainer.EntryName = name)
            .DisposeWith(disposables);

        // The currency is shown through its EnumMember attribute value, or NotSet when no currency
        // is chosen.
        ViewModel.WhenAnyValue(vm => vm.Model.EstimatedCostCurrency)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(
                currency => FormLayout.EstimatedCostCurrencyContainer.EntryValue = currency?.GetEnumMemberAttributeValue() ?? AppResources.NotSet)
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.Model.EstimatedCostCurrencyError)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(error => FormLayout.EstimatedCostCurrencyError.ErrorText = error)
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.Model.ExternalNumberName)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(name => FormLayout.ExternalNumberSection.EntryName = name)
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.Model.ExternalNumber)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(number => FormLayout.ExternalNumberSection.EntryValue = number)
            .DisposeWith(disposables);

        // External number edits use the same Skip(1) and equality guard as the case description,
        // so values copied in from the model are not echoed back.
        FormLayout.ExternalNumberSection.WhenAnyValue(v => v.EntryValue)
            .Skip(1)
            .Where(number => number != ViewModel.Model.ExternalNumber)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(number => ViewModel.Model.ExternalNumber = number)
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.Model.ExternalNumberError)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(error => FormLayout.ExternalNumberError.ErrorText = error)
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.Model.DevicesError)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(error => FormLayout.DevicesError.ErrorText = error)
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.Model.CaseDescriptionError)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(error => FormLayout.CaseDescriptionError.ErrorText = error)
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.Model.JobNumberError)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(error => FormLayout.JobNumberError.ErrorText = error)
            .DisposeWith(disposables);

        // Runs the full UpdateUi refresh once on subscribe and again whenever Model is replaced by
        // a non-null instance. The same disposables are passed through, so the custom-field
        // subscriptions made there are released with the rest.
        ViewModel.WhenAnyValue(vm => vm.Model)
            .Where(model => model is not null)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateUi(disposables))
            .DisposeWith(disposables);

        // Fires once on subscribe and on every IsCreate change. Create mode decides which
        // containers show and whether effective time can be set.
        ViewModel.WhenAnyValue(vm => vm.Model.IsCreate)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateContainersVisibility())
            .DisposeWith(disposables);

        // Select plus Switch follows the current Model's list. When Model is replaced, the old
        // model's change stream is dropped and the new one's is used, so only the live list
        // triggers rebuilds. The change sets themselves are ignored, and each one triggers a full
        // rebuild.
        ViewModel.WhenAnyValue(vm => vm.Model).Where(model => model is not null).Select(model => model.AssignedUsers.Connect()).Switch()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateAssignedUsers())
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.Model).Where(model => model is not null).Select(model => model.Symptoms.Connect()).Switch()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateSymptoms())
            .DisposeWith(disposables);

        // The stream comes from DeviceModels, but UpdateDevices builds its rows from
        // VisibleDevices.
        ViewModel.WhenAnyValue(vm => vm.Model).Where(model => model is not null).Select(model => model.DeviceModels.Connect()).Switch()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateDevices())
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.Model).Where(model => model is not null).Select(model => model.NotifiedPersons.Connect()).Switch()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateNotifiedPersons())
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.Model).Where(model => model is not null).Select(model => model.Activities.Connect()).Switch()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateActivities())
            .DisposeWith(disposables);

        // One rebuild covers both material and miscellaneous usages, since both come from the same
        // ResourceUsages list.
        ViewModel.WhenAnyValue(vm => vm.Model).Where(model => model is not null).Select(model => model.ResourceUsages.Connect()).Switch()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateResourceUsages())
            .DisposeWith(disposables);

        // A location change refreshes both the container's visibility and its shown name.
        ViewModel.WhenAnyValue(vm => vm.Model.Location)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateLocationContainer())
            .DisposeWith(disposables);

        // The two-property overload emits whenever either Cause or Resolution changes. The values
        // are ignored, because UpdateProblemCauseAndResolution reads the model itself.
        ViewModel.WhenAnyValue(vm => vm.Model.Cause, vm => vm.Model.Resolution)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateProblemCauseAndResolution())
            .DisposeWith(disposables);

        // The effective time delete button is offered only while an effective time is set.
        ViewModel.WhenAnyValue(vm => vm.Model.EffectiveTime)
            .Select(effectiveTime => effectiveTime.HasValue ? Visibility.Visible : Visibility.Collapsed)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(visibility => FormLayout.EffectiveTimeContainer.DeleteButtonVisibility = visibility)
            .DisposeWith(disposables);

        // These only assign labels and commands. ViewModel is non-null on this path, so their
        // null-conditional reads always yield the view model's commands here.
        ConfigureNotifiedPersonsSection();
        ConfigureAssignedUsersSection();
        ConfigureActivitiesSection();
        ConfigureResourceUsagesSections();

        ActivateDateTimeZone(disposables);

        // Caps how many characters the description entry accepts, using the model's constant.
        FormLayout.CaseDescriptionContainer.EntryValueLayout.SetMaxLength(CaseUpdateModel.CaseDescriptionMaxLength);

        // The switch's starting state is set before the Checked and Unchecked handlers are
        // subscribed. Setting it here therefore does not write back to the model.
        FormLayout.MultipleCasesSwitch.IsChecked = ViewModel.Model.IsMultipleCases;
        // WPF raises Checked and Unchecked as separate events, so each gets its own subscription
        // that sets the flag to true or false.
        FormLayout.MultipleCasesSwitch
            .Events()
            .Checked
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => ViewModel.Model.IsMultipleCases = true)
            .DisposeWith(disposables);

        FormLayout.MultipleCasesSwitch
            .Events()
            .Unchecked
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => ViewModel.Model.IsMultipleCases = false)
            .DisposeWith(disposables);

        // Each picker container opens its list through ClickCommand and clears its value through
        // DeleteCommand; both are view model commands.
        FormLayout.JobNumberContainer.ClickCommand = ViewModel.ShowJobNumbersCommand;
        FormLayout.JobNumberContainer.DeleteCommand = ViewModel.DeleteJobNumberCommand;

        FormLayout.SymptomsContainer.ClickCommand = ViewModel.ShowSymptomsCommand;
        FormLayout.SymptomsContainer.DeleteCommand = ViewModel.DeleteSymptomsCommand;

        FormLayout.ProblemCauseContainer.ClickCommand = ViewModel.ShowProblemCausesCommand;
        FormLayout.ProblemCauseContainer.DeleteCommand = ViewModel.DeleteProblemCausesCommand;

        FormLayout.ResolutionContainer.ClickCommand = ViewModel.ShowResolutionsCommand;
        FormLayout.ResolutionContainer.DeleteCommand = ViewModel.DeleteResolutionsCommand;

        FormLayout.ShowHelpButton.Command = ViewModel.ShowMultipleCasesHelpCommand;
        FormLayout.ServiceBudgetContainer.ClickCommand = ViewModel.ShowServiceBudgetsCommand;

        FormLayout.EstimatedCostCurrencyContainer.ClickCommand = ViewModel.ShowCurrencyListCommand;

        FormLayout.AddDeviceLayout.SetLabelText(AppResources.SystemElement);
        FormLayout.AddDeviceLayout.Button.Command = ViewModel.ShowDevicesCommand;

        // Read once when the view model is set; later changes to this permission do not re-enable
        // or disable the picker.
        FormLayout.ReportedDateContainer.EntryValuePicker.IsEnabled = ViewModel.Model.CanUpdateReportedOnDateForCase;

        // The cause delete button shows only while a cause is set.
        ViewModel
            .WhenAnyValue(vm => vm.Model.Cause)
            .Select(cause => cause is not null ? Visibility.Visible : Visibility.Collapsed)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(visibility => FormLayout.ProblemCauseContainer.DeleteButtonVisibility = visibility)
            .DisposeWith(disposables);

        ViewModel
            .WhenAnyValue(vm => vm.Model.Resolution)
            .Select(resolution => resolution is not null ? Visibility.Visible : Visibility.Collapsed)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(visibility => FormLayout.ResolutionContainer.DeleteButtonVisibility = visibility)
            .DisposeWith(disposables);

        // The job number delete button shows only while a job number is set and CanChangeJobNumber
        // is true. CanChangeJobNumber is not observed itself; it is read each time JobNumber
        // changes. The Select runs after ObserveOn, so that read happens on the UI thread.
        ViewModel
            .WhenAnyValue(vm => vm.Model.JobNumber)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Select(
                jobNumber =>
                    jobNumber is not null && ViewModel.Model.CanChangeJobNumber ? Visibility.Visible : Visibility.Collapsed)
            .Subscribe(visibility => FormLayout.JobNumberContainer.DeleteButtonVisibility = visibility)
            .DisposeWith(disposables);

        // Called last, after every subscription and command assignment above is in place.
        ViewModel.Model.StartChangeMonitoring();
    }

    /// <summary>
    /// Fills the time zone combo with display names and keeps it in step with Model.IsLocalTimeZone
    /// in both directions. The model-to-combo direction is deferred until the combo has loaded. The
    /// combo-to-model direction is active at once.
    /// </summary>
    private void ActivateDateTimeZone(CompositeDisposable disposables)
    {
        if (ViewModel is null)
        {
            return;
        }

        // Materialised once, so the same list serves as the display source, the index lookup and
        // the name match.
        var models = ViewModel.Model.GetTimeZoneModels().ToList();
        // The combo holds plain display-name strings, so a selection maps back to a model by
        // string comparison.
        FormLayout.TimeZoneContainer.EntryValueComboBox.ItemsSource = models.Select(it => it.DisplayName);
        // Selecting by index from the model is deferred until the combo's Loaded event.
        FormLayout.TimeZoneContainer.EntryValueComboBox
            .Events()
            .Loaded
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => SubscribeTimeZoneContainer(models, disposables))
            .DisposeWith(disposables);
        // Takes the first added item as a display name and finds the model with that name. If no
        // model matches, FirstOrDefault yields null and the flag defaults to true. For example, a
        // name missing from the list sets IsLocalTimeZone to true.
        FormLayout.TimeZoneContainer.EntryValueComboBox
            .Events()
            .SelectionChanged
            .Select(it => it.AddedItems[0]?.ToString())
            .Select(displayName => models.FirstOrDefault(model => model.DisplayName == displayName)?.IsLocalTimeZone ?? true)
            .Subscribe(isLocalTimeZone => ViewModel.Model.IsLocalTimeZone = isLocalTimeZone)
            .DisposeWith(disposables);
    }

    /// <summary>
    /// Selects the first time zone model whose IsLocalTimeZone equals the model's flag, by its
    /// index in the list. If none matches, the current selection is left unchanged. Setting
    /// SelectedIndex raises SelectionChanged, which maps back to the same flag value, so the round
    /// trip settles.
    /// </summary>
    private void SubscribeTimeZoneContainer(IList<TimeZoneModel> models, CompositeDisposable compositeDisposable)
    {
        // Local copy, so the null check and the subscription below use the same reference.
        var model = ViewModel;
        if (model is null)
        {
            return;
        }

        model.WhenAnyValue(vm => vm.Model.IsLocalTimeZone)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isLocalTimeZone =>
            {
                var selectedTimeZone = models.FirstOrDefault(timeZoneModel => timeZoneModel.IsLocalTimeZone == isLocalTimeZone);
                if (selectedTimeZone is null)
                {
                    return;
                }

                FormLayout.TimeZoneContainer.EntryValueComboBox.SelectedIndex = models.IndexOf(selectedTimeZone);
            })
            .DisposeWith(compositeDisposable);
    }

    /// <summary>
    /// The section header and the add button's label both use the same static name from
    /// CaseUpdateModel.
    /// </summary>
    private void ConfigureNotifiedPersonsSection()
    {
        FormLayout.NotifiedPersonsSectionHeader.SetHeader(CaseUpdateModel.NotifiedSectionHeaderName);
        FormLayout.AddNotifiedPersonsLayout.AddButton.Label.Content = CaseUpdateModel.NotifiedSectionHeaderName;

        FormLayout.AddNotifiedPersonsLayout.AddButton.AddCommand = ViewModel?.AddNotifiedCommand;
        FormLayout.AddNotifiedPersonsLayout.AddCurrentUser.Command = ViewModel?.NotifyCurrentUserCommand;
    }

    private void ConfigureAssignedUsersSection()
    {
        FormLayout.AddAssignedUsersLayout.AddButton.AddCommand = ViewModel?.AddAssignedCommand;
        FormLayout.AddAssignedUsersLayout.AddCurrentUser.Command = ViewModel?.AssignCurrentUserCommand;
    }

    private void ConfigureActivitiesSection()
    {
        FormLayout.AddActivityLayout.AddCommand = ViewModel?.AddActivityCommand;
    }

    /// <summary>
    /// One AddResourceUsageCommand backs both sections. The material button passes true as the
    /// command parameter, while the miscellaneous layout's AddCommand gets no parameter here.
    /// </summary>
    private void ConfigureResourceUsagesSections()
    {
        FormLayout.AddMaterialUsageLayout.Button.Command = ViewModel?.AddResourceUsageCommand;
        FormLayout.AddMaterialUsageLayout.Button.CommandParameter = true;

        FormLayout.AddMiscellaneousUsageLayout.AddCommand = ViewModel?.AddResourceUsageCommand;
    }

    /// <summary>
    /// Full refresh used on each model replacement and after any custom field change. It sets
    /// section visibilities, titles and enabled states, re-adds custom fields, then rebuilds
    /// symptoms, devices, activities, resource usages and the files section. Assigned users and
    /// notified persons are not rebuilt here; their own change streams do that.
    /// </summary>
    private void UpdateUi(CompositeDisposable disposables)
    {
        if (ViewModel is null)
        {
            return;
        }

        FormLayout.TimeZoneContainer.Visibility = ViewModel.Model.IsTimeZoneVisible
            ? Visibility.Visible
            : Visibility.Collapsed;

        FormLayout.MultipleCasesSwitchContainer.Visibility = ViewModel.Model.IsMultipleCasesSwitchVisible
            ? Visibility.Visible
            : Visibility.Collapsed;

        FormLayout.JobNumberContainer.Visibility = ViewModel.Model.IsJobNumberAllowed
            ? Visibility.Visible
            : Visibility.Collapsed;
        FormLayout.DueDateContainer.Visibility = ViewModel.Model.IsDueDateVisible
            ? Visibility.Visible
            : Visibility.Collapsed;
        FormLayout.ServiceBudgetContainer.Visibility = ViewModel.Model.IsBudgetVisible
            ? Visibility.Visible
            : Visibility.Collapsed;
        // Estimated cost and its currency share one condition: both IsEstimatedCostAllowed and
        // IsEstimatedCostVisible must be true.
        FormLayout.EstimatedCostContainer.Visibility = ViewModel.Model is { IsEstimatedCostAllowed: true, IsEstimatedCostVisible: true }
            ? Visibility.Visible
            : Visibility.Collapsed;
        FormLayout.EstimatedCostCurrencyContainer.Visibility = ViewModel.Model is { IsEstimatedCostAllowed: true, IsEstimatedCostVisible: true }
            ? Visibility.Visible
            : Visibility.Collapsed;
        FormLayout.ExternalNumberSection.Visibility = ViewModel.Model.IsExternalNumberAllowed
            ? Visibility.Visible
            : Visibility.Collapsed;
        FormLayout.LocationContainer.Visibility = ViewModel.Model.IsLocationVisible
            ? Visibility.Visible
            : Visibility.Collapsed;
        FormLayout.AssignedUsersSection.Visibility = ViewModel.Model.AreAssignedUsersVisible
            ? Visibility.Visible
            : Visibility.Collapsed;
        FormLayout.NotifiedPersonsSection.Visibility = ViewModel.Model.AreNotifiedPersonsVisible
            ? Visibility.Visible
            : Visibility.Collapsed;
        FormLayout.CaseDescriptionContainer.EntryName = ViewModel.Model.CaseDescriptionTitle;
        // The description is editable unless the field behaviour marks the Description field
        // read-only.
        FormLayout.CaseDescriptionContainer.IsEnabled = !ViewModel.Model.FieldBehaviorModel.IsReadOnly(SRField.Description);
        FormLayout.LocationContainer.EntryName = ViewModel.Model.LocationTitle;
        FormLayout.JobNumberContainer.EntryName = ViewModel.Model.JobNumberTitle;
        FormLayout.EstimatedCostContainer.EntryName = ViewModel.Model.EstimatedCostTitle;
        FormLayout.EstimatedCostCurrencyContainer.EntryName = ViewModel.Model.EstimatedCostCurrencyTitle;

        FormLayout.JobNumberContainer.IsEnabled = ViewModel.Model.CanChangeJobNumber;
        FormLayout.DueDateContainer.IsEnabled = ViewModel.Model.CanChangeDueDate;
        FormLayout.EstimatedCostContainer.IsEnabled = ViewModel.Model.CanChangeEstimatedCost;
        FormLayout.EstimatedCostCurrencyContainer.IsEnabled = ViewModel.Model.CanChangeEstimatedCost;
        FormLayout.AssignedUsersSection.IsEnabled = ViewModel.Model.CanChangeAssignedUsers;

        // The custom fields container is collapsed when the model has zero groups.
        FormLayout.CustomFieldsContainer.Visibility = ViewModel.Model.CustomFieldsModel.Groups.Count == 0
            ? Visibility.Collapsed
            : Visibility.Visible;

        // The callback runs after a custom field changes. It updates the description hint if
        // needed and then reruns this whole method, which calls AddCustomFields again with the
        // same disposables.
        FormLayout.CustomFieldsContainer.AddCustomFields(
            ViewModel.Model.EntityDetails,
            ViewModel.CustomFieldFileManager,
            ViewModel.AutoCompleteProvider,
            ViewModel.Model.CustomFieldsModel,
            () =>
            {
                ViewModel.Model.UpdateDescriptionHintIfNeeded();
                UpdateUi(disposables);
            },
            disposables);

        UpdateSymptoms();
        UpdateDevices();
        UpdateActivities();
        UpdateResourceUsages();

        FormLayout.UpdateFilesSection(ViewModel, disposables);
    }

    /// <summary>
    /// Sets the visibilities that depend on create versus update mode, and on fields the model
    /// exposes for that mode. The category section shows only when creating. Effective time shows
    /// only when updating with backdating enabled.
    /// </summary>
    private void UpdateContainersVisibility()
    {
        if (ViewModel is null)
        {
            return;
        }

        FormLayout.CategorizeSection.Visibility = ViewModel.Model.IsCreate ? Visibility.Visible : Visibility.Collapsed;
        FormLayout.NameContainer.Visibility = ViewModel.Model.IsNameVisible ? Visibility.Visible : Visibility.Collapsed;
        FormLayout.CaseDescriptionContainer.Visibility = ViewModel.Model.IsCaseDescriptionAllowed
            ? Visibility.Visible
            : Visibility.Collapsed;
        FormLayout.DescriptionContainer.Visibility = ViewModel.Model.IsDescriptionVisible
            ? Visibility.Visible
            : Visibility.Collapsed;
        FormLayout.ReportedDateContainer.Visibility = ViewModel.Model.IsReportedDateVisible
            ? Visibility.Visible
            : Visibility.Collapsed;
        FormLayout.EffectiveTimeContainer.Visibility =
            ViewModel.Model.IsBackdatingEnabled && !ViewModel.Model.IsCreate
                ? Visibility.Visible
                : Visibility.Collapsed;

        FormLayout.EffectiveTimeContainer.DeleteCommand = ClearEffectiveTimeCommand;
    }

    /// <summary>
    /// Returns at once if there is no model. If devices are hidden, it collapses the container and
    /// returns before the add-device and multiple-cases visibilities below are touched. Otherwise
    /// it clears the rows and builds one per visible device, and every handler on a row captures
    /// that device's Id.
    /// </summary>
    private void UpdateDevices()
    {
        if (ViewModel?.Model is null)
        {
            return;
        }

        if (!ViewModel.Model.AreDevicesVisible)
        {
            FormLayout.DevicesContainer.Visibility = Visibility.Collapsed;
            return;
        }

        FormLayout.DevicesContainer.Visibility = Visibility.Visible;
        FormLayout.DevicesContainerHeader.HeaderText = ViewModel.Model.DevicesTitle;
        FormLayout.DeviceItemsContainer.Items.Clear();

        foreach (var deviceModel in ViewModel.Model.VisibleDevices)
        {
            // The row is given the resolve-before title along with its device model.
            var deviceLayout = new UpdateFormDeviceListItemLayout(deviceModel, ViewModel.Model.ResolveBeforeTitle);
            if (ViewModel.Model.CanEditDevices)
            {
                deviceLayout.DeleteButton.Visibility = Visibility.Visible;
                // The delete runs asynchronously through RunAndForget, so the click handler does
                // not wait for it.
                deviceLayout.DeleteButton.Click += (_, _) => ViewModel.DeleteDeviceAsync(deviceModel.Id).RunAndForget();
            }

            FormLayout.DeviceItemsContainer.Items.Add(deviceLayout);

            // The per-device symptoms controls are set up only when the model shows symptoms per
            // device.
            if (ViewModel.Model.AreDeviceSymptomsVisible)
            {
                deviceLayout.SymptomsButton.Visibility = Visibility.Visible;
                deviceLayout.SymptomsLabel.Content = ViewModel.Model.SymptomsTitle;
                deviceLayout.SymptomsText.Text = deviceModel.SymptomsName;
                deviceLayout.SymptomsButton.Command = ViewModel.ShowSymptomsForDeviceCommand;
                // The shared symptoms command receives the device Id as its parameter, so it knows
                // which row was clicked.
                deviceLayout.SymptomsButton.CommandParameter = deviceModel.Id;

                deviceLayout.SymptomsDeleteButton.Visibility = deviceModel.IsDeleteSymptomsVisible
                    ? Visibility.Visible
                    : Visibility.Collapsed;
                deviceLayout.SymptomsDeleteButton.DeleteButton.Command = ViewModel.DeleteSymptomsForDeviceCommand;
                deviceLayout.SymptomsDeleteButton.DeleteButton.CommandParameter = deviceModel.Id;
            }


            if (ViewModel.Model.IsDeviceIssueOccurredVisible)
            {
                deviceLayout.IssueOccurredLayout.Visibility = Visibility.Visible;
                // Configured as a date picker with the issue-occurred required text; the third
                // argument is whether the device already has a date.
                deviceLayout.IssueOccurredLayout.Configure(AppResources.IssueOccurredRequired, Telerik.Windows.Controls.InputMode.DatePicker, deviceModel.IssueOccurred.HasValue);
                deviceLayout.IssueOccurredLayout.Value = deviceModel.IssueOccurred;
                // A picked or cleared date is written back to this device (after the load above,
                // so loading it writes nothing).
                deviceLayout.IssueOccurredLayout.ValueText.SelectionChanged += (_, _) =>
                {
                    if (deviceLayout.IssueOccurredLayout.ValueText.SelectedValue != deviceModel.IssueOccurred)
                    {
                        ViewModel?.UpdateDeviceIssueOccuredDate(deviceLayout.IssueOccurredLayout.ValueText.SelectedValue, deviceModel.Id);
                    }
                };
            }

            // Resolve-before needs both the form-wide flag and the device's own flag.
            if (ViewModel.Model.IsDeviceResolveBeforeVisible && deviceModel.IsResolveBeforeVisible)
            {
                deviceLayout.ResolveBeforeContainer.Visibility = Visibility.Visible;
                deviceLayout.ResolveBeforeContainer.EntryName = ViewModel.Model.ResolveBeforeTitle;
                deviceLayout.ResolveBeforeContainer.EntryValue = deviceModel.ResolveBeforeName;

                deviceLayout.ResolveBeforeContainer.ClickCommand = ViewModel.ShowResolveBeforeCommand;
                deviceLayout.ResolveBeforeContainer.EntryValueButton.CommandParameter = deviceModel.Id;
            }

            if (ViewModel.Model.IsDeviceProblemCauseVisible)
            {
                deviceLayout.ProblemCauseContainer.Visibility = Visibility.Visible;
                deviceLayout.ProblemCauseContainer.EntryName = ViewModel.Model.ProblemCauseTitle;
                deviceLayout.ProblemCauseContainer.EntryValue = deviceModel.ProblemCauseName;

                // This uses the same ShowProblemCausesCommand as the form-level container, but
                // passes a tuple of the device Id and a default point, tying the choice to this
                // device. Delete passes the device Id through the delete button's parameter.
                deviceLayout.ProblemCauseContainer.Click += (_, _) =>
                    ViewModel.ShowProblemCausesCommand.InvokeCommand((deviceModel.Id, default(Microsoft.Maui.Graphics.Point)));
                deviceLayout.ProblemCauseContainer.DeleteCommand = ViewModel.DeleteProblemCausesCommand;
                deviceLayout.ProblemCauseContainer.DeleteButton.DeleteButton.CommandParameter = deviceModel.Id;
                // The delete button shows only while this device has a cause.
                deviceLayout.ProblemCauseContainer.DeleteButtonVisibility = deviceModel.Cause is not null
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }

            if (ViewModel.Model.IsDeviceResolutionVisible)
            {
                deviceLayout.ResolutionContainer.Visibility = Visibility.Visible;
                deviceLayout.ResolutionContainer.EntryName = ViewModel.Model.ResolutionTitle;
                deviceLayout.ResolutionContainer.EntryValue = deviceModel.ResolutionName;

                // Same tuple form as the problem cause: the device Id with a default point.
                deviceLayout.ResolutionContainer.Click += (_, _) =>
                    ViewModel.ShowResolutionsCommand.InvokeCommand((deviceModel.Id, default(Microsoft.Maui.Graphics.Point)));
                deviceLayout.ResolutionContainer.DeleteCommand = ViewModel.DeleteResolutionsCommand;
                deviceLayout.ResolutionContainer.DeleteButton.DeleteButton.CommandParameter = deviceModel.Id;
                deviceLayout.ResolutionContainer.DeleteButtonVisibility = deviceModel.Resolution is not null
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }

            if (ViewModel.Model.IsDeviceIssueRestoredVisible)
            {
                deviceLayout.IssueRestoredLayout.Visibility = Visibility.Visible;
                // The third argument is the negation of IsIssueRestoredRequired.
                deviceLayout.IssueRestoredLayout.Configure(ViewModel.Model.IssueResolvedTitle, Telerik.Windows.Controls.InputMode.DatePicker,
                    !ViewModel.Model.IsIssueRestoredRequired);
                // The device's issue-resolved date is loaded, and a picked or cleared one written
                // back to it (required on a problem case's complete-diagnosis transition).
                deviceLayout.IssueRestoredLayout.Value = deviceModel.IssueRestored;
                deviceLayout.IssueRestoredLayout.ValueText.SelectionChanged += (_, _) =>
                {
                    if (deviceLayout.IssueRestoredLayout.ValueText.SelectedValue != deviceModel.IssueRestored)
                    {
                        ViewModel?.UpdateDeviceIssueRestoredDate(deviceLayout.IssueRestoredLayout.ValueText.SelectedValue, deviceModel.Id);
                    }
                };
            }

            // The pattern is true when the model is not in create mode, so reset and transition
            // actions are offered only for existing cases.
            if (ViewModel?.Model.IsCreate is not true)
            {
                deviceLayout.ConfigureActionReset(() =>
                {
                    // ViewModel is read again when the reset action runs, which may be long after
                    // this row was built.
                    var model = ViewModel;
                    if (model is null)
                    {
                        return;
                    }

                    // The command clears the device's transition and asks the form for a UI refresh,
                    // which rebuilds the device rows.
                    model.RemoveDeviceTransitionCommand.InvokeCommand(deviceModel.Id);
                });

                if (deviceModel.AreTransitionsVisible)
                {
                    // Builds one RadButton per transition, labelled with the capitalised
                    // transition name. Each button carries a ShowDeviceTransitionModel made at
                    // rebuild time from the device Id, the transition Id and HasAssetCapabilities,
                    // and a click passes that model to ShowDeviceTransitionCommand.Execute.
                    var transitions = deviceModel.Transitions.Items.Select(transition =>
                    {
                        var button = new RadButton() { Content = transition.Name.Capitalize() };
                        var model = new ShowDeviceTransitionModel(deviceModel.Id, transition.Id, transition.HasAssetCapabilities);
                        button.Click += (_, _) => ViewModel?.ShowDeviceTransitionCommand.Execute(model);
                        return button;
                    }).ToList();
                    deviceLayout.ConfigureActions(transitions);
                }
            }
        }

        // Only reached when devices are visible, because of the early return above.
        FormLayout.AddDeviceLayout.Visibility = ViewModel.Model.AreAddDevicesVisible
            ? Visibility.Visible
            : Visibility.Collapsed;

        FormLayout.MultipleCasesSwitchContainer.Visibility = ViewModel.Model.IsMultipleCasesSwitchVisible
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    /// <summary>
    /// Clears and rebuilds one label per assigned user from a snapshot of the list. Clicking a
    /// label calls DeleteAssigned with that user's Id. The label's delete button shows only when
    /// CanDeleteAssignee is true. When assigned users are hidden, the section is collapsed after
    /// the container is emptied.
    /// </summary>
    private void UpdateAssignedUsers()
    {
        if (ViewModel?.Model is null)
        {
            return;
        }

        FormLayout.AssignedUsersContainer.Items.Clear();

        if (ViewModel.Model.AreAssignedUsersVisible)
        {
            FormLayout.AssignedUsersSection.Visibility = Visibility.Visible;

            foreach (var user in ViewModel.Model.AssignedUsers.Items.ToList())
            {
                var label = new LabelDeleteLayout(user.FullName, null);
                label.Click += (_, _) => ViewModel.DeleteAssigned(user.Id);
                label.DeleteButton.Visibility = ViewModel.Model.CanDeleteAssignee
                    ? Visibility.Visible
                    : Visibility.Collapsed;

                FormLayout.AssignedUsersContainer.Items.Add(label);
            }

            // The add controls need both CanAssignCase and CanChangeAssignedUsers. The
            // current-user button is updated only in that case; otherwise it keeps its last
            // visibility inside the collapsed add layout.
            FormLayout.AddAssignedUsersLayout.Visibility = ViewModel.Model is { CanAssignCase: true, CanChangeAssignedUsers: true }
                ? Visibility.Visible
                : Visibility.Collapsed;

            if (ViewModel.Model is { CanAssignCase: true, CanChangeAssignedUsers: true })
            {
                FormLayout.AddAssignedUsersLayout.AddCurrentUser.Visibility = ViewModel.Model.IsAssignCurrentUserButtonVisible
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
        }
        else
        {
            FormLayout.AssignedUsersSection.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Rebuilds one label per notified person; clicking a label calls DeleteNotified with that
    /// person's Id. No flag gates the list here; section visibility is set in UpdateUi.
    /// </summary>
    private void UpdateNotifiedPersons()
    {
        if (ViewModel?.Model is null)
        {
            return;
        }

        FormLayout.NotifiedPersonsContainer.Items.Clear();

        foreach (var notifiedPerson in ViewModel.Model.NotifiedPersons.Items.ToList())
        {
            var label = new LabelDeleteLayout(notifiedPerson.FullName, null);
            label.Click += (_, _) => ViewModel.DeleteNotified(notifiedPerson.Id);

            FormLayout.NotifiedPersonsContainer.Items.Add(label);
        }

        // Hidden rather than Collapsed keeps the button's layout space, so nearby controls do not
        // shift when it disappears.
        FormLayout.AddNotifiedPersonsLayout.AddCurrentUser.Visibility = ViewModel.Model.IsNotifyCurrentUserButtonVisible
            ? Visibility.Visible
            : Visibility.Hidden;
    }

    /// <summary>
    /// The container is always cleared first. Rows are rebuilt only when CanCreateActivity is true;
    /// otherwise the section is collapsed and left empty. Each row's details and delete buttons
    /// send the activity's Uuid to the edit and delete commands.
    /// </summary>
    private void UpdateActivities()
    {
        if (ViewModel?.Model is null)
        {
            return;
        }

        FormLayout.ActivitiesContainer.Items.Clear();

        if (ViewModel.Model.CanCreateActivity)
        {
            FormLayout.ActivitiesSection.Visibility = Visibility.Visible;

            foreach (var activityModel in ViewModel.Model.Activities.Items.ToList())
            {
                var layout = new UpdateActivityLayout(activityModel);
                layout.DetailsButton.Click +=
                    (_, _) => ViewModel.EditActivityCommand.InvokeCommand(activityModel.Uuid);
                layout.DeleteButton.Click += (_, _) => ViewModel.DeleteActivityCommand.InvokeCommand(activityModel.Uuid);

                // Billable labour shows unless the activity's billable labour model is disabled.
                layout.BillableLaborContainer.Visibility = !activityModel.BillableLaborModel.Disabled
                    ? Visibility.Visible
                    : Visibility.Collapsed;

                FormLayout.ActivitiesContainer.Items.Add(layout);
            }
        }
        else
        {
            FormLayout.ActivitiesSection.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Splits ResourceUsages by Type into the material and miscellaneous containers. Each side is
    /// cleared and then rebuilt only if its own create permission holds, and collapsed otherwise. A
    /// usage of any other Type appears in neither.
    /// </summary>
    private void UpdateResourceUsages()
    {
        if (ViewModel?.Model is null)
        {
            return;
        }

        FormLayout.MaterialUsagesContainer.Items.Clear();

        if (ViewModel.Model.CanCreateMaterialUsage)
        {
            FormLayout.MaterialUsagesSection.Visibility = Visibility.Visible;

            var usages = ViewModel.Model.ResourceUsages.Items
                .Where(it => it.Type == ResourceUsageModelType.MaterialUsage)
                .ToList();

            foreach (var resourceUsageModel in usages)
            {
                var layout = new UpdateResourceUsageLayout(resourceUsageModel);
                layout.DetailsButton.Click += (_, _) =>
                    ViewModel.EditResourceUsageCommand.InvokeCommand(resourceUsageModel.Uuid);
                layout.DeleteButton.Click += (_, _) =>
                    ViewModel.DeleteResourceUsageCommand.InvokeCommand(resourceUsageModel.Uuid);

                FormLayout.MaterialUsagesContainer.Items.Add(layout);
            }
        }
        else
        {
            FormLayout.MaterialUsagesSection.Visibility = Visibility.Collapsed;
        }

        FormLayout.MiscellaneousUsagesContainer.Items.Clear();

        if (ViewModel.Model.CanCreateMiscellaneousUsage)
        {
            FormLayout.MiscellaneousUsagesSection.Visibility = Visibility.Visible;

            var usages = ViewModel.Model.ResourceUsages.Items
                .Where(it => it.Type == ResourceUsageModelType.MiscellaneousUsage)
                .ToList();

            foreach (var resourceUsageModel in usages)
            {
                var layout = new UpdateResourceUsageLayout(resourceUsageModel);
                layout.DetailsButton.Click += (_, _) =>
                    ViewModel.EditResourceUsageCommand.InvokeCommand(resourceUsageModel.Uuid);
                layout.DeleteButton.Click += (_, _) =>
                    ViewModel.DeleteResourceUsageCommand.InvokeCommand(resourceUsageModel.Uuid);

                FormLayout.MiscellaneousUsagesContainer.Items.Add(layout);
            }
        }
        else
        {
            FormLayout.MiscellaneousUsagesSection.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Only checks ViewModel for null, not Model. The delete button's visibility comes from the
    /// view model's IsDeleteSymptomsVisible, not from the model. The method ends by refreshing the
    /// cause and resolution containers, so a symptoms change refreshes those too.
    /// </summary>
    private void UpdateSymptoms()
    {
        if (ViewModel is null)
        {
            return;
        }

        FormLayout.SymptomsContainer.Visibility = ViewModel.Model.AreSymptomsVisible ? Visibility.Visible : Visibility.Collapsed;
        FormLayout.SymptomsContainer.EntryName = ViewModel.Model.SymptomsTitle;
        FormLayout.SymptomsContainer.EntryValue = ViewModel.Model.SymptomsName;
        FormLayout.SymptomsContainer.DeleteButtonVisibility = ViewModel.IsDeleteSymptomsVisible
            ? Visibility.Visible
            : Visibility.Collapsed;

        UpdateProblemCauseAndResolution();
    }

    /// <summary>
    /// Sets only the titles and visibilities of the form-level cause and resolution containers.
    /// Their shown values come from the ProblemCauseName and ResolutionName subscriptions.
    /// </summary>
    private void UpdateProblemCauseAndResolution()
    {
        if (ViewModel is null)
        {
            return;
        }

        FormLayout.ProblemCauseContainer.EntryName = ViewModel.Model.ProblemCauseTitle;
        FormLayout.ResolutionContainer.EntryName = ViewModel.Model.ResolutionTitle;

        FormLayout.ProblemCauseContainer.Visibility = ViewModel.Model.IsProblemCauseVisible
            ? Visibility.Visible
            : Visibility.Collapsed;

        FormLayout.ResolutionContainer.Visibility = ViewModel.Model.IsResolutionVisible
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    /// <summary>
    /// Reads both the visibility and the shown name from the model each time Location changes.
    /// </summary>
    private void UpdateLocationContainer()
    {
        if (ViewModel is null)
        {
            return;
        }

        FormLayout.LocationContainer.Visibility = ViewModel.Model.IsLocationVisible ? Visibility.Visible : Visibility.Collapsed;
        FormLayout.LocationContainer.EntryValue = ViewModel.Model.LocationName;
    }

    /// <summary>
    /// Runs through ClearEffectiveTimeCommand. Setting EffectiveTime to null makes the
    /// EffectiveTime subscription collapse the delete button.
    /// </summary>
    private void DoClearEffectiveTime()
    {
        if (ViewModel?.Model is null)
        {
            return;
        }

        ViewModel.Model.EffectiveTime = null;
    }
}
