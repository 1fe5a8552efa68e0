/*
 * Shows a device's installed asset section: rows of the asset's facts, or a "no asset" row, plus
 * action buttons built from the model. Once a view model is bound, each non-null Model value goes
 * on the UI thread to UpdateUi. UpdateUi fills the rows through UpdateAssetRows and SetEntry, then
 * rebuilds the action buttons from scratch. Every subscription is added to the disposables passed
 * in, so each one ends with that view model binding.
 */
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
    /// <summary>
    /// Builds the elements declared in XAML; the view model is attached later and wired in
    /// OnViewModelChanged.
    /// </summary>
    public DeviceDetailsAssetView()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        // With no view model there is nothing to follow, so no subscriptions are made.
        if(ViewModel is not {} viewModel)
            return;

        // Null models are filtered out, so UpdateUi and UpdateAssetRows read the model without
        // checks, and ObserveOn moves each update onto the UI thread before any control is
        // touched.
        viewModel.WhenAnyValue(vm => vm.Model)
            .Where(model => model != null)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateUi).DisposeWith(disposables);
        
        if(ViewModel is null)
            return;
        
        SectionHeader.SetHeader(ViewModel.SectionHeader);

        // The header is set by the view model's first load, after the view is bound, so it is
        // followed rather than read once.
        viewModel.WhenAnyValue(vm => vm.SectionHeader)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(SectionHeader.SetHeader)
            .DisposeWith(disposables);

        // The installed asset's row opens its details.
        this.BindCommand(ViewModel, vm => vm.ShowAssetDetailsCommand, v => v.AssetButtonContainer)
            .DisposeWith(disposables);
    }

    /// <summary>
    /// Gives a details row its name and value and shows it only when it is visible and has a value.
    /// </summary>
    private static void SetEntry(Layouts.DetailsEntryLayout entry, string name, string? value, bool isVisible = true)
    {
        entry.EntryName = name;
        // A null value is stored as an empty string, so the entry never holds null.
        entry.EntryValue = value ?? string.Empty;
        // Both conditions must hold: isVisible true with value "  " is collapsed, and any value is
        // collapsed when isVisible is false.
        entry.Visibility = isVisible && !string.IsNullOrWhiteSpace(value) ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Shows the installed asset's facts, or that none is installed; the whole section shows only
    /// as the model's ShouldDisplay says.
    /// </summary>
    private void UpdateAssetRows(DeviceAssetModel deviceAssetModel)
    {
        // Sets the visibility of this whole control, not of a single row.
        Visibility = deviceAssetModel.ShouldDisplay ? Visibility.Visible : Visibility.Collapsed;

        var asset = deviceAssetModel.AssetDetailsModel;
        var hasAsset = asset is not null;
        // The asset row is the container bound to ShowAssetDetailsCommand, so it shows only when
        // there is an asset to open.
        AssetButtonContainer.EntryName = AppResources.Asset;
        AssetButtonContainer.EntryValue = asset?.Name ?? string.Empty;
        AssetButtonContainer.Visibility = hasAsset ? Visibility.Visible : Visibility.Collapsed;
        // This row is the counterpart of the asset row: exactly one of the two is visible.
        NoAssetEntry.EntryName = AppResources.NoAssetInstalled;
        NoAssetEntry.Visibility = hasAsset ? Visibility.Collapsed : Visibility.Visible;
        // Passing hasAsset as isVisible collapses every detail row when no asset is installed;
        // with an asset, a row whose value is empty still hides.
        SetEntry(AssetTagEntry, AppResources.Tag, asset?.Tag, hasAsset);
        SetEntry(AssetSerialNumberEntry, AppResources.SerialNumber, asset?.SerialNumber, hasAsset);
        SetEntry(AssetStateEntry, AppResources.State, asset?.StateName, hasAsset);
        SetEntry(AssetTypeEntry, AppResources.Type, asset?.TypeName, hasAsset);
        SetEntry(AssetConfirmedEntry, AppResources.Confirmed, asset?.ConfirmedText, hasAsset);
        // When ConfirmedBy is null the value is null, so this row hides.
        SetEntry(AssetConfirmedByEntry, AppResources.ConfirmedBy, asset?.ConfirmedBy?.FullName, hasAsset);
    }

    private void UpdateUi(DeviceAssetModel deviceAssetModel)
    {
        if(ViewModel == null)
            return;

        UpdateAssetRows(deviceAssetModel);

        // Cleared first so each model update replaces the buttons instead of adding duplicates.
        ActionsContainer.Children.Clear();
        
        // One button per transition, in the order of Transitions, followed by the optional remove
        // and select buttons.
        foreach (var transition in deviceAssetModel.Transitions)
        {
            var button = new RadButton
            {
                Content = transition.Name,
                Style = (Style)ActionsContainer.FindResource("ActionButtonStyle"),
            };

            // Each iteration of foreach has its own transition variable, so each button invokes
            // the command with its own Id.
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
