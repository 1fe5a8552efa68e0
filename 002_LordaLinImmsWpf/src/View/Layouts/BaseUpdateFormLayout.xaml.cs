/*
 * Connects a BaseUpdateFormViewModel to the named controls of a WPF update form. Configure is the
 * entry point. It needs a view model whose Model is already set, because it reads Model members
 * directly, and a CompositeDisposable that owns every subscription it creates. Most fields are
 * bound both ways by a pair of WhenAnyValue subscriptions. One pushes model values into the
 * control. The other writes control edits back only when they differ from the model, so a value
 * pushed into a control does not loop back. The private Update helpers recompute derived display
 * state when their trigger property changes, and UpdateUi reruns them whenever Model is replaced.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.View.Dialogs;
using ReactiveUI;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Layouts;
/// <summary>
/// Interaction logic for BaseUpdateFormLayout.
/// </summary>
public sealed partial class BaseUpdateFormLayout
{
    /// <summary>
    /// Initializes a new instance of the BaseUpdateFormLayout class.
    /// </summary>
    public BaseUpdateFormLayout()
    {
        // Builds the named controls from the XAML, so the constructor must finish before Configure
        // or UpdateFilesSection touch any of them.
        InitializeComponent();
    }
    /// <summary>
    /// Configures this instance.
    /// </summary>
    public void Configure<TUpdateModel, TUpdateViewModel, TParameter>(BaseUpdateFormViewModel<TUpdateModel, TUpdateViewModel, TParameter> viewModel, System.Reactive.Disposables.CompositeDisposable disposables) where TUpdateModel : BaseUpdateModel where TUpdateViewModel : BaseUpdateViewModel where TParameter : ViewModelBackStackParameter
    {
        // Only disposables is checked here; viewModel is dereferenced directly below, so callers
        // must not pass null.
        ArgumentNullException.ThrowIfNull(disposables);

        // The error and field bindings are made first; each subscription, like every one in this
        // class, is delivered on RxApp.MainThreadScheduler so control updates run on the UI
        // thread.
        BindErrors(viewModel, disposables);
        BindSharedUi(viewModel, disposables);
        // These command assignments are plain property sets, not subscriptions, so disposing the
        // CompositeDisposable leaves them in place.
        PriorityContainer.ClickCommand = viewModel.ShowPrioritiesCommand;
        StateReasonContainer.ClickCommand = viewModel.ShowStateReasonsCommand;
        StateReasonContainer.DeleteCommand = viewModel.DeleteStateReasonCommand;
        ExpectedReleaseDateContainer.DeleteCommand = viewModel.DeleteExpectedReleaseDateCommand;
        ScheduledDateContainer.DeleteCommand = viewModel.DeleteScheduledDateCommand;
        DueDateContainer.DeleteCommand = viewModel.DeleteDueDateCommand;
        ExternalNumberSection.ScanBarcodeCommand = viewModel.ScanBarcodeCommand;
        ResolveBeforeContainer.ClickCommand = viewModel.ShowResolveBeforeCommand;
        DoneButton.Command = viewModel.SaveFormCommand;
        CancelButton.Command = viewModel.CloseWindowCommand;
        // Any change to the ErrorMessages collection reference refreshes the error list and may
        // scroll the form (see UpdateErrorMessages).
        viewModel.WhenAnyValue(vm => vm.Model.ErrorMessages).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => UpdateErrorMessages(viewModel)).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.StateReason).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => UpdateStateReason(viewModel)).DisposeWith(disposables);
        // The null filter keeps UpdateUi from dereferencing a missing Model; each non-null
        // replacement reapplies the one-off values and derived states.
        viewModel.WhenAnyValue(vm => vm.Model).Where(model => model is not null).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => UpdateUi(viewModel)).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.ScheduledDate).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => UpdateScheduledDate(viewModel)).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.DueDate).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => UpdateDueDate(viewModel)).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.ExpectedReleaseDate).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => UpdateExpectedReleaseDate(viewModel)).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.Priority).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => UpdatePriority(viewModel)).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.ResolveBefore).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => UpdateResolveBefore(viewModel)).DisposeWith(disposables);
        // The Done button's enabled state tracks CanSave directly, alongside its SaveFormCommand
        // binding.
        viewModel.WhenAnyValue(vm => vm.CanSave).ObserveOn(RxApp.MainThreadScheduler).Subscribe(canSave => DoneButton.IsEnabled = canSave).DisposeWith(disposables);
        // Description uses a static limit on BaseUpdateModel, while the name limit comes from the
        // current Model instance. Both are read once here, so replacing Model later does not
        // reapply them.
        DescriptionContainer.EntryValueLayout.SetMaxLength(BaseUpdateModel.DescriptionMaxLength);
        NameContainer.EntryValueLayout.SetMaxLength(viewModel.Model.NameMaxLength);
        // Headers and labels are set once from the model title and AppResources; they have no
        // subscription and do not follow later changes.
        AssignedUsersSectionHeader.SetHeader(viewModel.Model.AssignedToTitle);
        AddAssignedUsersLayout.AddButton.Label.Content = AppResources.AssignedTo;
        ActivitiesSectionHeader.SetHeader(AppResources.Activities);
        AddActivityLayout.Label.Content = AppResources.Activity;
        MaterialUsagesSectionHeader.SetHeader(AppResources.MaterialUsage);
        AddMaterialUsageLayout.Label.Content = AppResources.MaterialUsage;
        MiscellaneousUsagesSectionHeader.SetHeader(AppResources.MiscellaneousExpenses);
        AddMiscellaneousUsageLayout.Label.Content = AppResources.MiscellaneousExpense;
    }
    /// <summary>
    /// Updates the files section.
    /// </summary>
    public void UpdateFilesSection<TUpdateModel, TUpdateViewModel, TParameter>(BaseUpdateFormViewModel<TUpdateModel, TUpdateViewModel, TParameter>? viewModel, System.Reactive.Disposables.CompositeDisposable disposables) where TUpdateModel : BaseUpdateModel where TUpdateViewModel : BaseUpdateViewModel where TParameter : ViewModelBackStackParameter
    {
        // Does nothing when either the view model or its Model is missing, leaving any existing
        // files layout in place.
        if (viewModel?.Model is null) return;
        // The section is rebuilt even when AreFilesVisible is false; only its visibility changes.
        FilesSection.Visibility = viewModel.Model.AreFilesVisible ? Visibility.Visible : Visibility.Collapsed;
        // Clearing before adding keeps exactly one UpdateFilesLayout in the section, so repeated
        // calls replace rather than stack layouts.
        FilesSection.Children.Clear();
        // The cast through object lets the generic TUpdateModel be treated as UpdateModel; if
        // Model is not an UpdateModel this throws InvalidCastException. The new layout's
        // subscriptions share the caller's disposables.
        FilesSection.Children.Add(new UpdateFilesLayout(viewModel.FormFileManager, ((UpdateModel)(object)viewModel.Model).Files, disposables, ((UpdateModel)(object)viewModel.Model).FileErrors, true, true, true, true, true, true));
    }

    /// <summary>
    /// Routes each model error property to the ErrorText of its matching error control, one
    /// subscription per pair, all owned by disposables.
    /// </summary>
    private void BindErrors<TUpdateModel, TUpdateViewModel, TParameter>(BaseUpdateFormViewModel<TUpdateModel, TUpdateViewModel, TParameter> viewModel, System.Reactive.Disposables.CompositeDisposable disposables) where TUpdateModel : BaseUpdateModel where TUpdateViewModel : BaseUpdateViewModel where TParameter : ViewModelBackStackParameter
    {
        viewModel.WhenAnyValue(vm => vm.Model.ContractError).ObserveOn(RxApp.MainThreadScheduler).Subscribe(error => ContractError.ErrorText = error).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.CategoryError).ObserveOn(RxApp.MainThreadScheduler).Subscribe(error => CategoryError.ErrorText = error).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.PriorityError).ObserveOn(RxApp.MainThreadScheduler).Subscribe(error => PriorityError.ErrorText = error).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.StateReasonError).ObserveOn(RxApp.MainThreadScheduler).Subscribe(error => StateReasonError.ErrorText = error).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.ExpectedReleaseDateError).ObserveOn(RxApp.MainThreadScheduler).Subscribe(error => ExpectedReleaseDateError.ErrorText = error).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.NameError).ObserveOn(RxApp.MainThreadScheduler).Subscribe(error => NameError.ErrorText = error).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.DescriptionError).ObserveOn(RxApp.MainThreadScheduler).Subscribe(error => DescriptionError.ErrorText = error).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.SymptomsError).ObserveOn(RxApp.MainThreadScheduler).Subscribe(error => SymptomsError.ErrorText = error).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.ReportedDateError).ObserveOn(RxApp.MainThreadScheduler).Subscribe(error => ReportedDateError.ErrorText = error).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.ScheduledDateError).ObserveOn(RxApp.MainThreadScheduler).Subscribe(error => ScheduledDateError.ErrorText = error).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.DueDateError).ObserveOn(RxApp.MainThreadScheduler).Subscribe(error => DueDateError.ErrorText = error).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.EffectiveTimeError).ObserveOn(RxApp.MainThreadScheduler).Subscribe(error => EffectiveTimeError.ErrorText = error).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.ActivitiesError).ObserveOn(RxApp.MainThreadScheduler).Subscribe(error => ActivitiesError.ErrorText = error).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.AssigneesError).ObserveOn(RxApp.MainThreadScheduler).Subscribe(error => AssigneesError.ErrorText = error).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.DueDateError).ObserveOn(RxApp.MainThreadScheduler).Subscribe(error => DueDateError.ErrorText = error).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.LocationError).ObserveOn(RxApp.MainThreadScheduler).Subscribe(error => LocationError.ErrorText = error).DisposeWith(disposables);
    }

    /// <summary>
    /// Sets up the two-way field bindings. Date and time fields ignore a null coming from the
    /// control, so clearing a picker never clears the model; clearing goes through the Delete
    /// commands instead.
    /// </summary>
    private void BindSharedUi<TUpdateModel, TUpdateViewModel, TParameter>(BaseUpdateFormViewModel<TUpdateModel, TUpdateViewModel, TParameter> viewModel, System.Reactive.Disposables.CompositeDisposable disposables) where TUpdateModel : BaseUpdateModel where TUpdateViewModel : BaseUpdateViewModel where TParameter : ViewModelBackStackParameter
    {
        // Example of the pair below: model EffectiveTime becomes 10:00, the control is set to
        // 10:00, and the control's echo equals the model, so it is filtered out. A user pick of
        // 12:00 differs and is written to the model.
        viewModel.WhenAnyValue(vm => vm.Model.EffectiveTime).ObserveOn(RxApp.MainThreadScheduler).Subscribe(time => EffectiveTimeContainer.EntryValue = time).DisposeWith(disposables);
        // The comparison reads the model at filter time, so it always checks against the current
        // value rather than one captured when the binding was made.
        EffectiveTimeContainer.WhenAnyValue(v => v.EntryValue).Where(time => time.HasValue && time != viewModel.Model.EffectiveTime).ObserveOn(RxApp.MainThreadScheduler).Subscribe(time => viewModel.Model.EffectiveTime = time).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.PriorityName).ObserveOn(RxApp.MainThreadScheduler).Subscribe(priority => PriorityContainer.EntryValue = priority).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.ExpectedReleaseDateName).ObserveOn(RxApp.MainThreadScheduler).Subscribe(name => ExpectedReleaseDateContainer.EntryName = name).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.ExpectedReleaseDate).ObserveOn(RxApp.MainThreadScheduler).Subscribe(date => ExpectedReleaseDateContainer.EntryValue = date).DisposeWith(disposables);
        ExpectedReleaseDateContainer.WhenAnyValue(v => v.EntryValue).Where(date => date.HasValue && date != viewModel.Model.ExpectedReleaseDate).ObserveOn(RxApp.MainThreadScheduler).Subscribe(date => viewModel.Model.ExpectedReleaseDate = date).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.Name).ObserveOn(RxApp.MainThreadScheduler).Subscribe(name => NameContainer.EntryValue = name).DisposeWith(disposables);
        // Skip(1) drops the value WhenAnyValue emits on subscription, so the control's starting
        // text cannot overwrite the model's Name. Unlike the date bindings, there is no HasValue
        // filter, so empty text is written through.
        NameContainer.WhenAnyValue(v => v.EntryValue).Skip(1).Where(name => name != viewModel.Model.Name).ObserveOn(RxApp.MainThreadScheduler).Subscribe(name => viewModel.Model.Name = name).DisposeWith(disposables);
        // Both this subscription and the IsCreate one below set NameContainer.Visibility.
        // Either way, IsNameVisible decides whether the field is shown.
        viewModel.WhenAnyValue(vm => vm.Model.IsNameVisible).ObserveOn(RxApp.MainThreadScheduler).Subscribe(isNameVisible => NameContainer.Visibility = isNameVisible ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.IsCreate).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => NameContainer.Visibility = viewModel.Model.IsNameVisible ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
        // The description label comes from the model's DescriptionHint and updates whenever that
        // hint changes.
        viewModel.WhenAnyValue(vm => vm.Model.DescriptionHint).ObserveOn(RxApp.MainThreadScheduler).Subscribe(hint => DescriptionContainer.EntryName = hint).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.Description).ObserveOn(RxApp.MainThreadScheduler).Subscribe(description => DescriptionContainer.EntryValue = description).DisposeWith(disposables);
        // Uses the same Skip(1) plus inequality pattern as Name, so the initial control value is
        // ignored and only real edits reach the model.
        DescriptionContainer.WhenAnyValue(v => v.EntryValue).Skip(1).Where(description => description != viewModel.Model.Description).ObserveOn(RxApp.MainThreadScheduler).Subscribe(description => viewModel.Model.Description = description).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.IsDescriptionVisible).ObserveOn(RxApp.MainThreadScheduler).Subscribe(isDescriptionVisible => DescriptionContainer.Visibility = isDescriptionVisible ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.ReportedDate).ObserveOn(RxApp.MainThreadScheduler).Subscribe(date => ReportedDateContainer.EntryValue = date).DisposeWith(disposables);
        // The HasValue filter guarantees a value exists when it is unwrapped for ReportedDate,
        // which is assigned a non-nullable date here.
        ReportedDateContainer.WhenAnyValue(v => v.EntryValue).Where(date => date.HasValue && date != viewModel.Model.ReportedDate).ObserveOn(RxApp.MainThreadScheduler).Subscribe(date => viewModel.Model.ReportedDate = date!.Value).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.IsScheduledDateVisible).ObserveOn(RxApp.MainThreadScheduler).Subscribe(isVisible => ScheduledDateContainer.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.ScheduledDate).ObserveOn(RxApp.MainThreadScheduler).Subscribe(date => ScheduledDateContainer.EntryValue = date).DisposeWith(disposables);
        // Only non-null picks that differ from the model are written; a null ScheduledDate comes
        // only from the model side, for example via DeleteScheduledDateCommand.
        ScheduledDateContainer.WhenAnyValue(v => v.EntryValue).Where(date => date.HasValue && date != viewModel.Model.ScheduledDate).ObserveOn(RxApp.MainThreadScheduler).Subscribe(date => viewModel.Model.ScheduledDate = date).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.IsDueDateVisible).ObserveOn(RxApp.MainThreadScheduler).Subscribe(isVisible => DueDateContainer.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
        // Enabled only when both flags are true. CanChangeDueDate is read just when
        // IsDueDateEditable changes. For example, CanChangeDueDate false with editable true gives
        // a disabled picker, and a later change to CanChangeDueDate alone triggers no update.
        viewModel.WhenAnyValue(vm => vm.Model.IsDueDateEditable).ObserveOn(RxApp.MainThreadScheduler).Subscribe(enabled => DueDateContainer.IsEnabled = viewModel.Model.CanChangeDueDate && enabled).DisposeWith(disposables);
        viewModel.WhenAnyValue(vm => vm.Model.DueDate).ObserveOn(RxApp.MainThreadScheduler).Subscribe(date => DueDateContainer.EntryValue = date).DisposeWith(disposables);
        DueDateContainer.WhenAnyValue(v => v.EntryValue).Where(date => date.HasValue && date != viewModel.Model.DueDate).ObserveOn(RxApp.MainThreadScheduler).Subscribe(date => viewModel.Model.DueDate = date).DisposeWith(disposables);
    }

    /// <summary>
    /// Runs whenever a non-null Model is set. It applies the values that have no subscription of
    /// their own (contract name, name hint, expected release date visibility), then reruns the
    /// derived-state helpers so they match the new model.
    /// </summary>
    private void UpdateUi<TUpdateModel, TUpdateViewModel, TParameter>(BaseUpdateFormViewModel<TUpdateModel, TUpdateViewModel, TParameter> viewModel) where TUpdateModel : BaseUpdateModel where TUpdateViewModel : BaseUpdateViewModel where TParameter : ViewModelBackStackParameter
    {
        // Returns without changing the form when no view model is given.
        if (viewModel is null) return;
        ContractEntry.EntryValue = viewModel.Model.ContractName;
        NameContainer.EntryName = viewModel.Model.NameHint;
        ExpectedReleaseDateContainer.Visibility = viewModel.Model.IsExpectedReleaseDateVisible ? Visibility.Visible : Visibility.Collapsed;
        UpdateScheduledDate(viewModel);
        UpdateDueDate(viewModel);
        UpdateExpectedReleaseDate(viewModel);
        UpdateStateReason(viewModel);
        UpdatePriority(viewModel);
    }

    private void UpdateErrorMessages<TUpdateModel, TUpdateViewModel, TParameter>(BaseUpdateFormViewModel<TUpdateModel, TUpdateViewModel, TParameter>? viewModel) where TUpdateModel : BaseUpdateModel where TUpdateViewModel : BaseUpdateViewModel where TParameter : ViewModelBackStackParameter
    {
        if (viewModel is null)
            return;
        // The null-conditional call skips the refresh if ErrorContainer does not exist.
        ErrorContainer?.Refresh(viewModel.Model.ErrorMessages);
        // Scrolls the form to its end only when at least one message exists; an empty list just
        // refreshes the container.
        if (viewModel.Model.ErrorMessages.Any())
            ScrollViewer.ScrollToBottom();
    }

    private void UpdatePriority<TUpdateModel, TUpdateViewModel, TParameter>(BaseUpdateFormViewModel<TUpdateModel, TUpdateViewModel, TParameter>? viewModel) where TUpdateModel : BaseUpdateModel where TUpdateViewModel : BaseUpdateViewModel where TParameter : ViewModelBackStackParameter
    {
        if (viewModel is null) return;
        // Runs on Priority changes and writes PriorityName, which the PriorityName binding in
        // BindSharedUi also pushes into the same control.
        PriorityContainer.EntryValue = viewModel.Model.PriorityName;
    }

    private void UpdateResolveBefore<TUpdateModel, TUpdateViewModel, TParameter>(BaseUpdateFormViewModel<TUpdateModel, TUpdateViewModel, TParameter>? viewModel) where TUpdateModel : BaseUpdateModel where TUpdateViewModel : BaseUpdateViewModel where TParameter : ViewModelBackStackParameter
    {
        if (viewModel is null) return;
        // Visibility and displayed name are both taken from the model whenever ResolveBefore
        // changes.
        ResolveBeforeContainer.Visibility = viewModel.Model.IsResolveBeforeVisible ? Visibility.Visible : Visibility.Collapsed;
        ResolveBeforeContainer.EntryValue = viewModel.Model.ResolveBeforeName;
    }

    private void UpdateExpectedReleaseDate<TUpdateModel, TUpdateViewModel, TParameter>(BaseUpdateFormViewModel<TUpdateModel, TUpdateViewModel, TParameter>? viewModel) where TUpdateModel : BaseUpdateModel where TUpdateViewModel : BaseUpdateViewModel where TParameter : ViewModelBackStackParameter
    {
        if (viewModel is null) return;
        // The delete button follows CanDeleteExpectedReleaseDate and is re-evaluated on each
        // ExpectedReleaseDate change and on Model replacement.
        ExpectedReleaseDateContainer.DeleteButtonVisibility = viewModel.Model.CanDeleteExpectedReleaseDate ? Visibility.Visible : Visibility.Collapsed;
    }

    private void UpdateScheduledDate<TUpdateModel, TUpdateViewModel, TParameter>(BaseUpdateFormViewModel<TUpdateModel, TUpdateViewModel, TParameter>? viewModel) where TUpdateModel : BaseUpdateModel where TUpdateViewModel : BaseUpdateViewModel where TParameter : ViewModelBackStackParameter
    {
        if (viewModel is null) return;
        // The delete button shows only while a scheduled date exists; after the date is cleared to
        // null, the ScheduledDate subscription reruns this and hides it.
        ScheduledDateContainer.DeleteButtonVisibility = viewModel.Model.ScheduledDate.HasValue ? Visibility.Visible : Visibility.Collapsed;
    }

    private void UpdateDueDate<TUpdateModel, TUpdateViewModel, TParameter>(BaseUpdateFormViewModel<TUpdateModel, TUpdateViewModel, TParameter>? viewModel) where TUpdateModel : BaseUpdateModel where TUpdateViewModel : BaseUpdateViewModel where TParameter : ViewModelBackStackParameter
    {
        if (viewModel is null) return;
        // The title and delete button are refreshed together on each DueDate change, so
        // DueDateTitle and CanDeleteDueDate are only re-read at those moments.
        DueDateContainer.EntryName = viewModel.Model.DueDateTitle;
        DueDateContainer.DeleteButtonVisibility = viewModel.Model.CanDeleteDueDate ? Visibility.Visible : Visibility.Collapsed;
    }

    private void UpdateStateReason<TUpdateModel, TUpdateViewModel, TParameter>(BaseUpdateFormViewModel<TUpdateModel, TUpdateViewModel, TParameter>? viewModel) where TUpdateModel : BaseUpdateModel where TUpdateViewModel : BaseUpdateViewModel where TParameter : ViewModelBackStackParameter
    {
        if (viewModel is null) return;
        // Visibility, label, value and delete button are all refreshed from the model on each
        // StateReason change or Model replacement.
        StateReasonContainer.Visibility = viewModel.Model.IsStateReasonAvailable ? Visibility.Visible : Visibility.Collapsed;
        // The label switches between the required and the optional reason text from AppResources
        // according to IsStateReasonRequired.
        StateReasonContainer.EntryName = viewModel.Model.IsStateReasonRequired ? AppResources.ReasonRequired : AppResources.Reason;
        StateReasonContainer.EntryValue = viewModel.Model.StateReasonName;
        StateReasonContainer.DeleteButtonVisibility = viewModel.Model.IsStateReasonDeleteButtonVisible ? Visibility.Visible : Visibility.Collapsed;
    }
}
