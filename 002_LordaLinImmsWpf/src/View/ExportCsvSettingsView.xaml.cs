using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace LordaLin.Imms.Wpf.View;

public sealed partial class ExportCsvSettingsView : UserControlView<ExportCsvSettingsViewModel>, IComponentConnector
{
    public ExportCsvSettingsView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The view model builds its configuration when it is activated, before this view's
    /// activation, so the check boxes bind to that configuration; "only selected items" exists
    /// only for device lists.
    /// </summary>
    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        this.Bind(ViewModel, vm => vm.CsvExportConfig.IncludeCustomFields, v => v.IncludeCustomFieldsCheckBox.IsChecked,
                included => included, isChecked => isChecked == true)
            .DisposeWith(disposables);

        var deviceListConfig = ViewModel?.CsvExportConfig as CsvExportDeviceListConfiguration;
        OnlySelectedItemsCheckBox.Visibility = deviceListConfig is null ? Visibility.Collapsed : Visibility.Visible;
        if (deviceListConfig is null)
            return;

        OnlySelectedItemsCheckBox.IsChecked = deviceListConfig.OnlySelectedItems;
        OnlySelectedItemsCheckBox.Events().Click
            .Subscribe(_ => deviceListConfig.OnlySelectedItems = OnlySelectedItemsCheckBox.IsChecked == true)
            .DisposeWith(disposables);
    }
}
