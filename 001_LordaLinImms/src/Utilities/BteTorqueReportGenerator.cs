/*
 * Builds a PDF torque verification report for one task and device from a completed Snap-on torque
 * snapshot. GenerateAsync first loads the user, device, report field authority, task, form tokens,
 * task details and equipment name inside a data action, and returns null as soon as any gate
 * fails. BuildReport then picks the target and actual values, grades them, and fills a token
 * dictionary together with a result badge and a chart, which the renderer turns into bytes. Any
 * failure other than cancellation of the caller's token is logged and yields null. The wrench
 * connection service is read for cached unit precision and for naming the tool.
 */
using System.Globalization;
using LordaLin.Imms.Client;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Each dependency is null-checked when its matching field below is initialized, so construction
/// fails early on a missing service.
/// </summary>
public sealed class BteTorqueReportGenerator(
    IDataActionExecutor dataActionExecutor,
    IHasUserSession hasUserSession,
    IFileManager fileManager,
    IBteTorqueReportPdfRenderer renderer,
    ISnapOnWrenchConnectionService connectionService)
{
    /// <summary>
    /// The tool accuracy strings are used when no manual actual torque was entered; the
    /// manual-entry variants are used otherwise.
    /// </summary>
    private const string ToolAccuracy = "1.5% of indicated value, per current calibration record";
    private const string ToolAccuracyBand = "1.5% of target";
    private const string ManualEntryAccuracy = "3% of indicated value, general wrench reference";
    private const string ManualEntryAccuracyBand = "3% of target";
    private const string LandedOnBreaker = "Landed on Breaker";
    private const string RealTimeComment = "Torque verification completed by qualified technician using a calibrated torque tool set to the target value.";
    private const string ManualTargetComment = "Target torque value manually entered by qualified technician and applied to the torque tool prior to verification.";
    private const string ManualEntryComment = "Torque verification recorded by manual entry based on completed work.";
    /// <summary>
    /// The rework comments are appended after the provenance comment in GetComments; the last three
    /// are fallbacks for statuses that were not graded.
    /// </summary>
    private const string UnderTorqueComment = "The recorded torque value did not achieve the required target. Additional torque verification may be required.";
    private const string OverTorqueComment = "The recorded torque value exceeded the established rework threshold. Connection evaluation may be required before acceptance.";
    private const string NoActualComment = "Final recorded torque value was not available. Completion of torque verification could not be confirmed.";
    private const string NoTargetComment = "Target torque value was not available. The recorded torque could not be evaluated against the required value.";
    private const string InsufficientComment = "Insufficient torque information was available to determine the verification result.";
    private const string PositionNotSpecified = "Not Specified";
    /// <summary>
    /// DateFormat is used only for the calibration due date, and TimeFormat fills _CurrentDateTime_
    /// with the time of day alone.
    /// </summary>
    private const string DateFormat = "MM/dd/yyyy";
    private const string TimeFormat = "h:mm tt";
    /// <summary>
    /// The chart axis spans 94% to 106% of target. GetChart does not clamp the marker position to
    /// this span.
    /// </summary>
    private static readonly decimal ChartMinimumPercent = 94m;
    private static readonly decimal ChartMaximumPercent = 106m;
    private readonly IDataActionExecutor dataActionExecutor = dataActionExecutor
        ?? throw new ArgumentNullException(nameof(dataActionExecutor));
    private readonly IHasUserSession hasUserSession = hasUserSession
        ?? throw new ArgumentNullException(nameof(hasUserSession));
    private readonly IFileManager fileManager = fileManager
        ?? throw new ArgumentNullException(nameof(fileManager));
    private readonly IBteTorqueReportPdfRenderer renderer = renderer
        ?? throw new ArgumentNullException(nameof(renderer));
    private readonly ISnapOnWrenchConnectionService connectionService = connectionService
        ?? throw new ArgumentNullException(nameof(connectionService));
    private readonly ILogger logger = Diagnostics.Logging.GetLogger<BteTorqueReportGenerator>();

    /// <summary>
    /// Returns null when the snapshot is null, the renderer is unavailable, inputs cannot be
    /// loaded, or any non-cancellation exception occurs; report bytes otherwise.
    /// </summary>
    public async Task<byte[]?> GenerateAsync(
        long taskId,
        long deviceId,
        SnapOnTorqueCompletionSnapshot snapshot,
        CancellationToken ct = default)
    {
        if (snapshot is null || !renderer.IsAvailable)
        {
            return null;
        }

        try
        {
            // The checkpoint is recorded before the null check, so both outcomes of the load are
            // logged with HasInputs.
            var inputs = await dataActionExecutor.Run((dc, innerCt) => LoadInputsAsync(dc, taskId, deviceId, innerCt), ct);
            BteTorqueCustomFieldWriter.RecordCompletionCheckpoint(
                "BteTorqueReportGenerator.InputsLoaded",
                taskId,
                [new KeyValuePair<string, string>("HasInputs", (inputs is not null).ToString())]);

            if (inputs is null)
            {
                return null;
            }

            var report = BuildReport(inputs, snapshot);
            BteTorqueCustomFieldWriter.RecordCompletionCheckpoint(
                "BteTorqueReportGenerator.ReportBuilt",
                taskId);
            return await renderer.RenderAsync(report, ct);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex,
                "BTE torque report generation failed for task {TaskId} device {DeviceId}",
                taskId,
                deviceId);
            return null;
        }
    }

    /// <summary>
    /// Applies the gates in order: a signed-in user, a device with a type that the user may update
    /// under its active contracts, a file attribute of that type that is a torque report field, the
    /// attribute's update permission if one is set, and an existing task. Only after all pass are
    /// tokens, details and the equipment name gathered.
    /// </summary>
    private async Task<ReportInputs?> LoadInputsAsync(
        DataContext dc,
        long taskId,
        long deviceId,
        CancellationToken ct)
    {
        var user = await dc.GetUserAsync(hasUserSession, ct);
        if (user is null)
        {
            return null;
        }

        var device = await dc.Set<Device>()
            .AsNoTracking()
            .Include(it => it.Contracts)
            .ThenInclude(it => it.Contract)
            .FirstOrDefaultAsync(it => it.Id == deviceId, ct);
        // A device without a TypeId also stops here, because the attribute lookup below filters on
        // it.
        if (device?.TypeId == null || !user.CanUpdateDevice(device.GetActiveContractIds()))
        {
            return null;
        }

        var fileAssociation = await dc.Set<DeviceTypeAttribute>()
            .Where(it => it.DeviceTypeId == device.TypeId && it.Attribute != null)
            .Select(it => new
            {
                Name = it.Attribute.Name,
                Datatype = it.Attribute.Datatype,
                UpdatePermissionId = it.Attribute.UpdatePermissionId
            })
            .ToListAsync(ct);
        // Only the first matching file attribute returned by the query is checked as the authority
        // for writing the report.
        var authority = fileAssociation
            .FirstOrDefault(it => it.Datatype == EavDatatype.File
                && TorqueManagementConfiguration.IsTorqueReportField(it.Name));

        if (authority is null)
        {
            return null;
        }

        // An attribute with no update permission passes without an extra check. A permission id
        // whose row is missing rejects the user.
        if (authority.UpdatePermissionId is { } updatePermissionId)
        {
            var entity = await dc.Set<Permission>()
                .Where(it => it.Id == updatePermissionId)
                .Select(it => it.Entity)
                .FirstOrDefaultAsync(ct);

            if (entity is null || !user.HasPermission(entity, PermissionMode.Update))
            {
                return null;
            }
        }

        var task = await dc.Set<DeviceTask>()
            .AsNoTracking()
            .Include(it => it.TaskTemplate)
            .FirstOrDefaultAsync(it => it.Id == taskId, ct);

        if (task is null)
        {
            return null;
        }

        // The time is captured once so the form tokens and _CurrentDateTime_ describe the same
        // moment.
        var reportTime = DateTime.Now;
        var tokens = await new DeviceTaskPdfFormEntity(dataActionExecutor, hasUserSession, fileManager,
            taskId).GetPdfTokenValuesAsync(dc, reportTime, ct);
        var details = await new GetTorqueManagementTaskDetailsAction(task, fileManager, hasUserSession)
            .Execute(dc, ct);
        // The equipment name is the name of the device's grandparent. It is applied later only
        // when it is not blank.
        var equipmentName = await dc.Set<Device>()
            .Where(it => it.Id == deviceId)
            .Select(it => it.Parent!.Parent!.Name)
            .FirstOrDefaultAsync(ct);

        return new ReportInputs(tokens, details, reportTime, equipmentName);
    }

    private BteTorqueReport BuildReport(ReportInputs inputs, SnapOnTorqueCompletionSnapshot snapshot)
    {
        var details = inputs.Details;
        // The last record is the final reading. Manual actual torque is used only when that record
        // has no peak torque, so wrench data wins over manual entry.
        var records = snapshot.Records ?? [];
        var lastRecord = records.Count > 0 ? records[^1] : null;
        var finalPeakTorque = lastRecord?.PeakTorque;
        var manualActual = finalPeakTorque is null ? snapshot.ManualActualTorque : null;
        var toolInformation = snapshot.ToolInformation;
        var hasManualTarget = SnapOnExpectedTorqueSelector.AppliesManualExpectedTorqueAtCompletion(
            details,
            snapshot.ManualExpectedTorque);
        SnapOnExpectedTorqueSelection target;
        SnapOnWrenchUnitPrecision? unitPrecision = null;
        BteLastTorqueEvaluation? evaluation = null;
        decimal? completionActual = null;
        string? actualUnit = null;

        // In the manual-entry path the grading target comes from the manual entry itself and no
        // wrench range is passed. unitPrecision stays null, so target decimals fall back to 2.
        if (manualActual is not null)
        {
            target = manualActual.ToGradingTarget();
            completionActual = manualActual.Value;
            actualUnit = SnapOnTorqueUnitParser.ToDisplayString(manualActual.Unit);
            evaluation = BteLastTorqueEvaluator.Evaluate(manualActual.Value, actualUnit, target, wrenchRange: null);
        }
        else
        {
            // Target precedence is a manual expected torque that applies at completion, then the
            // task detail entries, else null is handed to Select.
            IReadOnlyList<ExpectedTorqueEntry>? expectedTorqueEntries = null;
            if (hasManualTarget)
            {
                expectedTorqueEntries = [snapshot.ManualExpectedTorque!.ToExpectedTorqueEntry()];
            }
            else if (details is not null)
            {
                expectedTorqueEntries = details.ExpectedTorqueEntries;
            }

            target = SnapOnExpectedTorqueSelector.Select(expectedTorqueEntries);
            if (finalPeakTorque is not null)
            {
                var actualTorque = finalPeakTorque.GetValueOrDefault();
                // Precision is looked up by the captured tool serial, falling back to the snapshot
                // serial. With no precision, the evaluator gets no range info.
                unitPrecision = GetCachedUnitPrecision(toolInformation?.SerialNumber ?? snapshot.Serial);
                completionActual = actualTorque;
                actualUnit = lastRecord!.TorqueUnit;
                var rawActual = actualTorque;
                var rawActualUnit = actualUnit;
                var expectedTarget = target;
                var range = unitPrecision is null
                    ? null
                    : new SnapOnWrenchRangeInfo(null, null, null, unitPrecision);
                evaluation = BteLastTorqueEvaluator.Evaluate(
                    rawActual,
                    rawActualUnit,
                    expectedTarget,
                    range);
            }
        }

        // Every target-dependent field below is blank unless a target was selected and is
        // positive.
        var hasTargetValue = target.Kind == SnapOnExpectedTorqueSelectionKind.Selected && target.Value > 0m;
        var targetUnit = hasTargetValue ? SnapOnTorqueUnitParser.ToDisplayString(target.Unit) : string.Empty;
        // Decimals come from the wrench precision for the target unit when known, else 2. They are
        // then narrowed by GetAllowedDecimalPlaces for the target value.
        var targetDecimals = hasTargetValue && unitPrecision is not null
            && unitPrecision.TryGet(target.Unit, out var parsedTargetDecimals)
                ? parsedTargetDecimals
                : 2;
        var targetPlaces = hasTargetValue
            ? SnapOnWrenchTorqueQuantizer.GetAllowedDecimalPlaces(target.Value, targetDecimals)
            : 0;
        var actualHasUnit = SnapOnTorqueUnitParser.TryParse(actualUnit, out var actualUnitValue);
        // The actual is converted into the target unit only when there is a target, an actual, and
        // a parsable actual unit; otherwise it stays null and no variance or chart marker is
        // shown.
        var actualInTarget = hasTargetValue && completionActual is not null && actualHasUnit
            ? SnapOnTorqueUnitConverter.Convert(completionActual.Value, actualUnitValue, target.Unit)
            : (decimal?)null;
        var validActual = hasTargetValue && actualInTarget is > 0m;
        // When the result is AcceptedWithReview and the actual is below target, the comparison
        // value is raised to the target. For example, a target of 50 with an actual of 49.6 gives
        // a variance of "0.00 unit / 0.0%" at 2 places, and the chart marker sits at 100%.
        var passingComparisonValue = evaluation?.Status == BteLastTorqueStatus.AcceptedWithReview
            && actualInTarget is not null
            && actualInTarget.Value < target.Value
                ? (decimal?)target.Value
                : actualInTarget;
        // The form tokens are copied into a new dictionary, so BTE keys override any same-named
        // tokens without altering inputs.Tokens. A null token set starts the dictionary empty.
        var values = new Dictionary<string, object?>(inputs.Tokens ?? new Dictionary<string, object?>())
        {
            ["_BTE_BoltPosition_"] = GetBoltPosition(details),
            ["_BTE_TargetValue_"] = hasTargetValue
                ? FormatFixed(target.Value, targetPlaces)
                : string.Empty,
            ["_BTE_TargetValueUnits_"] = targetUnit,
            ["_BTE_ToolSetting_"] = validActual
                ? FormatFixed(GetSetpoint(lastRecord, target), targetPlaces) + " " + targetUnit
                : string.Empty,
            ["_BTE_ResultVariance_"] = validActual
                ? FormatVariance(passingComparisonValue!.Value, target.Value, targetPlaces, targetUnit)
                : string.Empty,
            ["_BTE_ToolAccuracy_"] = manualActual is not null ? ManualEntryAccuracy : ToolAccuracy,
            ["_BTE_ToolAccuracyBand_"] = manualActual is not null ? ManualEntryAccuracyBand : ToolAccuracyBand,
            ["_BTETool_ID_"] = GetToolId(lastRecord, toolInformation),
            ["_BTETool_Manufacturer_"] = toolInformation?.Manufacturer ?? string.Empty,
            ["_BTETool_Model_"] = toolInformation?.ModelNumber ?? string.Empty,
            ["_BTETool_SerialNumber_"] = toolInformation?.SerialNumber ?? snapshot.Serial ?? string.Empty,
            ["_BTETool_CalibrationDueDate_"] =
                toolInformation?.CalibrationDueDate?.ToString(DateFormat, CultureInfo.CurrentCulture)
                ?? string.Empty,
            ["_BTE_Comments_"] = GetComments(
                hasManualTarget,
                manualActual is not null,
                evaluation?.Status,
                hasTargetValue,
                completionActual is not null)
        };
        // The actual value uses the target unit and target places when converted. Otherwise it
        // shows the raw actual with its own allowed places (from 2), or blank.
        values["_BTE_ActualValue_"] = actualInTarget is not null
            ? FormatFixed(actualInTarget.Value, targetPlaces)
            : completionActual is not null
                ? FormatFixed(
                    completionActual.Value,
                    SnapOnWrenchTorqueQuantizer.GetAllowedDecimalPlaces(completionActual.Value, 2))
                : string.Empty;
        // The units follow the same precedence. An unparsable unit string is shown as given,
        // trimmed.
        values["_BTE_ActualValueUnits_"] = actualInTarget is not null
            ? targetUnit
            : completionActual is not null
                ? actualHasUnit ? SnapOnTorqueUnitParser.ToDisplayString(actualUnitValue) : actualUnit?.Trim() ?? string.Empty
                : string.Empty;
        // Both keys were assigned strings above, so the casts hold. Blank values stay blank even
        // when a unit exists.
        values["_BTE_ToolSetting_2"] = JoinValueAndUnit(
            (string)values["_BTE_TargetValue_"]!,
            targetUnit);
        values["_BTE_ActualValue_2"] = JoinValueAndUnit(
            (string)values["_BTE_ActualValue_"]!,
            (string)values["_BTE_ActualValueUnits_"]!);
        values["_CurrentDateTime_"] = inputs.ReportTime.ToString(TimeFormat, CultureInfo.CurrentCulture);
        // The equipment name overrides the _DeviceTerminationSE_ token only when it is non-blank.
        if (!string.IsNullOrWhiteSpace(inputs.EquipmentName))
        {
            values["_DeviceTerminationSE_"] = inputs.EquipmentName.Trim();
        }
        // The device name token is moved into the BoltID label and then blanked. If the token is
        // absent or not a string, the label is just "Bolt ID: ".
        values["BoltID"] = "Bolt ID: " + (values.TryGetValue("_DeviceName_", out var deviceName)
            ? deviceName as string
            : null);
        values["_DeviceName_"] = string.Empty;

        var result = GetResult(evaluation?.Status);
        // Without a valid actual, the chart keeps the same axis but has no marker or label. The
        // with-expression then sets ToolBand true only for wrench readings.
        var chart = (validActual
            ? GetChart(passingComparisonValue!.Value, target.Value)
            : new BteTorqueReportChart(
                ChartMinimumPercent,
                ChartMaximumPercent,
                null,
                string.Empty,
                true)) with
        {
            ToolBand = manualActual is null
        };
        return new BteTorqueReport(
            values,
            result,
            chart,
            BteTorqueReportGraphics.DrawResult(result),
            BteTorqueReportGraphics.DrawChart(chart));
    }

    /// <summary>
    /// Returns null for a blank serial, or when the lookup throws anything but a cancellation; the
    /// warning is logged and default precision applies. Cancellation propagates to GenerateAsync.
    /// </summary>
    private SnapOnWrenchUnitPrecision? GetCachedUnitPrecision(string? serialNumber)
    {
        if (string.IsNullOrWhiteSpace(serialNumber))
        {
            return null;
        }

        try
        {
            return connectionService.GetCachedUnitPrecision(connectionService.Current, serialNumber);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "BTE torque report unit precision unavailable; using default precision");
            return null;
        }
    }

    /// <summary>
    /// Prefers the wrench's own positive target torque, converted from the record's unit into the
    /// selection's unit. It falls back to the selected target value when that torque is missing,
    /// zero or its unit does not parse.
    /// </summary>
    private static decimal GetSetpoint(
        SnapOnTorqueRecord? lastRecord,
        SnapOnExpectedTorqueSelection target)
    {
        if (lastRecord?.TargetTorque is { } targetTorque
            and > 0m
            && SnapOnTorqueUnitParser.TryParse(lastRecord.TorqueUnit, out var targetUnit))
        {
            return SnapOnTorqueUnitConverter.Convert(targetTorque, targetUnit, target.Unit);
        }

        return target.Value;
    }

    /// <summary>
    /// The record's wrench name wins. Otherwise the live connection's device name is used only when
    /// that connection is Connected and its address equals the captured connection identity,
    /// compared ignoring case; in every other case the ID is blank.
    /// </summary>
    private string GetToolId(SnapOnTorqueRecord? lastRecord, SnapOnCapturedToolInformation? toolInformation)
    {
        if (!string.IsNullOrWhiteSpace(lastRecord?.WrenchName))
        {
            return lastRecord.WrenchName.Trim();
        }

        var connection = connectionService.Current;
        var connectedAddress = connection?.State == SnapOnWrenchTaskConnectionState.Connected
            ? connection.Device?.Address?.Trim()
            : null;
        var captureIdentity = toolInformation?.ConnectionIdentity?.Trim();
        if (string.IsNullOrEmpty(connectedAddress)
            || string.IsNullOrEmpty(captureIdentity)
            || !string.Equals(connectedAddress, captureIdentity, StringComparison.OrdinalIgnoreCase))
        {
            // Never attribute a snapshot captured from one Snap-on wrench to
            // the current BLE endpoint.
            return string.Empty;
        }

        return connection!.Device!.Name?.Trim() ?? string.Empty;
    }

    /// <summary>
    /// A landed breaker takes precedence over any bar position. A blank bar position reads "Not
    /// Specified".
    /// </summary>
    private static string GetBoltPosition(TorqueManagementTaskDetailsModel? details)
    {
        return details?.IsBreakerLanded == true
            ? LandedOnBreaker
            : string.IsNullOrWhiteSpace(details?.BarPosition)
                ? PositionNotSpecified
                : details!.BarPosition!.Trim();
    }

    /// <summary>
    /// An ungraded or null status yields exactly one fallback. Target without actual gives
    /// NoActualComment, actual without target gives NoTargetComment, and both or neither give
    /// InsufficientComment. A graded status yields provenance comments, which are manual target
    /// and/or manual entry, or the real-time comment when neither applies, followed by an under or
    /// over rework note, joined by spaces.
    /// </summary>
    private static string GetComments(
        bool manualTarget,
        bool manualActual,
        BteLastTorqueStatus? status,
        bool hasTarget,
        bool hasActual)
    {
        if (status is not (BteLastTorqueStatus.Accepted or
            BteLastTorqueStatus.AcceptedWithReview or
            BteLastTorqueStatus.ReworkRequiredUnder or
            BteLastTorqueStatus.ReworkRequiredOver))
        {
            return hasTarget
                ? hasActual
                    ? InsufficientComment
                    : NoActualComment
                : hasActual
                    ? NoTargetComment
                    : InsufficientComment;
        }

        var comments = new List<string>(3);
        if (manualTarget)
        {
            comments.Add(ManualTargetComment);
        }

        if (manualActual)
        {
            comments.Add(ManualEntryComment);
        }

        if (comments.Count == 0)
        {
            comments.Add(RealTimeComment);
        }

        if (status == BteLastTorqueStatus.ReworkRequiredUnder)
        {
            comments.Add(UnderTorqueComment);
        }

        if (status == BteLastTorqueStatus.ReworkRequiredOver)
        {
            comments.Add(OverTorqueComment);
        }

        return string.Join(" ", comments);
    }

    /// <summary>
    /// Any status other than the four graded ones, including null, maps to a grey VOID badge.
    /// </summary>
    private static BteTorqueReportResult GetResult(BteLastTorqueStatus? status)
    {
        return status switch
        {
            BteLastTorqueStatus.Accepted => new BteTorqueReportResult("ACCEPTED", "#1F7A3A", "#FFFFFF", "#FFFFFF"),
            BteLastTorqueStatus.AcceptedWithReview => new BteTorqueReportResult(
                "ACCEPTED WITH REVIEW",
                "#DFF3E4",
                "#14532D",
                "#374151"),
            BteLastTorqueStatus.ReworkRequiredUnder or BteLastTorqueStatus.ReworkRequiredOver =>
                new BteTorqueReportResult("REWORK REQUIRED", "#B42318", "#FFFFFF", "#FFFFFF"),
            _ => new BteTorqueReportResult("VOID", "#6B7280", "#FFFFFF", "#FFFFFF")
        };
    }

    /// <summary>
    /// Callers pass only values where the target is positive, so the division is defined. For
    /// example, an actual of 51 against a target of 50 gives position 102 and the label "+2.0%".
    /// </summary>
    private static BteTorqueReportChart GetChart(decimal actual, decimal target)
    {
        var position = actual / target * 100m;
        var variance = Math.Round(position - 100m, 1, MidpointRounding.AwayFromZero);
        return new BteTorqueReportChart(
            ChartMinimumPercent,
            ChartMaximumPercent,
            position,
            FormatSigned(variance, 1) + "%",
            true);
    }

    /// <summary>
    /// The absolute and percentage variances are rounded separately. For example, an actual of 52.5
    /// against a target of 50 at 1 place with unit u gives "+2.5 u / +5.0%".
    /// </summary>
    private static string FormatVariance(decimal actual, decimal target, int places, string unit)
    {
        var value = Math.Round(actual - target, places, MidpointRounding.AwayFromZero);
        var percentage = Math.Round((actual - target) / target * 100m, 1, MidpointRounding.AwayFromZero);
        return $"{FormatSigned(value, places)} {unit} / {FormatSigned(percentage, 1)}%";
    }

    /// <summary>
    /// The sign is written separately from the absolute value, so zero gets no sign and negatives
    /// get a plain hyphen.
    /// </summary>
    private static string FormatSigned(decimal value, int places)
    {
        var sign = value > 0m ? "+" : value < 0m ? "-" : string.Empty;
        return sign + FormatFixed(Math.Abs(value), places);
    }

    /// <summary>
    /// A blank value yields blank regardless of unit, and a blank unit yields the value alone.
    /// </summary>
    private static string JoinValueAndUnit(string value, string unit)
    {
        return string.IsNullOrEmpty(value)
            ? string.Empty
            : string.IsNullOrEmpty(unit)
                ? value
                : value + " " + unit;
    }

    /// <summary>
    /// The "F" format uses the current culture's decimal separator, and places sets the fixed digit
    /// count.
    /// </summary>
    private static string FormatFixed(decimal value, int places)
    {
        return value.ToString("F" + places.ToString(CultureInfo.InvariantCulture), CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// These are the values gathered by LoadInputsAsync for BuildReport. Details and EquipmentName
    /// may be null.
    /// </summary>
    private sealed record ReportInputs(
        IDictionary<string, object?> Tokens,
        TorqueManagementTaskDetailsModel? Details,
        DateTime ReportTime,
        string? EquipmentName);
}
