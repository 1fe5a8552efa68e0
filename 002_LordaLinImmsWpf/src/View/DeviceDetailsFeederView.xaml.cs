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

        // The header is set before the view model check, so it also shows when there is no view
        // model.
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

        // The two containers and four buttons are each bound to their own command. Commands bound
        // to buttons also drive whether the button is enabled.
        this.BindCommand(ViewModel, vm => vm.ShowFromTerminationDetailsCommand, v => v.FromTerminationContainer).DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowToTerminationDetailsCommand, v => v.ToTerminationContainer).DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowFromDeviceDetailsCommand, v => v.FromDeviceDetailsButton).DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.PerformFromTerminationTransitionCommand, v => v.FromTerminationNextTransitionButton).DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowToDeviceDetailsCommand, v => v.ToDeviceDetailsButton).DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.PerformToTerminationTransitionCommand, v => v.ToTerminationNextTransitionButton).DisposeWith(disposables);
    }

    private void UpdateUi(DeviceFeederModel model)
    {
        UpdateFromInformation(model);
        UpdateToInformation(model);
        // The connecting line is 58 high when the model has no terminations and 50 otherwise.
        TerminationToTerminationLineView.Height = model.NoTerminations ? 58 : 50;
    }

    private void UpdateFromInformation(DeviceFeederModel model)
    {
        // Collapsed removes the segment when there is no from-termination. Hidden keeps its space
        // but draws nothing when the termination is not terminated, so the line stays aligned.
        FromTerminationFromDeviceView.Visibility = model.FromTermination == null
            ? Visibility.Collapsed
            : model.FromTerminationIsTerminated
                ? Visibility.Visible
                : Visibility.Hidden;
    }

    private void UpdateToInformation(DeviceFeederModel model)
    {
        // Same rule for the to-side: collapsed without a termination, hidden but space-holding
        // when not terminated.
        ToTerminationToDeviceView.Visibility = model.ToTermination == null
            ? Visibility.Collapsed
            : model.ToTerminationIsTerminated
                ? Visibility.Visible
                : Visibility.Hidden;
    }
}
