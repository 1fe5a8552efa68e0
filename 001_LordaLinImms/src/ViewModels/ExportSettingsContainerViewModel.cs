/*
 * Hosts the CSV and PDF settings view models as attached children and passes them the list type
 * and the selected device ids. It returns the configuration of whichever child CurrentExportType
 * picks. Result completes with that configuration on Export and with null on Close or Dispose;
 * every path uses TrySetResult, so the first one wins. Dispose also saves both children's
 * configurations to the user session.
 */
using System.Diagnostics.CodeAnalysis;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class ExportSettingsContainerViewModel
    : ViewModelWithBackStack<ExportSettingsContainerViewModel.Parameter>,
        IViewModelWithResult<ExportConfiguration>
{
    private readonly IHasUserSession hasUserSession;

    private ExportListType exportListType;
    
    /// <summary>
    /// Starts at Pdf, the enum's first member and default value; OnActivated moves it to Csv when
    /// there is no PDF option.
    /// </summary>
    [Reactive] private ExportType currentExportType;

    public Task<ExportConfiguration> Result => result.Task;
    public ReactiveCommand<Unit, Unit> ExportCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }
    public bool ShowPdfExport => this.exportListType is ExportListType.CaseListWithDrawing
        or ExportListType.DeviceListWithDrawing;
    
    public ExportPdfSettingsViewModel PdfSettingsViewModel { get; }
    public ExportCsvSettingsViewModel CsvSettingsViewModel { get; }

    private readonly TaskCompletionSource<ExportConfiguration> result = new TaskCompletionSource<ExportConfiguration>(
        TaskCreationOptions.RunContinuationsAsynchronously
    );

    public ExportSettingsContainerViewModel(IHasUserSession hasUserSession, IViewModelNavigator navigator)
        : base(navigator)
    {
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));

        this.CsvSettingsViewModel = this.NewAttached<ExportCsvSettingsViewModel>();
        this.PdfSettingsViewModel = this.NewAttached<ExportPdfSettingsViewModel>();
        
        this.ExportCommand = ReactiveCommand.Create(DoExport);
        this.CloseCommand = ReactiveCommand.Create(DoClose);
    }
    
    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);
        // Fall back to CSV when there's no PDF option
        if (this.ShowPdfExport) return;
        this.CurrentExportType = ExportType.Csv;
    }

    /// <summary>
    /// The children's OnActivated reads ExportListType and SelectedIds, so this must run before
    /// they activate for them to build the right configuration types.
    /// </summary>
    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);
        this.exportListType = parameter.ExportListType;
        
        // Both children share this one list instance.
        this.CsvSettingsViewModel.SelectedIds = parameter.SelectedDeviceIds;
        
        this.CsvSettingsViewModel.ExportListType = this.exportListType;

        this.PdfSettingsViewModel.BackStack = ToBackStack();
        this.PdfSettingsViewModel.SelectedIds = parameter.SelectedDeviceIds;
        this.PdfSettingsViewModel.ExportListType = this.exportListType;
    }

    public override void Dispose()
    {
        base.Dispose();
        // A child whose ExportConfig is still null is skipped rather than saved.
        this.PdfSettingsViewModel.ExportConfig?.Save(this.hasUserSession);
        this.CsvSettingsViewModel.ExportConfig?.Save(this.hasUserSession);
        // Null here means nothing was exported; it has no effect if Export or Close already
        // completed Result.
        result.TrySetResult(null);
    }

    private void DoExport()
    {
        result.TrySetResult(GetExportConfig());
    }

    private void DoClose()
    {
        result.TrySetResult(null);
    }
    
    private ExportConfiguration GetExportConfig()
    {
        // Returns the live configuration object rather than a copy, so later edits in the child
        // still reach the caller.
        BaseExportSettingsViewModel viewModel = this.CurrentExportType switch
        {
            ExportType.Pdf => this.PdfSettingsViewModel,
            ExportType.Csv => this.CsvSettingsViewModel,
            _ => throw new ArgumentOutOfRangeException(nameof(this.CurrentExportType))
        };
        return viewModel.ExportConfig;
    }
    
    public sealed class Parameter : ViewModelBackStackParameter
    {
        public ExportListType ExportListType { get; init; }
        
        //(Partial) Export Selection
        public List<long> SelectedDeviceIds { get; init; } = [];
    }
    
    public enum ExportType
    {
        Pdf,
        Csv,
    }
}
