/*
 * Builds the pin action buttons in code and rebuilds them whenever the Model or its
 * RepositionState changes. While a pin is being repositioned, it shows Confirm and Cancel buttons;
 * Confirm is enabled only once the state is Repositioned. Otherwise it shows a single Reposition
 * button. Each button invokes its view model command with Unit.Default.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using ReactiveUI;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

public sealed partial class CaseDrawingPinUpdateView : UserControlView<CaseDrawingPinUpdateViewModel> {

    public CaseDrawingPinUpdateView() {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables) {
        base.OnViewModelChanged(disposables);

        ViewModel?.WhenAnyValue(vm => vm.Model)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => {
                UpdateUi();
            })
            .DisposeWith(disposables);

        // A separate subscription is needed because watching Model alone does not fire when only
        // RepositionState changes. That change is what enables the Confirm button.
        ViewModel?.WhenAnyValue(vm => vm.Model.RepositionState)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => {
                UpdateUi();
            })
            .DisposeWith(disposables);
    }

    private void UpdateUi() {
        if (ViewModel?.Model == null) {
            return;
        }

        // The buttons are recreated on every update, so the old ones are removed first to keep
        // them from piling up.
        ActionsContainer.Children.Clear();

        // IsRepositioningPin is not observed directly. The buttons change mode only when one of
        // the two subscriptions above fires.
        if (ViewModel.IsRepositioningPin) {
            var confirmButton = new RadButton {
                Content = AppResources.ConfirmReposition,
                IsEnabled = ViewModel.Model.RepositionState == DrawingPinRepositionState.Repositioned,
                Style = (Style)ActionsContainer.FindResource("ActionButtonStyle")
            };
            // The handler reads ViewModel when clicked, not when the button is built.
            confirmButton.Click += (_, _) => ViewModel.ConfirmRepositionPinCommand.InvokeCommand(Unit.Default);
            ActionsContainer.Children.Add(confirmButton);

            var cancelButton = new RadButton {
                Content = AppResources.Cancel,
                Style = (Style)ActionsContainer.FindResource("ActionButtonStyle")
            };
            cancelButton.Click += (_, _) => ViewModel.CancelRepositionPinCommand.InvokeCommand(Unit.Default);
            ActionsContainer.Children.Add(cancelButton);
        } else {
            var repositionButton = new RadButton {
                Content = AppResources.RepositionPin,
                Style = (Style)ActionsContainer.FindResource("ActionButtonStyle")
            };
            repositionButton.Click += (_, _) => ViewModel.BeginRepositionPinCommand.InvokeCommand(Unit.Default);
            ActionsContainer.Children.Add(repositionButton);
        }
    }
}
