/*
 * Shows a device's feeder section: its length, the devices at its from and to ends with their
 * state and open issue counts, and a termination at each end with an optional next transition
 * button. Each non-null model from the view model reaches UpdateUi on the UI thread. UpdateUi
 * fills the two ends through mirrored methods that are built on SetEntry, so a row stays hidden
 * whenever it has nothing to show. The containers and buttons are bound to view model commands
 * that show details or perform transitions, and these bindings are disposed along with the
 * subscription.
 */
namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Interaction logic for <see cref="DeviceDetailsFeederView"/>
/// </summary>
public partial class DeviceDetailsFeederView : UserControlView<DeviceDetailsFeederViewModel>
{
    public DeviceDetailsFeederView()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        // The header is set even when no view model is attached.
        SectionHeader.SetHeader(AppResources.TerminationStatus);

        if (ViewModel is { } viewModel)
        {
            viewModel
                .WhenAnyValue(vm => vm.Model)
                .Where(model => model is not null)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(UpdateUi)
                .DisposeWith(disposables);
        }

        if (ViewModel is null)
        {
            return;
        }

        // The termination containers themselves are the command targets, so clicking anywhere in
        // one opens that termination's details.
        this.BindCommand(ViewModel, vm => vm.ShowFromTerminationDetailsCommand, v => v.FromTerminationContainer).DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowToTerminationDetailsCommand, v => v.ToTerminationContainer).DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowFromDeviceDetailsCommand, v => v.FromDeviceDetailsButton).DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.PerformFromTerminationTransitionCommand, v => v.FromTerminationNextTransitionButton).DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowToDeviceDetailsCommand, v => v.ToDeviceDetailsButton).DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.PerformToTerminationTransitionCommand, v => v.ToTerminationNextTransitionButton).DisposeWith(disposables);
    }

    /// <summary>
    /// Gives a details row its name and value and shows it only when it is visible and has a value.
    /// </summary>
    private static void SetEntry(Layouts.DetailsEntryLayout entry, string name, string? value, bool isVisible = true)
    {
        // A null value is stored as an empty string but still makes the row collapse.
        entry.EntryName = name;
        entry.EntryValue = value ?? string.Empty;
        entry.Visibility = isVisible && !string.IsNullOrWhiteSpace(value) ? Visibility.Visible : Visibility.Collapsed;
    }

    private void UpdateUi(DeviceFeederModel model)
    {
        // The section shows only for a device with a feeder end or termination.
        Visibility = model.ShouldDisplay ? Visibility.Visible : Visibility.Collapsed;
        // Without a known length the row says so, with no name beside it.
        SetEntry(FeederLengthEntry, model.FeederLength is null ? string.Empty : "Length", model.FeederLength ?? AppResources.LengthNotAvailable);
        UpdateFromInformation(model);
        UpdateToInformation(model);
        // The connecting line is 58 high when NoTerminations is set and 50 otherwise.
        TerminationToTerminationLineView.Height = model.NoTerminations ? 58 : 50;
    }

    private void UpdateFromInformation(DeviceFeederModel model)
    {
        SetEntry(FromDeviceEntry, AppResources.FromColon, model.FromDeviceName);
        SetEntry(FromDeviceStateEntry, AppResources.Status, model.FromDeviceStateName);
        // The count text is never blank (for example "0"), so the isVisible flag alone hides the
        // row when there are no open issues.
        SetEntry(FromDeviceOpenCasesEntry, AppResources.OpenIssues, model.FromDeviceOpenCaseCount.ToString(), model.FromDeviceOpenCaseCount > 0);
        // When there is no termination the container collapses, but the entries below are still
        // filled, with an empty name.
        FromTerminationContainer.Visibility = model.FromTermination == null ? Visibility.Collapsed : Visibility.Visible;
        // Row visibility follows the state name, not the termination name, so a blank state hides
        // the row even when the termination exists.
        SetEntry(FromTerminationEntry, model.FromTermination?.ResolveName ?? string.Empty, model.FromTerminationStateName);
        SetEntry(FromTerminationOpenCasesEntry, AppResources.OpenIssues, model.FromTerminationOpenCaseCount.ToString(), model.FromTerminationOpenCaseCount > 0);
        // The label is set even when the button is collapsed, so it is already up to date if the
        // next model shows it.
        FromTerminationNextTransitionButton.Content = model.FromTerminationNextTransitionName;
        FromTerminationNextTransitionButton.Visibility = model.FromTerminationHasNextTransition ? Visibility.Visible : Visibility.Collapsed;

        // Hidden keeps the element's layout space while Collapsed frees it: the space is kept for
        // an unterminated termination and freed when there is no termination at all.
        FromTerminationFromDeviceView.Visibility = model.FromTermination == null
            ? Visibility.Collapsed
            : model.FromTerminationIsTerminated
                ? Visibility.Visible
                : Visibility.Hidden;
    }

    private void UpdateToInformation(DeviceFeederModel model)
    {
        SetEntry(ToDeviceEntry, AppResources.ToColon, model.ToDeviceName);
        // The model has no ToDeviceStateName; this reads the state as FromDeviceStateName does.
        SetEntry(ToDeviceStateEntry, AppResources.Status, model.ToDeviceState?.Name ?? AppResources.NotAvailable);
        SetEntry(ToDeviceOpenCasesEntry, AppResources.OpenIssues, model.ToDeviceOpenCaseCount.ToString(), model.ToDeviceOpenCaseCount > 0);
        ToTerminationContainer.Visibility = model.ToTermination == null ? Visibility.Collapsed : Visibility.Visible;
        SetEntry(ToTerminationEntry, model.ToTermination?.ResolveName ?? string.Empty, model.ToTerminationStateName);
        SetEntry(ToTerminationOpenCasesEntry, AppResources.OpenIssues, model.ToTerminationOpenCaseCount.ToString(), model.ToTerminationOpenCaseCount > 0);
        ToTerminationNextTransitionButton.Content = model.ToTerminationNextTransitionName;
        ToTerminationNextTransitionButton.Visibility = model.ToTerminationHasNextTransition ? Visibility.Visible : Visibility.Collapsed;

        // This mirrors the from side: Collapsed with no termination, Visible when terminated, and
        // Hidden otherwise.
        ToTerminationToDeviceView.Visibility = model.ToTermination == null
            ? Visibility.Collapsed
            : model.ToTerminationIsTerminated
                ? Visibility.Visible
                : Visibility.Hidden;
    }
}
