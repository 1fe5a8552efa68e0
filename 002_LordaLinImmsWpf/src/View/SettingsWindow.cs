namespace LordaLin.Imms.Wpf.View;

using System;
using System.Linq.Expressions;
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

        // Each switch follows one preference both ways: the view model's value is shown, and a
        // toggle made by the user is written back, where SaveSettingsCommand stores it.
        // Subscriptions end with the disposables.
        this.BindSwitch(vm => vm.IsBackdatingEnabled, v => v.BackdatingToggleSwitchButton.IsChecked, disposables);
        this.BindSwitch(vm => vm.IsUsePmSchedulingWindowEnabled, v => v.UsePmSchedulingWindowToggleSwitchButton.IsChecked, disposables);
        this.BindSwitch(vm => vm.IsSuggestCasesFromRecentEnabled, v => v.SuggestCasesFromRecentToggleSwitchButton.IsChecked, disposables);
        this.BindSwitch(vm => vm.IsSuggestCaseNotifyEnabled, v => v.SuggestCaseNotifyToggleSwitchButton.IsChecked, disposables);
        this.BindSwitch(vm => vm.IsShouldDownloadAllDevicesEnabled, v => v.ShouldDownloadAllDevicesSwitchButton.IsChecked, disposables);
        this.BindSwitch(vm => vm.IsShouldDownloadPreviousPmResultsEnabled, v => v.ShouldDownloadPreviousPmResultsSwitchButton.IsChecked, disposables);
        this.BindSwitch(vm => vm.ShouldPromptToDisconnectBteDevice, v => v.PromptToDisconnectBteDeviceSwitchButton.IsChecked, disposables);
        this.BindSwitch(vm => vm.IsDeviceStatusLastCompletedTaskEnabled, v => v.DeviceStatusLastCompletedTaskSwitchButton.IsChecked, disposables);

        // The download switches are offered only where the view model saves them (set when it is
        // initialized, before it is shown).
        ShouldDownloadAllDevicesSwitchButton.Visibility = vm.ShouldDisplayDownloadAllDevicesSetting ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        ShouldDownloadPreviousPmResultsSwitchButton.Visibility = vm.ShouldDisplayDownloadPreviousPmResultsSetting ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

        // The production-cell day count, shown only for production-cell sessions; text that is no
        // whole number leaves the count as it was.
        this.Bind(vm, vm => vm.ProductionCellNumberOfDaysToPullCompletedTasks, v => v.DaysToPullCompletedTasksTextBox.Text,
                days => days.ToString(), text => int.TryParse(text, out var days) ? days : vm.ProductionCellNumberOfDaysToPullCompletedTasks)
            .DisposeWith(disposables);
        this.OneWayBind(vm, vm => vm.IsProductionCellShouldDisplayNumberOfDaysToPullCompletedTasksEnabled, v => v.DaysToPullCompletedTasksPanel.Visibility,
                isShown => isShown ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed)
            .DisposeWith(disposables);

        // The language entry shows the chosen language and opens the language picker.
        this.OneWayBind(vm, vm => vm.CurrentApplicationLocalizationDisplayName, v => v.EntryValueTextBlock.Text)
            .DisposeWith(disposables);
        this.BindCommand(vm, vm => vm.DisplayAvailableLocalizationsCommand, v => v.LayoutRoot)
            .DisposeWith(disposables);
    }

    private void BindSwitch(Expression<Func<SettingsViewModel, bool>> vmProperty, Expression<Func<SettingsWindow, bool?>> viewProperty, CompositeDisposable disposables) =>
        this.Bind(this.ViewModel, vmProperty, viewProperty, isEnabled => isEnabled, isChecked => isChecked == true)
            .DisposeWith(disposables);
}
