/*
 * This is the form inside DeviceSelectAssetWindow where the user picks an asset and a transition
 * and sets an install time. Each activation subscribes to error message changes on the UI thread
 * and points the two picker entries at their display commands. It shows the chosen asset and
 * transition names one way, binds the install time both ways, and connects save and close to the
 * view model's commands. Change monitoring on the model starts only after this wiring. Refreshing
 * errors redraws the error panel and scrolls down when any message exists.
 */
namespace LordaLin.Imms.Wpf.View
{
    using System;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Models;
    using LordaLin.Imms.Wpf.Utilities;
    using ReactiveUI;
    using Telerik.Windows.Controls;
    using ViewModels;
    using Utilities;

    [ContentPresentation(
        WindowId = "DeviceSelectAssetWindow",
        ContentId = "DeviceSelectAssetWindow.DeviceSelectAssetView")]
    public partial class DeviceSelectAssetFormView : UserControlView<DeviceSelectAssetFormViewModel>
    {
        public DeviceSelectAssetFormView()
        {
            InitializeComponent();
        }

        protected override void OnActivated(CompositeDisposable disposables)
        {
            base.OnActivated(disposables);

            var vm = ViewModel;
            if (vm != null)
            {
                // The current value is delivered immediately on subscribing, so existing errors
                // show on activation. Later updates only come when the ErrorMessages property
                // itself changes.
                vm.WhenAnyValue(vm => vm.Model.ErrorMessages)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ => UpdateErrorMessages())
                    .DisposeWith(disposables);

                // Each entry opens its picker and shows the name of what was picked.
                AssetContainer.ClickCommand = vm.DisplayAssetsCommand;
                TransitionContainer.ClickCommand = vm.DisplayTransitionsCommand;
                // Names are display-only here, while the install time entry is bound both ways so
                // that user input reaches the model.
                this.OneWayBind(vm, it => it.Model.AssetName, v => v.AssetContainer.EntryValue).DisposeWith(disposables);
                this.OneWayBind(vm, it => it.Model.TransitionName, v => v.TransitionContainer.EntryValue).DisposeWith(disposables);
                this.Bind(vm, it => it.Model.InstallTime, v => v.InstallTimeContainer.EntryValue).DisposeWith(disposables);
                FormActionsLayout.SaveCommand = vm.SaveCommand;
                FormActionsLayout.CloseCommand = vm.TryCloseCommand;
            }

            // Called after every binding is set up, on each activation, and skipped when the view
            // model is null.
            ViewModel?.Model.StartChangeMonitoring();
        }

        private void UpdateErrorMessages()
        {
            if (ViewModel == null) return;
            ErrorContainer?.Refresh(ViewModel.Model.ErrorMessages);
            // An empty message list refreshes the panel but does not scroll.
            if (ViewModel.Model.ErrorMessages.Any())
            {
                ScrollViewer.ScrollToBottom();
            }
        }
    }
}
