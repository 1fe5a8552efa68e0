/*
 * Prepares CSV export settings. Each activation builds a fresh configuration for the list type,
 * and the drawing variants share the plain CSV types. Saved values are then restored from the user
 * session. Device lists with a non-empty selection switch to exporting only the selected items.
 */
using System.Diagnostics.CodeAnalysis;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI;

namespace LordaLin.Imms.ViewModels;

public sealed class ExportCsvSettingsViewModel : BaseExportSettingsViewModel
{
    public CsvExportConfiguration CsvExportConfig =>
        (CsvExportConfiguration) this.ExportConfig;
    
    public ExportCsvSettingsViewModel(IHasUserSession hasUserSession)
        : base(hasUserSession)
    {
    }
    
    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);
        this.ExportConfig = this.ExportListType switch
        {
            ExportListType.CaseList => new CsvExportCaseListConfiguration(),
            ExportListType.CaseListWithDrawing => new CsvExportCaseListConfiguration(),
            ExportListType.DeviceList => new CsvExportDeviceListConfiguration(),
            ExportListType.DeviceListWithDrawing => new CsvExportDeviceListConfiguration(),
            _ => throw new ArgumentOutOfRangeException(nameof(this.ExportListType))
        };
        this.ExportConfig.Restore(this.HasUserSession);
        
        // A null or empty selection keeps the restored OnlySelectedItems value; case-list
        // configurations never look at the selection.
        if (this.SelectedIds is not { Count: > 0 })
        {
            return;
        }
        
        // (Partial) Export Selection
        if (this.ExportConfig is CsvExportDeviceListConfiguration config)
        {
            config.OnlySelectedItems = true;
        }
    }
}
