/*
 * Keeps a page of PDF export option rows in step with the view model's PDF export configuration.
 * Each change of RefreshUiToggle redraws the rows through UpdateUi. UpdateUi first hides every
 * optional row, then the configuration's runtime type decides which rows come back. A case-list
 * configuration shows only the case-list row. A device-list configuration shows the rest, each
 * gated by its own flags. The three layout commands are bound when the view model is assigned, not
 * when the view is activated.
 */
using System;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.View.Layouts;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Markup;

namespace LordaLin.Imms.Wpf.View;

public partial class ExportPdfSettingsView : UserControlView<ExportPdfSettingsViewModel>, IComponentConnector
{
    public ExportPdfSettingsView()
    {
        InitializeComponent();
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // WhenAnyValue emits the current value on subscribe, so the rows are filled once at
        // activation and again on every later change; ObserveOn moves the work to the UI thread
        // because UpdateUi touches controls.
        ViewModel?.WhenAnyValue(vm => vm.RefreshUiToggle)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateUi())
            .DisposeWith(disposables);
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        // Binding here rather than in OnActivated ties the commands to whichever view model is
        // assigned; the disposables drop the old bindings when it changes.
        this.BindCommand(ViewModel, vm => vm.ShowPaperSizesCommand, v => v.PaperSizeLayout).DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ToggleOrientationCommand, v => v.OrientationLayout).DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowCustomFieldsCommand, v => v.AnnotationsLayout).DisposeWith(disposables);
    }

    private void UpdateUi()
    {
        if (ViewModel == null)
            return;

        PaperSizeLayout.EntryValue = ViewModel.PdfExportConfig.PaperSize.Title;
        OrientationLayout.EntryValue = ViewModel.PdfExportConfig.OrientationString;
        // Every optional row is collapsed first, so rows from a previous configuration type do not
        // stay visible after the type changes. A configuration matching neither case below leaves
        // only paper size and orientation shown.
        AnnotationsLayout.Visibility = Visibility.Collapsed;
        QrCodeLayout.Visibility = Visibility.Collapsed;
        UseSidebarLayout.Visibility = Visibility.Collapsed;
        LegendLayout.Visibility = Visibility.Collapsed;
        LotoLayout.Visibility = Visibility.Collapsed;
        ItemsListLayout.Visibility = Visibility.Collapsed;
        OpenIssuesLayout.Visibility = Visibility.Collapsed;
        OnlySelectedItemsLayout.Visibility = Visibility.Collapsed;
        SlipSheetLayout.Visibility = Visibility.Collapsed;
        CaseListLayout.Visibility = Visibility.Collapsed;

        switch (ViewModel.PdfExportConfig)
        {
            case PdfExportCaseListConfiguration caseListConfiguration:
                UpdateCaseListPdfExportOptions(caseListConfiguration);
                break;
            case PdfExportDeviceListConfiguration deviceListConfiguration:
                UpdateDeviceListPdfExportOptions(deviceListConfiguration);
                break;
        }
    }

    private void UpdateCaseListPdfExportOptions(PdfExportCaseListConfiguration config)
    {
        CaseListLayout.IsSelected = config.GenerateCaseList;
        CaseListLayout.Visibility = Visibility.Visible;
    }

    private void UpdateDeviceListPdfExportOptions(PdfExportDeviceListConfiguration config)
    {
        // Falls back to an empty label when there is no view model.
        AnnotationsLayout.EntryValue = ViewModel?.AnnotationsLabelValue ?? string.Empty;

        QrCodeLayout.IsSelected = config.GenerateQrCode;
        UseSidebarLayout.IsSelected = config.UseSidebar;
        LegendLayout.IsSelected = config.GenerateLegend;
        LotoLayout.IsSelected = config.GenerateLoto;
        ItemsListLayout.IsSelected = config.GenerateItemsList;
        OpenIssuesLayout.IsSelected = config.GenerateOpenIssues;
        OnlySelectedItemsLayout.IsSelected = config.OnlySelectedItems;
        SlipSheetLayout.IsSelected = config.GenerateSlipSheet;

        // The annotations row appears only when at least one id is selected. With
        // SelectedIds.Count of 0 it stays collapsed. The cast reaches SelectedIds through the base
        // export view model.
        AnnotationsLayout.Visibility = ViewModel != null && ((BaseExportSettingsViewModel)ViewModel).SelectedIds.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        QrCodeLayout.Visibility = Visibility.Visible;
        UseSidebarLayout.Visibility = Visibility.Visible;
        LegendLayout.Visibility = Visibility.Visible;
        LotoLayout.Visibility = config.ShowLoto ? Visibility.Visible : Visibility.Collapsed;
        ItemsListLayout.Visibility = Visibility.Visible;
        OpenIssuesLayout.Visibility = Visibility.Visible;

        // "Only selected items" and the slip sheet depend on the items list. If GenerateItemsList
        // is false, both rows collapse, though their IsSelected values were still set above.
        var visibility = config.GenerateItemsList ? Visibility.Visible : Visibility.Collapsed;
        OnlySelectedItemsLayout.Visibility = visibility;
        SlipSheetLayout.Visibility = visibility;
    }
}
