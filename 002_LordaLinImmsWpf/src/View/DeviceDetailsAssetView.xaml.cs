using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using ReactiveUI;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

public partial class DeviceDetailsAssetView : UserControlView<DeviceDetailsAssetViewModel>
{
    public DeviceDetailsAssetView()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        // Without a view model there is nothing to observe, so the actions panel stays empty and
        // the header unset.
        if(ViewModel is not {} viewModel)
            return;

        // Every new non-null model rebuilds the buttons on the UI thread, since they are created
        // from WPF elements.
        viewModel.WhenAnyValue(vm => vm.Model)
            .Where(model => model != null)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateUi).DisposeWith(disposables);
        
        if(ViewModel is null)
            return;
        
        SectionHeader.SetHeader(ViewModel.SectionHeader);
    }

    /// <summary>
    /// Rebuilds the action buttons from scratch: one per transition in model order, then remove,
    /// then select, each only when its flag is set.
    /// </summary>
    private void UpdateUi(DeviceAssetModel deviceAssetModel)
    {
        if(ViewModel == null)
            return;

        // Clearing first keeps buttons from an earlier model from piling up on each rebuild.
        ActionsContainer.Children.Clear();
        
        foreach (var transition in deviceAssetModel.Transitions)
        {
            var button = new RadButton
            {
                Content = transition.Name,
                Style = (Style)ActionsContainer.FindResource("ActionButtonStyle"),
            };

            // The handler captures this transition, so each button sends its own id to the
            // command.
            button.Click += (_, _) => ViewModel.ShowDeviceAssetTransitionCommand.InvokeCommand(transition.Id);

            ActionsContainer.Children.Add(button);
        }

        if (deviceAssetModel.ShouldDisplayRemoveAssetTransition)
        {
            var button = new RadButton
            {
                Content = AppResources.RemoveAsset,
                Style = (Style)ActionsContainer.FindResource("ActionButtonStyle"),
            };

            button.Click += (_, _) => ViewModel.RemoveAssetCommand.InvokeCommand();

            ActionsContainer.Children.Add(button);
        }
        
        if (deviceAssetModel.ShouldDisplaySelectAssetTransition)
        {
            var button = new RadButton
            {
                Content = AppResources.SelectAsset,
                Style = (Style)ActionsContainer.FindResource("ActionButtonStyle"),
            };

            button.Click += (_, _) => ViewModel.SelectAssetCommand.InvokeCommand();

            ActionsContainer.Children.Add(button);
        }
    }
}
