/*
 * Builds the model for a drawing PDF export: title, snapshot image, page size, tables, creator,
 * app version and logo. Execute checks its inputs, finds the creator name, then switches on the
 * concrete configuration type. A case-list configuration yields a table of the cases behind the
 * filtered drawing pins. A device-list configuration yields a legend, item tables, open issues and
 * a slip sheet, and also pushes QR code, legend image and custom-field text annotations into the
 * annotations provider. The device path stores the coloring option, coloring values and report
 * title in fields that GenerateDrawingTitle reads afterwards, so the title is built only after the
 * tables.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.PdfGenerator;
using LordaLin.Imms.Utilities.PdfGenerator.Documents;
using Microsoft.EntityFrameworkCore;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Extensions.Logging;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using SkiaSharp;
using SkiaSharp.QrCode;
using SkiaSharp.QrCode.Image;
using QuestPDF.Helpers;

namespace LordaLin.Imms.Actions;

public sealed class GetDrawingExportModelAction : IDataAction<DrawingExportModel>
{
    private readonly ILogger logger = Logging.GetLogger<GetDrawingExportModelAction>();
    
    /// <summary>
    /// Set only by GenerateExportWithDevices and read later by the title, legend and item table
    /// steps of the same run.
    /// </summary>
    private DrawingCustomColoringOption? option;
    private List<DrawingCustomColoringValueModel>? coloringValueModels;
    private string? selectedDrawingReportTitle;
    /// <summary>
    /// Upper bound on the encoded QR payload length. A longer payload makes GenerateQrCode encode
    /// again without any device IDs.
    /// </summary>
    private const int MaxQrCharacterCount = 2331;
    private const string TypeName = nameof(GetDrawingExportModelAction);

    public Segment Segment { get; init; } = null!;
    public WorkActivity WorkActivity { get; init; }
    
    public DrawingSnapshotArtifact DrawingSnapshot { get; init; } = null!;

    /// <summary>
    /// Used for three things: the OnlySelectedItems filter, the device sync IDs in the QR payload,
    /// and the devices whose custom field values become text annotations.
    /// </summary>
    public HashSet<long> SelectedDeviceIds { get; init; } = [];

    public IHasUserSession HasUserSession { get; init; } = null!;
    
    public IFileManager FileManager { get; init; } = null!;
    
    public IVersionTracking VersionTracking { get; init; } = null!;

    public IAnnotationsProvider AnnotationsProvider { get; init; } = null!;

    public IObjectSelectionManager ObjectSelectionManager { get; init; } = null!;

    public DrawingModel DrawingModel { get; init; } = null!;
    
    public PdfExportConfiguration PdfExportConfiguration // this holds either PdfExportCaseListConfiguration or PdfExportDeviceListConfiguration
    { get; init; } = null!; 

    /// <summary>
    /// Throws InvalidOperationException, naming the property, when the session, drawing model,
    /// export configuration or selection manager is null. This happens before any query runs.
    /// </summary>
    public async Task<DrawingExportModel> Execute(DataContext dc, CancellationToken ct = new())
    {
        ArgumentNullException.ThrowIfNull(dc);

        if (HasUserSession is null)
        {
            throw new InvalidOperationException(nameof(HasUserSession));
        }

        if (DrawingModel is null)
        {
            throw new InvalidOperationException(nameof(DrawingModel));
        }

        if (PdfExportConfiguration is null)
        {
            throw new InvalidOperationException(nameof(PdfExportConfiguration));
        }

        if (ObjectSelectionManager is null)
        {
            throw new InvalidOperationException(nameof(ObjectSelectionManager));
        }

        try
        {
            var totalStartTimestamp = Stopwatch.GetTimestamp();
            logger.LogInformation("Executing {TypeName} ...", TypeName);

            var user = await UserQueries.GetUserAsync(dc, HasUserSession, ct);
            // Falls back to the session's user name when no user record is found.
            var creatorName = user?.FullName ?? HasUserSession.UserSession.UserName;

            List<ExportTable> _tables;
            // Any configuration subtype other than the two handled throws
            // ArgumentOutOfRangeException. That exception goes through the catch below like any
            // other failure.
            switch (PdfExportConfiguration)
            {
                case PdfExportCaseListConfiguration pdfExportCaseListConfiguration:
                    _tables = await GenerateExportWithDrawingPins(dc, pdfExportCaseListConfiguration, ct);
                    break;
                case PdfExportDeviceListConfiguration pdfExportDeviceListConfiguration:
                    _tables = await GenerateExportWithDevices(dc, pdfExportDeviceListConfiguration, ct);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(PdfExportConfiguration));
            }

            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}",
                TypeName,
                StopwatchUtils.GetElapsedTime(totalStartTimestamp));

            // GenerateDrawingTitle runs here, after the table step has filled the option and
            // report-title fields it depends on.
            return new DrawingExportModel
            {
                Title = GenerateDrawingTitle(),
                Image = DrawingSnapshot,
                PageSize = PdfExportConfiguration.IsPortrait
                    ? PdfExportConfiguration.PaperSize.PageSize.Portrait()
                    : PdfExportConfiguration.PaperSize.PageSize.Landscape(),
                Tables = _tables,
                UseSidebar = (PdfExportConfiguration as PdfExportDeviceListConfiguration)?.UseSidebar ?? false,
                Creator = creatorName,
                Version = VersionTracking.CurrentVersion,
                LogoIcon = LoadEmbeddedIcon()
            };

        }
        catch
        {
            // On success the snapshot goes into the returned model undisposed. On any failure it
            // is disposed here, and the original exception is rethrown with its stack intact.
            DrawingSnapshot?.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Loads the embedded AppIcon.png from the manifest resources
    /// </summary>
    private byte[]? LoadEmbeddedIcon()
    {
        try
        {
            var assembly = typeof(GetDrawingExportModelAction).Assembly;
            var resourceNames = assembly.GetManifestResourceNames();
            logger.LogDebug("All manifest resources: {Resources}", string.Join(", ", resourceNames));
            
            var resourceName = resourceNames.FirstOrDefault(name => name.EndsWith("AppIcon.png"));
            logger.LogDebug("AppIcon resource name: {ResourceName}", resourceName ?? "NOT FOUND");
            
            if (string.IsNullOrWhiteSpace(resourceName))
            {
                return null;
            }

            using var stream = assembly.GetManifestResourceStream(resourceName);
            if (stream is null)
            {
                logger.LogWarning("Failed to get manifest resource stream for {ResourceName}", resourceName);
                return null;
            }

            using var memoryStream = new MemoryStream();
            stream.CopyTo(memoryStream);
            var iconData = memoryStream.ToArray();
            
            logger.LogInformation("Loaded AppIcon: {Size} bytes", iconData.Length);
            
            // Validate that the data is a valid image
            try
            {
                // The decoded image is only a validity test and is disposed at once. The raw
                // encoded bytes are what gets returned.
                using var testImage = SKImage.FromEncodedData(iconData);
                if (testImage is null)
                {
                    logger.LogWarning("SkiaSharp failed to decode AppIcon.png");
                    return null;
                }
            }
            catch (Exception imageEx)
            {
                logger.LogWarning(imageEx, "AppIcon.png validation failed");
                return null;
            }

            return iconData;
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error loading embedded icon");
            return null;
        }
    }

    /// <summary>
    /// Returns an empty list when the drawing has no pins or when GenerateCaseList is off.
    /// Otherwise it returns at most one case table.
    /// </summary>
    private async Task<List<ExportTable>> GenerateExportWithDrawingPins(
        DbContext dc,
        PdfExportCaseListConfiguration exportCaseListConfiguration,
        CancellationToken ct)
    {
        var tables = new List<ExportTable>();

        if (DrawingModel?.DrawingPins == null || DrawingModel.DrawingPins.Count == 0)
        {
            return tables;
        }

        if (exportCaseListConfiguration.GenerateCaseList)
        {
            // Filter based on selected case status and symptom filters
            var filteredDrawingPins = DrawingModel.DrawingPins
                .OfType<CaseDrawingPinModel>();

            // Filter by selected case status
            var selectedStatusId = HasUserSession
                .UserSession
                .Store
                .Get<long>("SelectedCaseFilterStateId", 0);

            // A stored status ID of 0, which is also the default when nothing is stored, means no
            // status filter. A pin with a null state is dropped whenever a status is selected.
            if (selectedStatusId != 0)
            {
                filteredDrawingPins = filteredDrawingPins
                    .Where(it => it.State != null && it.State.Id == selectedStatusId);
            }

            // Filter by selected symptoms
            var selectedSymptomIds = HasUserSession
                .UserSession
                .Store
                .Get<HashSet<long>>("SelectedCaseFilterSymptomIds", null) ?? new HashSet<long>();

            // A pin is kept if it shares at least one symptom with the selection. For example,
            // selected {3, 5} keeps a pin with {5, 9} and drops one with {7}. Pins with null
            // symptom sets are dropped.
            if (selectedSymptomIds.Count > 0)
            {
                filteredDrawingPins = filteredDrawingPins
                    .Where(it => it.SrSymptomIds != null &&
                                 it.SrSymptomIds.Overlaps(selectedSymptomIds));
            }

            // Each case pin's EntityId is used as a case ID for GetCasesAsync.
            var caseRelatedDrawingPinIds = filteredDrawingPins
                .Select(it => it.EntityId)
                .ToHashSet();

            // Generate cases list
            var allCases = await GetCasesAsync(dc, caseRelatedDrawingPinIds, ct);
            if (allCases.Count > 0)
            {
                // The instance setting with the lowest Id, or null if none exists, goes to the
                // field behavior query.
                var setting = await dc.Set<InstanceSetting>()
                    .AsNoTracking()
                    .OrderBy(it => it.Id)
                    .FirstOrDefaultAsync(ct);

                // Behaviors are keyed by (contract, category, state). A case whose key is missing
                // gets null behaviors through GetValueOrDefault.
                var fieldBehaviorsByKey = await SRCategoryStateFieldBehaviorQueries
                    .GetSRCategoryStateFieldBehaviorsAsync(dc, allCases.Select(@case => (@case.ContractId, @case.CategoryId, @case.StateId)), setting, ct);

                // The title is singular for exactly one case, giving "1 " plus the singular
                // resource. Otherwise it is the count plus the plural resource, e.g. "4 " plus
                // Cases.
                tables.Add(new ExportCaseTable
                {
                    Title = allCases.Count == 1
                        ? "1 " + AppResources.Case
                        : $"{allCases.Count} {AppResources.Cases}",
                    Table = [.. allCases.Select(@case => new ExportCase(@case) 
                    { 
                        FieldBehaviorModel = new SRFieldBehaviorListModel(@case.Category,
                            fieldBehaviorsByKey.GetValueOrDefault((@case.ContractId, @case.CategoryId, @case.StateId)),
                            enableCategoryStateBehaviorsForNonProblemCategories: false)
                    })]
                });
            }
        }

        return tables;
    }

    /// <summary>
    /// Starts from all drawing devices and narrows them to one coloring value's devices when a
    /// coloring option is active.
    /// </summary>
    private async Task<List<ExportTable>> GenerateExportWithDevices(
        DataContext dc,
        PdfExportDeviceListConfiguration exportDeviceListConfiguration,
        CancellationToken ct)
    {
        var tables = new List<ExportTable>();

        var deviceIds = DrawingModel.Devices.Select(it => it.Id).ToList();

        // Get the currently selected drawing report title
        selectedDrawingReportTitle = HasUserSession
            .UserSession
            .Store
            .Get<string>("SelectedDrawingReportTitle", null);

        // Get coloring option
        option = DrawingCustomColoringOption.Get(HasUserSession);

        DrawingCustomColoringValueModel? selectedColoringValue = null;

        // Get coloring value models if option exists
        if (option is not null)
        {
            coloringValueModels = await new GetDrawingCustomColoringValuesAction
            {
                HasUserSession = HasUserSession,
                DeviceIds = deviceIds,
                Option = option
            }.Execute(dc, ct);

            // With an active option but no coloring values, the method returns at once. No legend,
            // item tables or annotations are produced.
            if (coloringValueModels.Count == 0)
            {
                return tables;
            }

            // Use the selected coloring value's device IDs if available
            selectedColoringValue = coloringValueModels
                .Skip(1)
                .FirstOrDefault(it => it.Name == option.SelectedName);

            deviceIds = selectedColoringValue?.DeviceIds.ToList() ?? coloringValueModels.First().DeviceIds.ToList();
        }

        // Only add legend if combo is empty
        if (exportDeviceListConfiguration.GenerateLegend &&
            deviceIds.Count > 0 &&
            string.IsNullOrWhiteSpace(selectedDrawingReportTitle))
        {
            // Without a coloring option the legend gets an empty device list and null coloring
            // values. With a matched value it gets just that value. Otherwise it gets the full
            // list.
            var legendTable = await new GetDrawingExportLegendTableAction
            {
                WorkActivity = WorkActivity,
                DrawingModel = DrawingModel,
                DeviceIds = option is not null ? deviceIds : [],
                UserId = HasUserSession.UserSession.UserId,
                ColoringOption = option,
                ColoringValueModels = selectedColoringValue is null
                    ? coloringValueModels?.Cast<BaseFilterStateModel>().ToList()
                    : [selectedColoringValue],
                HasUserSession = HasUserSession,
                ObjectSelectionManager = ObjectSelectionManager
            }.Execute(dc, ct);
            
            tables.Add(legendTable);
        }

        // A slip sheet alone still loads the device models, but
        // GenerateWithDevicesAdditionalTables adds the slip sheet only together with the items
        // list.
        if (exportDeviceListConfiguration.GenerateItemsList ||
            exportDeviceListConfiguration.GenerateOpenIssues ||
            exportDeviceListConfiguration.GenerateSlipSheet)
        {
            await GenerateWithDevicesAdditionalTables(dc, deviceIds, tables, exportDeviceListConfiguration, ct);
        }

        // Generate annotations
        try
        {
            await GenerateAnnotations(dc, exportDeviceListConfiguration, ct);
        }
        catch (Exception e)
        {
            // Annotation failures are reported as ignored, so the export still returns its tables
            // without the annotations.
            ExceptionHandler.OnIgnoredException(e);
        }

        return tables;
    }

    private async Task GenerateWithDevicesAdditionalTables(DataContext dc,
        List<long> deviceIds,
        List<ExportTable> tables,
        PdfExportDeviceListConfiguration exportConfig,
        CancellationToken ct)
    {
        // Without a segment, none of the extra tables are added.
        if (Segment is null)
        {
            return;
        }

        if (exportConfig.OnlySelectedItems)
        {
            // Keeps only devices that are also selected. For example, [1, 2, 3] with selection {2,
            // 4} becomes [2]. An empty selection therefore removes every device.
            deviceIds = deviceIds.Intersect(SelectedDeviceIds).ToList();
        }

        var deviceListDataModel = await new GetDrawingDeviceListModelsAction
        {
            Segment = Segment,
            DeviceIds = deviceIds,
            WorkActivity = WorkActivity,
            UserId = HasUserSession.UserSession.UserId,
            HasUserSession = HasUserSession
        }.Execute(dc, ct);

        if (exportConfig.GenerateItemsList)
        {
            var itemTables = await new GetDrawingExportItemTableListAction
            {
                HasUserSession = HasUserSession,
                WorkActivity = WorkActivity,
                DeviceIds = deviceIds,
                ItemModels = [.. deviceListDataModel.Models.Select(m => new ExportItem(m))],
                UserId = HasUserSession.UserSession.UserId,
                ColoringOption = option,
                ColoringValueModels = coloringValueModels
            }.Execute(dc, ct);

            tables.AddRange(itemTables);
        }

        if (exportConfig.GenerateOpenIssues)
        {
            // Open issues are looked up for the device IDs reported by the device list model, not
            // for the local deviceIds list.
            var deviceOpenCases = await GetDeviceOpenCasesAsync(dc, deviceListDataModel.DeviceIds, ct);
            if (deviceOpenCases.Count > 0)
            {
                var setting = await dc.Set<InstanceSetting>()
                    .AsNoTracking()
                    .OrderBy(it => it.Id)
                    .FirstOrDefaultAsync(ct);

                // Only issues that have an SR contribute behavior keys. Issues without one get a
                // null category and null behaviors below.
                var fieldBehaviorsByKey = await SRCategoryStateFieldBehaviorQueries
                    .GetSRCategoryStateFieldBehaviorsAsync(dc, deviceOpenCases
                        .Where(di => di.Sr is not null)
                        .Select(
                            di => (di.Sr!.ContractId, di.Sr!.CategoryId, di.Sr!.StateId)),
                        setting,
                            ct);

                tables.Add(new ExportCaseTable
                {
                    DisplayItemStatusCircle = true,
                    Title = deviceOpenCases.Count == 1
                        ? "1 " + AppResources.OpenIssue
                        : $"{deviceOpenCases.Count} {AppResources.OpenIssues}",
                    Table = [.. deviceOpenCases.Select(di =>
                        new ExportCase(di)
                        {
                            FieldBehaviorModel = new SRFieldBehaviorListModel(di.Sr?.Category,
                                di.Sr is null ? null : fieldBehaviorsByKey.GetValueOrDefault((di.Sr!.ContractId, di.Sr!.CategoryId, di.Sr!.StateId)),
                                enableCategoryStateBehaviorsForNonProblemCategories: false)
                        })]
                });
            }
        }

        if (exportConfig.GenerateItemsList && exportConfig.GenerateSlipSheet)
        {
            // The slip sheet lists the device models sorted by ResolveName.
            tables.Add(new ExportSlipSheetTable
            {
                Table = [.. deviceListDataModel.Models.OrderBy(it => it.ResolveName)]
            });
        }
    }

    private static async Task<List<DeviceIssue>> GetDeviceOpenCasesAsync(
        DbContext dc,
        ICollection<long> deviceIds,
        CancellationToken ct = default)
    {
        var closedSrLogicalStateTypes = SRState.NotOpenStateLogicalSet;
        // An issue counts as open only when its device is in the list, the issue and its contract
        // are enabled, the contract is active, its category isn't PM, and none of its SR state's
        // logical kinds is in the not-open set. A state with no logicals passes the All check, so
        // it counts as open.
        return await dc.Set<DeviceIssue>()
            .Include(it => it.Symptoms)
            .ThenInclude(it => it.Symptom)
            .Include(it => it.Device)
            .Include(it => it.Sr.Assigned)
            .ThenInclude(it => it.User)
            .Include(it => it.Sr.Category.DefaultBehaviors)
            .AsNoTrackingWithIdentityResolution()
            .Where(it => 
                deviceIds.Contains(it.DeviceId) &&
                it.Disabled == false &&
                it.Sr.Contract.Status == ContractStatus.Active &&
                it.Sr.Contract.Disabled == false &&
                it.Sr.Category.Type != MaintenanceCategoryType.Pm &&
                it.Sr.State.Logicals.All(l => !closedSrLogicalStateTypes.Contains(l.Kind)))
            .ToListAsync(ct);
    }

    private static async Task<List<SR>> GetCasesAsync(
        DbContext dc,
        ICollection<long> caseIds,
        CancellationToken ct = default)
    {
        // An empty ID set matches nothing and yields an empty list.
        // AsNoTrackingWithIdentityResolution loads entities shared between cases, such as the same
        // user, as one instance.
        return await dc.Set<SR>()
            .Include(it => it.Category.DefaultBehaviors)
            .Include(it => it.Symptoms)
            .ThenInclude(it => it.Symptom)
            .Include(it => it.Devices)
            .ThenInclude(it => it.Device)
            .Include(it => it.Assigned)
            .ThenInclude(it => it.User)
            .AsNoTrackingWithIdentityResolution()
            .Where(it => caseIds.Contains(it.Id)).ToListAsync(ct);
    }

    private async Task GenerateAnnotations(DataContext dc, PdfExportDeviceListConfiguration exportConfig, CancellationToken ct)
    {
        // Earlier image annotations are cleared first, so only this run's QR code and legend image
        // stay.
        AnnotationsProvider.ClearAll(AnnotationType.Image);

        if (exportConfig.GenerateQrCode)
        {
            await GenerateQrCode();
        }

        // The legend image is attempted only when the drawing has task coloring reports.
        // GenerateReportImageLegend then still needs a selected report title that matches one of
        // them.
        if (exportConfig.GenerateLegend && DrawingModel.TaskColoringReports != null)
        {
            await GenerateReportImageLegend();
        }

        AnnotationsProvider.ClearAll(AnnotationType.TextFile);

        if (exportConfig.SelectedAttributeIds is { Count: > 0 })
        {
            // Field values are fetched for the selected devices, not for the coloring-filtered
            // device list used by the tables.
            var customFieldValues = await new GetDeviceCustomFieldValuesAction
            {
                HasUserSession = HasUserSession,
                AttributeIds = exportConfig.SelectedAttributeIds,
                DeviceIds = SelectedDeviceIds.ToList(),
                FileManager = FileManager
            }.Execute(dc, ct);

            // Entries with a null attribute are skipped. One text annotation is written per
            // attribute, in attribute-name order, with its values sorted and comma-joined, e.g.
            // "Color: blue, red".
            foreach (var (attribute, fieldValue) in customFieldValues
                         .Where(it => it.Key is not null)
                         .OrderBy(it => it.Key.Name))
            {
                await AnnotationsProvider.GenerateTextFileAsync($"{attribute.Name}: " + string.Join(", ", fieldValue.OrderBy(it => it)));
            }
        }
    }

    private async Task GenerateQrCode()
    {
        // Build the include device IDs list
        var includeDeviceIds = SelectedDeviceIds.Count > 0
            ? DrawingModel.Devices
                .Where(it => it.SyncId.HasValue && SelectedDeviceIds.Contains(it.Id))
                .Select(it => it.SyncId!.Value)
                .ToHashSet()
            : new HashSet<long>();

        // A drawing without a SyncId is encoded with DrawingId 0, and a null name becomes an empty
        // string.
        var drawingSearch = new DrawingSearch
        {
            Instance = HasUserSession.UserSession.Uri.ToString(),
            DrawingId = DrawingModel.SyncId ?? 0,
            DrawingName = DrawingModel.Name ?? string.Empty,
            DeviceIds = { includeDeviceIds }
        };

        // Encode with size constraint check
        var encoded = ProtobufUtils.Encode(drawingSearch);
        // A null encoding produces no QR annotation.
        if (encoded is null)
            return;

        // Check QR code character limit and reduce if needed
        if (encoded.Length > MaxQrCharacterCount)
        {
            // When the payload is too long, all device IDs are dropped and it is encoded again.
            // The code then still identifies the instance and drawing.
            drawingSearch.DeviceIds.Clear();
            encoded = ProtobufUtils.Encode(drawingSearch);

            if (encoded is null)
                return;
        }

        // Generate QR code image
        await GenerateQrCodeStandard(encoded);
    }

    private async Task GenerateQrCodeStandard(string encoded)
    {
        // Renders a 128x128 JPEG QR code using error correction level M.
        var  qrCode = new SkiaSharp.QrCode.Image.QrCode(encoded, new Vector2Slim(128, 128), SKEncodedImageFormat.Jpeg);
        await using var output = new MemoryStream();
        qrCode.GenerateImage(output, true, ECCLevel.M);
        // The generated image leaves the stream positioned at its end, so it is rewound before
        // Save reads it.
        output.Seek(0, SeekOrigin.Begin);

        // Save using annotations provider
        await AnnotationsProvider.Save(AnnotationType.Image, output);

        logger.LogDebug("QR code generated successfully with {Length} bytes", output.Length);
    }

    private async Task GenerateReportImageLegend()
    {
        // Reads the same session key as GenerateExportWithDevices. Without a selected report, a
        // matching report or legend entries, no image is added.
        var reportTitle = HasUserSession.UserSession.Store.Get<string>("SelectedDrawingReportTitle", null);
        if (string.IsNullOrWhiteSpace(reportTitle))
            return;

        if (!DrawingModel.TaskColoringReports.TryGetValue(reportTitle, out var report))
            return;

        if (!report.Legend.Any())
            return;

        // Render the legend document as an image
        var legendData = new HexColorLegend(report.Legend).GenerateImages().FirstOrDefault();
        if (legendData is null)
            return;

        await using var finalOutput = new MemoryStream();
        finalOutput.Write(legendData, 0, legendData.Length);
        // The buffer is rewound after writing so Save reads it from the start.
        finalOutput.Seek(0, SeekOrigin.Begin);

        // Save using annotations provider
        await AnnotationsProvider.Save(AnnotationType.Image, finalOutput);
    }

    private string GenerateDrawingTitle()
    {
        // Appends at most one suffix, picked in priority order. For example, name "Level 1", no
        // report title and an option titled "Status" gives "Level 1 - Status". On the case-list
        // path this run sets neither field, so the work activity name is used if present.
        var title = new StringBuilder(DrawingModel.Name);
        
        // Priority 1: Show selected report title if available
        if (!string.IsNullOrWhiteSpace(selectedDrawingReportTitle))
        {
            title.Append($" - {selectedDrawingReportTitle}");
        }
        // Priority 2: Show coloring option if available
        else if (option is not null)
        {
            title.Append($" - {option.Title}");
        }
        // Priority 3: Use work activity
        else if (!string.IsNullOrWhiteSpace(WorkActivity.Name))
        {
            title.Append($" - {WorkActivity.Name}");
        }
        
        return title.ToString();
    }
}
