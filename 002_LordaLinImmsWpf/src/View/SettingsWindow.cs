namespace LordaLin.Imms.Wpf.View;

using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;

[WindowPresentation(WindowId = "SettingsWindow", Modal = true)]
public partial class SettingsWindow : WindowView<SettingsViewModel>
{
    // Constructor:
    public SettingsWindow()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Runs on each view-model change; with no view model the switches keep whatever state they
    /// already show.
    /// </summary>
    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        var vm = this.ViewModel;
        if (vm == null)
        {
            return;
        }

        // Each switch follows one preference. Where skips the write when the switch already shows
        // the value, so a toggle made by the user is not set again on the control. ObserveOn moves
        // the write to the UI thread, since the property may change off it. Subscriptions end with
        // the disposables.
        vm
            .WhenAnyValue(vm => vm.IsBackdatingEnabled)
            .Where(isBackdatingEnabled => this.BackdatingToggleSwitchButton.IsChecked != isBackdatingEnabled)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isBackdatingEnabled => this.BackdatingToggleSwitchButton.IsChecked = isBackdatingEnabled)
            .DisposeWith(disposables);

        // Same pattern for the scheduling-window preference.
        vm
            .WhenAnyValue(vm => vm.IsUsePmSchedulingWindowEnabled)
            .Where(isUsePmSchedulingWindowEnabled => this.UsePmSchedulingWindowToggleSwitchButton.IsChecked != isUsePmSchedulingWindowEnabled)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isUsePmSchedulingWindowEnabled => this.UsePmSchedulingWindowToggleSwitchButton.IsChecked = isUsePmSchedulingWindowEnabled)
            .DisposeWith(disposables);

        // Same pattern for the case-notify preference.
        vm
            .WhenAnyValue(vm => vm.IsSuggestCaseNotifyEnabled)
            .Where(isSuggestCaseNotifyEnabled => this.SuggestCaseNotifyToggleSwitchButton.IsChecked != isSuggestCaseNotifyEnabled)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isSuggestCaseNotifyEnabled => this.SuggestCaseNotifyToggleSwitchButton.IsChecked = isSuggestCaseNotifyEnabled)
            .DisposeWith(disposables);

        // Same pattern for downloading all devices.
        vm
            .WhenAnyValue(vm => vm.IsShouldDownloadAllDevicesEnabled)
            .Where(isShouldDownloadAllDevicesEnabled => this.ShouldDownloadAllDevicesSwitchButton.IsChecked != isShouldDownloadAllDevicesEnabled)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isShouldDownloadAllDevicesEnabled => this.ShouldDownloadAllDevicesSwitchButton.IsChecked = isShouldDownloadAllDevicesEnabled)
            .DisposeWith(disposables);

        // Same pattern for downloading previous PM results.
        vm
            .WhenAnyValue(vm => vm.IsShouldDownloadPreviousPmResultsEnabled)
            .Where(isShouldDownloadPreviousPmResultsEnabled => this.ShouldDownloadPreviousPmResultsSwitchButton.IsChecked != isShouldDownloadPreviousPmResultsEnabled)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isShouldDownloadPreviousPmResultsEnabled => this.ShouldDownloadPreviousPmResultsSwitchButton.IsChecked = isShouldDownloadPreviousPmResultsEnabled)
            .DisposeWith(disposables);
    }
}
