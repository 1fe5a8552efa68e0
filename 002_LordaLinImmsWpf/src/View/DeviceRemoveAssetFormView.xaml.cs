/*
 * This is the form inside DeviceRemoveAssetWindow where the user removes an asset, choosing a
 * warehouse, a transition and a condition code and giving an uninstall time. On every activation
 * it watches the model's error messages, connects each picker entry to the command that opens it,
 * and shows the picked names. The uninstall time is bound both ways, and the save and close
 * actions are hooked up. After all this wiring is in place, it starts change monitoring on the
 * model. Error updates refresh the error panel and scroll to the bottom whenever there is at least
 * one message.
 */
namespace LordaLin.Imms.Wpf.View
{
    using System;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Windows;
    using LordaLin.Imms.Wpf.Utilities;
    using ReactiveUI;
    using Utilities;
    using ViewModels;

    [ContentPresentation(
        WindowId = "DeviceRemoveAssetWindow",
        ContentId = "DeviceRemoveAssetWindow.DeviceRemoveAssetView")]
    public partial class DeviceRemoveAssetFormView : UserControlView<DeviceRemoveAssetFormViewModel>
    {
        public DeviceRemoveAssetFormView()
        {
            InitializeComponent();
        }

        protected override void OnActivated(CompositeDisposable disposables)
        {
            base.OnActivated(disposables);

            var vm = ViewModel;
            if (vm != null)
            {
                // WhenAnyValue emits the current value at once, so the panel is filled on
                // activation. It reacts when the ErrorMessages property is replaced, not when the
                // same collection is changed in place.
                vm.WhenAnyValue(vm => vm.Model.ErrorMessages)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ => UpdateErrorMessages())
                    .DisposeWith(disposables);

                // Each entry opens its picker and shows the name of what was picked.
                WarehouseContainer.ClickCommand = vm.DisplayWarehousesCommand;
                TransitionContainer.ClickCommand = vm.DisplayTransitionsCommand;
                ConditionCodeContainer.ClickCommand = vm.DisplayConditionCodesCommand;
                // The picked names are bound one way, so the entries cannot write back to the
                // model, while the uninstall time below is bound both ways so that edits reach it.
                this.OneWayBind(vm, it => it.Model.WarehouseName, v => v.WarehouseContainer.EntryValue).DisposeWith(disposables);
                this.OneWayBind(vm, it => it.Model.TransitionName, v => v.TransitionContainer.EntryValue).DisposeWith(disposables);
                this.OneWayBind(vm, it => it.Model.ConditionCodeName, v => v.ConditionCodeContainer.EntryValue).DisposeWith(disposables);
                this.Bind(vm, it => it.Model.UnInstallTime, v => v.UnInstallTimeContainer.EntryValue).DisposeWith(disposables);
                FormActionsLayout.SaveCommand = vm.SaveCommand;
                FormActionsLayout.CloseCommand = vm.TryCloseCommand;
            }

            // Runs once the bindings exist, on every activation, and does nothing when there is no
            // view model.
            ViewModel?.Model.StartChangeMonitoring();
        }

        private void UpdateErrorMessages()
        {
            if (ViewModel == null) return;
            ErrorContainer?.Refresh(ViewModel.Model.ErrorMessages);
            // With no messages the scroll position stays where it is, and only the panel refresh
            // happens.
            if (ViewModel.Model.ErrorMessages.Any())
            {
                ScrollViewer.ScrollToBottom();
            }
        }
    }
}
