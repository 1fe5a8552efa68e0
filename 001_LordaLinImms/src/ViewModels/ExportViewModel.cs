/*
 * Runs one export. It finds the list currently shown, opens the export settings screen for that
 * list and waits for the chosen configuration. It then checks the user's export permission, runs
 * the export and publishes the outcome through Result. OnViewCreated starts NavigateAsync without
 * awaiting it. NavigateAsync depends on SetExportableListViewModel to fill the viewModel field,
 * and on Initialize to set canUserExport, which stays false until then. Dispose cancels Result
 * unless an export is running, and DoExportAsync cancels Result itself when the export yields no
 * result.
 */
using System.Collections.Concurrent;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using FluentValidation;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Diagnostics;
using PdfExportDeviceListConfiguration = LordaLin.Imms.Models.PdfExportDeviceListConfiguration;
using LordaLin.Imms.Data.Queries;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.ViewModels;

public class ExportViewModel : ViewModelWithBackStack<ViewModelBackStackParameter>, IViewModelWithResult<ExportResult>
{
    /// <inheritdoc />
    public Task<ExportResult> Result => result.Task;

    private readonly IExportManager exportManager;
    private readonly IAnalyticsManager analyticsManager;
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IHasUserSession hasUserSession;
    private readonly IObjectSelectionManager objectSelectionManager;

    /// <summary>
    /// Completed by DoExportAsync with the export outcome, or canceled by it or by Dispose.
    /// RunContinuationsAsynchronously keeps code awaiting Result from running inline inside
    /// SetResult or TrySetCanceled.
    /// </summary>
    private readonly TaskCompletionSource<ExportResult> result = new(TaskCreationOptions.RunContinuationsAsynchronously);
    
    /// <summary>
    /// The list being exported, set by SetExportableListViewModel. It stays null when no exportable
    /// list is open, and NavigateAsync then closes this view.
    /// </summary>
    private IExportableListViewModel viewModel;

    /// <summary>
    /// True from the start of DoExportAsync until its finally block, so a Dispose during the export
    /// leaves Result for DoExportAsync to complete.
    /// </summary>
    private bool isExporting;
    /// <summary>
    /// Set by Initialize. It is false when the user could not be loaded, and the export is then
    /// refused.
    /// </summary>
    private bool canUserExport;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="navigator"></param>
    /// <param name="exportManager"></param>
    /// <param name="analyticsManager"></param>
    /// <param name="dataActionExecutor"></param>
    /// <param name="hasUserSession"></param>
    /// <param name="objectSelectionManager"></param>
    /// <exception cref="ArgumentNullException"></exception>
    public ExportViewModel(IViewModelNavigator navigator, IExportManager exportManager, IAnalyticsManager analyticsManager, IDataActionExecutor dataActionExecutor, IHasUserSession hasUserSession, IObjectSelectionManager objectSelectionManager) : base(navigator)
    {
        this.exportManager = exportManager ?? throw new ArgumentNullException(nameof(exportManager));
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.objectSelectionManager = objectSelectionManager ?? throw new ArgumentNullException(nameof(objectSelectionManager));
    }

    protected override void OnViewCreated(ViewStateFlags flags)
    {
        base.OnViewCreated(flags);
        
        // Fire-and-forget: the whole settings-then-export flow runs after view creation while
        // OnViewCreated returns at once.
        NavigateAsync().RunAndForget();
    }

    private async Task NavigateAsync(CancellationToken ct = default)
    {
        SetExportableListViewModel();

        // There is no list to export, so there is nothing to configure and the view closes itself.
        if (viewModel == null)
        {
            await Navigator.Close(this, ct: ct);
            return;
        }

        // The settings screen receives the list type and the ids of the devices selected at this
        // moment, materialized into a list.
        var viewModelParameter = new ExportSettingsContainerViewModel.Parameter()
        {
            ExportListType = viewModel.ExportListType,
            SelectedDeviceIds = objectSelectionManager.GetSelected(SelectedObjectType.Device).ToList(),
        };

        // Allow lets the settings screen open even when another instance of it is already
        // presented.
        var options = ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow);

        var settingsViewModel = await Navigator.Navigate<ExportSettingsContainerViewModel, ExportSettingsContainerViewModel.Parameter>(viewModelParameter, options, ct);

        // Navigation produced no settings screen. The flow stops here and leaves this view and
        // Result as they are.
        if (settingsViewModel is null)
        {
            return;
        }
        
        var configuration = await settingsViewModel.Result;

        // On Android phones the settings screen is closed here explicitly once it has returned a
        // configuration or null.
        if (AppDeviceIdiom.IsAndroidPhone)
        {
            await Navigator.Close(settingsViewModel, ct: ct);
        }

        // A null configuration means the settings were dismissed without choosing an export.
        if (configuration == null)
        {
            await Navigator.Close(this, ct: ct);
            return;
        }

        // Permission is checked only after the settings are chosen. On refusal a message is shown
        // and this view stays open.
        if (!canUserExport)
        {
            await Navigator.NavigateMessage(AppResources.InvalidExportPermissions, ct: ct);
            return;
        }

        await DoExportAsync(configuration, ct);
    }

    /// <inheritdoc />
    public override async Task Initialize(CancellationToken ct = default)
    {
        // The current user's record is loaded through the data action executor using the session,
        // and CanExportGrids decides whether the user may export.
        var user = await dataActionExecutor.Run((dc, ct) => UserQueries.GetUserAsync(dc, hasUserSession, ct), ct);

        canUserExport = user?.CanExportGrids() ?? false;
    }

    /// <inheritdoc />
    public override void Dispose()
    {
        //The task may be still runnning, so it needs to finish when the export process is done. 
        if (!isExporting)
        {
            // Lets code awaiting Result observe a cancellation instead of waiting forever when the
            // flow ended without exporting.
            result.TrySetCanceled();
        }

        base.Dispose();
    }

    /// <summary>
    /// Closes or goes back from this ViewModel.
    /// </summary>
    /// <param name="ct">A cancellation token.</param>
    /// <returns>Task object.</returns>
    /// <exception cref="OperationCanceledException">Thrown when the operation is canceled.</exception>
    public Task CloseWindow(CancellationToken ct = default)
    {
        // With nothing on the back stack the view is closed. Otherwise GoBackCommand returns to
        // the previous screen, and the returned task completes at once without waiting for it.
        if (!CanGoBack)
        {
            return Navigator.Close(this, ct: ct);
        }

        GoBackCommand.InvokeCommand();

        return Task.CompletedTask;
    }

    private async Task DoExportAsync(ExportConfiguration configuration, CancellationToken ct = default)
    {
        isExporting = true;

        // RecordAnalytics reads configuration.ViewModel.ExportListType, so the list must be
        // attached first. The export manager also receives the list through the configuration.
        configuration.ViewModel = viewModel;

        await RecordAnalytics(configuration);

        // This view closes before the export starts, while isExporting is already true. A Dispose
        // that happens in the meantime therefore leaves Result for this method to complete.
        await Navigator.Close(this, ct: ct);

        try
        {
            var exportResult = await exportManager.ExportAsync(configuration, ct);

            result.SetResult(exportResult);
        }
        catch (OperationCanceledException)
        {
            //Expected
        } 
        catch (Exception e)
        {
            // Any other failure is reported as ignored and a failure message is shown. Result is
            // then canceled in the finally block.
            ExceptionHandler.OnIgnoredException(e);
            
            //Don't wait for the user action.
            await Navigator.NavigateMessage(AppResources.FailedToExport, ct: ct);
        }
        finally
        {
            // Covers both cancellation and failure: Result is canceled with the token, so no
            // caller waits on an export that produced nothing.
            if (!result.Task.IsCompleted)
            {
                result.TrySetCanceled(ct);
            }

            isExporting = false;
        }
    }

    private void SetExportableListViewModel()
    {
        // On Apple phones the list is looked up in the right frame, and on every other device in
        // the center frame, using the frame name as the tag.
        var framePreference = AppDeviceIdiom.IsApplePhone ? FramePreference.RightFrame : FramePreference.CenterFrame;

        viewModel = Navigator.ViewPresenter.FindPreferredViewModelByTag<IExportableListViewModel>(framePreference.ToString());

        if (viewModel != null)
        {
            return;
        }
        
        // Fallback for drawing screens: the right-frame tab container holds the lists as attached
        // view models.
        var drawingItemsTabContainerViewModel = Navigator.ViewPresenter.FindPreferredViewModelByTag<DrawingItemsTabContainerViewModel>(nameof(FramePreference.RightFrame));

        if (drawingItemsTabContainerViewModel is not null)
        {
            // Tab position 0 selects the device list. Any other position selects the case list;
            // for example, position 1 gives CaseListWithDrawing.
            var exportListType = ( drawingItemsTabContainerViewModel.CurrentTabPosition == 0?
                ExportListType.DeviceListWithDrawing :
                ExportListType.CaseListWithDrawing);

            // Takes the first attached list whose ExportListType matches. viewModel stays null
            // when the container has no attached view models or none of them matches.
            this.viewModel = ((IViewModel)drawingItemsTabContainerViewModel).Metadata.AttachedViewModels?
                .OfType<IExportableListViewModel>()
                .FirstOrDefault(it => it.ExportListType == exportListType);
        }
    }
    
    private Task RecordAnalytics(ExportConfiguration configuration)
    {
        // Maps the list type to the analytics subtitle. A value outside the four listed types
        // throws ArgumentOutOfRangeException.
        var subtitle = configuration.ViewModel.ExportListType switch
        {
            ExportListType.CaseList => "ExportCaseList",
            ExportListType.CaseListWithDrawing => "ExportCaseListWithDrawing",
            ExportListType.DeviceList => "ExportDeviceList",
            ExportListType.DeviceListWithDrawing => "ExportDeviceListWithDrawing",
            _ => throw new ArgumentOutOfRangeException(nameof(ExportListType), $"Unknown export type: {configuration.ViewModel.ExportListType}")
        };
        
        // The parameters depend on the configuration's runtime type, and booleans are logged as
        // the internal yes/no strings. For example, a CSV export with custom fields yields one
        // entry, ExportListIncludesCustomFields, set to YesInternal. The case-list PDF logs
        // GenerateCaseList under the same ExportPdfItemsList key that device lists use.
        Dictionary<string, string> parameters = configuration switch
        {
            CsvExportConfiguration csvExportConfig => new()
            {
                { "ExportListIncludesCustomFields", csvExportConfig.IncludeCustomFields ? AppResources.YesInternal : AppResources.NoInternal }
            },
            PdfExportDeviceListConfiguration pdfExportDeviceListConfig => new()
            {
                { "ExportPdfPaperSize", pdfExportDeviceListConfig.PaperSize.Title },
                { "ExportPdfOrientation", pdfExportDeviceListConfig.OrientationString },
                { "ExportPdfItemsList", pdfExportDeviceListConfig.GenerateItemsList ? AppResources.YesInternal : AppResources.NoInternal },
                { "ExportPdfLegend", pdfExportDeviceListConfig.GenerateLegend ? AppResources.YesInternal : AppResources.NoInternal },
                { "ExportLoto", pdfExportDeviceListConfig.GenerateLoto ? AppResources.YesInternal : AppResources.NoInternal },
                { "ExportPdfSlipSheet", pdfExportDeviceListConfig.GenerateSlipSheet ? AppResources.YesInternal : AppResources.NoInternal },
                { "ExportPdfOpenIssues", pdfExportDeviceListConfig.GenerateOpenIssues ? AppResources.YesInternal : AppResources.NoInternal }
            },
            PdfExportCaseListConfiguration pdfExportCaseListConfig => new()
            {
                { "ExportPdfPaperSize", pdfExportCaseListConfig.PaperSize.Title },
                { "ExportPdfOrientation", pdfExportCaseListConfig.OrientationString },
                { "ExportPdfItemsList", pdfExportCaseListConfig.GenerateCaseList ? AppResources.YesInternal : AppResources.NoInternal }
            },
            _ => throw new ArgumentOutOfRangeException(nameof(ExportListType), $"Unknown export type: {configuration.ViewModel.ExportListType}")
        };

        // The event is logged under this class's type, with RecordAnalytics as the action name.
        return analyticsManager.Add(GetType(), subtitle, nameof(RecordAnalytics), parameters);
    }
}
