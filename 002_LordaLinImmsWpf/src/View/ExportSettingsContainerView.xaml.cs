/*
 * Shows the PDF and CSV export settings as tabs in a RadTabControl, each tab holding its own
 * settings view and child view model. The numeric value of CurrentExportType is used directly as
 * the selected tab index. When PDF export is enabled, the tab index is also cast back into
 * CurrentExportType. Activation rebuilds the tabs, follows later export-type changes and registers
 * touch and swipe handling, which deactivation removes.
 */
using System;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Extensions;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Markup;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "ExportWindow.ExportContent")]
public sealed partial class ExportSettingsContainerView : UserControlView<ExportSettingsContainerViewModel>, IComponentConnector
{
    public ExportSettingsContainerView()
    {
        InitializeComponent();
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        UpdateTabs();

        // WhenAnyValue also emits the current value at once, so the tab is selected again right
        // after UpdateTabs. After that, each change of the export type moves the tab on the UI
        // thread.
        ViewModel?.WhenAnyValue(it => it.CurrentExportType)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(exportType => { TabControl.SelectedIndex = (int)exportType; })
            .DisposeWith(disposables);

        RadTabControlTouchHelper.RegisterTouchEvents(TabControl);
        RadTabControlTouchHelper.EnableSwipe(TabControl);
    }

    protected override void OnDeactivated()
    {
        // Touch handling is removed before the base deactivation runs.
        RadTabControlTouchHelper.UnregisterTouchEvents(TabControl);
        base.OnDeactivated();
    }

    /// <summary>
    /// Rebuilds the tabs on every activation, removing any added by an earlier activation.
    /// </summary>
    private void UpdateTabs()
    {
        if (ViewModel == null)
            return;

        // The type is read before Items.Clear, so selection changes raised while the tabs are
        // cleared and re-added cannot alter the value restored below.
        var exportType = ViewModel.CurrentExportType;
        TabControl.Items.Clear();

        if (ViewModel.ShowPdfExport)
        {
            TabControl.Items.Add(new RadTabItem { Header = AppResources.PdfCapitalized, Content = new ExportPdfSettingsView { ViewModel = ViewModel.PdfSettingsViewModel } });
        }

        TabControl.Items.Add(new RadTabItem { Header = AppResources.CsvCapitalized, Content = new ExportCsvSettingsView { ViewModel = ViewModel.CsvSettingsViewModel } });

        TabControl.SelectedIndex = (int)exportType;

        TabControl.UpdateHeaderElementVisibility(true);

        RadTabControlTouchHelper.UnregisterTouchEvents(TabControl);
        RadTabControlTouchHelper.RegisterTouchEvents(TabControl);

        // Only when the PDF tab exists does picking a tab write back to CurrentExportType. With
        // the CSV tab alone, the export type keeps its value.
        if (!ViewModel.ShowPdfExport)
            return;

        TabControl.SelectionChanged += (sender, args) =>
        {
            ViewModel!.CurrentExportType = (ExportSettingsContainerViewModel.ExportType)((RadTabControl)sender).SelectedIndex;
        };
    }
}
