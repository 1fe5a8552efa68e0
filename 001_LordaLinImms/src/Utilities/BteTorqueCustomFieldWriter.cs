/*
 * Copies a finished torque-capture snapshot for a task onto a device's custom fields and submits
 * the change through the ordinary device update, or clears those fields again. WriteAsync reads
 * the snapshot from the capture session and renders the PDF report first. Inside one data-action
 * run it then loads the user, the device and the custom-field model, checks device and per-field
 * permission, and sets scalar values, the expected-torque value and unit pair, and replacement
 * raw-data and report files. A device update is created only when at least one field changed;
 * after that an UpdatesCreatedEvent is posted and the capture session is drained for the task.
 * ClearTorqueFieldsAsync follows the same load and permission path, and drains the session on
 * every exit. Both public methods log failures instead of throwing them.
 */
using System.Globalization;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Writes BTE torque wrench fields through the ordinary device custom-field update path.
/// </summary>
public sealed class BteTorqueCustomFieldWriter(
    IDataActionExecutor dataActionExecutor,
    IHasUserSession hasUserSession,
    IFileManager fileManager,
    Func<IDeviceActionManager> deviceActionManager,
    ISnapOnTorqueCaptureSession torqueCaptureSession,
    IEventBus eventBus,
    BteTorqueReportGenerator reportGenerator)
    : IBteTorqueCustomFieldWriter
{
    /// <summary>
    /// Every checkpoint from RecordCompletionCheckpoint is recorded under this event type, so the
    /// whole completion trail can be filtered by it.
    /// </summary>
    public const string CompletionCheckpointEventType = "BteCompletion";

    private readonly ILogger logger = Logging.GetLogger<BteTorqueCustomFieldWriter>();
    private readonly IDataActionExecutor dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
    private readonly IHasUserSession hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
    private readonly IFileManager fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
    /// <summary>
    /// This is a factory and not an instance: the manager is obtained when a device update is
    /// created, not when the writer is constructed.
    /// </summary>
    private readonly Func<IDeviceActionManager> deviceActionManager = deviceActionManager ?? throw new ArgumentNullException(nameof(deviceActionManager));
    private readonly ISnapOnTorqueCaptureSession torqueCaptureSession = torqueCaptureSession ?? throw new ArgumentNullException(nameof(torqueCaptureSession));
    private readonly IEventBus eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
    private readonly BteTorqueReportGenerator reportGenerator = reportGenerator ?? throw new ArgumentNullException(nameof(reportGenerator));

    /// <summary>
    /// Builds a string property bag and persists it immediately. TaskId goes in first, so a
    /// caller-supplied "TaskId" property is dropped by TryAdd. For repeated keys in properties, the
    /// first value wins.
    /// </summary>
    public static void RecordCompletionCheckpoint(string name, long? taskId = null, IEnumerable<KeyValuePair<string, string>>? properties = null)
    {
        var dictionary = new Dictionary<string, string>();

        if (taskId.HasValue)
        {
            dictionary["TaskId"] = taskId.Value.ToString();
        }

        // A null properties sequence is treated as empty, so callers can pass only a name and an
        // optional task id.
        foreach (var property in properties ?? Array.Empty<KeyValuePair<string, string>>())
        {
            dictionary.TryAdd(property.Key, property.Value);
        }

        AppRunDiagnosticsRecorder.RecordActivity(
            CompletionCheckpointEventType,
            name,
            dictionary,
            AppRunActivityPersistence.Immediate);
    }

    /// <summary>
    /// Every stage leaves a checkpoint (Start, NoData, AfterReport, AfterDeviceUpdate, Completed or
    /// Failed), so the stage a run stopped at can be seen in diagnostics.
    /// </summary>
    public async Task WriteAsync(long taskId, long deviceId, ProgressContext progressContext, CancellationToken ct = default)
    {
        try
        {
            RecordCompletionCheckpoint("BteTorqueCustomFieldWriter.WriteAsync.Start", taskId);
            // The snapshot may be null. Every read below is null-conditional, so a missing
            // snapshot counts as having no data and ends at the NoData checkpoint.
            var completionSnapshot = torqueCaptureSession.GetCompletionSnapshot(taskId);
            var toolInformation = completionSnapshot?.ToolInformation;
            // The serial reported in the tool information wins; the snapshot's own Serial is only
            // the fallback.
            var serial = completionSnapshot?.ToolInformation?.SerialNumber ?? completionSnapshot?.Serial;
            var records = completionSnapshot?.Records ?? [];
            var manualActual = completionSnapshot?.ManualActualTorque;
            var enteredExpected = completionSnapshot?.ManualExpectedTorque;

            // Any one of five signals is enough to continue: a serial, tool information, at least
            // one record, a manual actual value, or an expected prefix.
            var hasCompletionData = !string.IsNullOrWhiteSpace(serial) ||
                toolInformation != null ||
                records.Count > 0 ||
                manualActual != null ||
                !string.IsNullOrWhiteSpace(enteredExpected?.ExpectedPrefix);

            if (!hasCompletionData)
            {
                RecordCompletionCheckpoint("BteTorqueCustomFieldWriter.WriteAsync.NoData", taskId);
                return;
            }

            // The manual value is used only when capture gave no usable final peak. With records
            // [40, no peak] and a manual 35, 35 is used. With records [40] and a manual 35, the
            // captured 40 wins.
            var useManualActual = manualActual != null && (records.Count == 0 || !records[^1].PeakTorque.HasValue);

            // The report is rendered before the data-action run, so report generation does not
            // happen inside it. A null report only skips the report field below.
            var reportPdf = await reportGenerator.GenerateAsync(taskId, deviceId, completionSnapshot, ct);
            RecordCompletionCheckpoint("BteTorqueCustomFieldWriter.WriteAsync.AfterReport", taskId, [new KeyValuePair<string, string>("HasReport", (reportPdf != null).ToString())]);

            // This is captured by the lambda so the event can be posted after the run has
            // finished.
            UpdateActionData? updateActionData = null;
            var wrote = await dataActionExecutor.Run(async (dc, innerCt) =>
            {
                // Each early false below leaves wrote false. Nothing is posted and the snapshot is
                // not drained from the capture session.
                var user = await UserQueries.GetUserAsync(dc, hasUserSession, innerCt);
                if (user == null)
                {
                    return false;
                }

                // Contracts and their Contract are loaded eagerly because GetActiveContractIds
                // reads them for the permission check.
                var device = await dc.Set<Device>()
                    .Include(it => it.Contracts)
                    .ThenInclude(it => it.Contract)
                    .FirstOrDefaultAsync(it => it.Id == deviceId, innerCt);
                if (device == null)
                {
                    return false;
                }

                var contractIds = device.GetActiveContractIds();
                if (!user.CanUpdateDevice(contractIds))
                {
                    logger.LogWarning("BTE torque write skipped: user cannot update device {DeviceId}", deviceId);
                    return false;
                }

                // Hidden and read-only attributes are included so that torque fields kept out of
                // forms are still found. Per-field permission is checked later by CanWriteField.
                var action = new GetEntityCustomFieldsAction<DeviceCustomFieldsEntity>
                {
                    Entity = new DeviceCustomFieldsEntity(hasUserSession, deviceId),
                    UserSyncId = hasUserSession.UserSession.UserId,
                    FileManager = fileManager,
                    IsDisplayInForm = false,
                    IncludeHidden = true,
                    IncludeReadOnly = true
                };

                var customFieldsModel = await action.Execute(dc, innerCt);
                if (customFieldsModel == null)
                {
                    return false;
                }

                var customFields = customFieldsModel.GetAllCustomFields();
                // Each write is OR-ed into updated, so every attempt runs even after one succeeds.
                // A single successful write is enough to submit the update.
                var updated = false;
                // Only the date part is stored, because the field is written as a Date.
                if (toolInformation?.CalibrationDueDate is { } calibrationDueDate)
                {
                    updated |= TryWriteScalarField(
                        customFieldsModel,
                        customFields,
                        TorqueManagementConfiguration.IsTorqueToolCalibrateDueDateField,
                        EavDatatype.Date,
                        calibrationDueDate.Date,
                        "Torque Tool Calibrate Due Date");
                }

                if (!string.IsNullOrWhiteSpace(toolInformation?.Manufacturer))
                {
                    updated |= TryWriteScalarField(
                        customFieldsModel,
                        customFields,
                        TorqueManagementConfiguration.IsTorqueToolManufacturerField,
                        EavDatatype.String,
                        toolInformation.Manufacturer.Trim(),
                        "Torque Tool Manufacturer");
                }

                if (!string.IsNullOrWhiteSpace(toolInformation?.ModelNumber))
                {
                    updated |= TryWriteScalarField(
                        customFieldsModel,
                        customFields,
                        TorqueManagementConfiguration.IsTorqueToolModelField,
                        EavDatatype.String,
                        toolInformation.ModelNumber.Trim(),
                        "Torque Tool Model");
                }

                // The same trimmed serial goes into two separate attributes, and each one is
                // skipped independently if it is absent or not writable.
                if (!string.IsNullOrWhiteSpace(serial))
                {
                    updated |= TryWriteScalarField(
                        customFieldsModel,
                        customFields,
                        TorqueManagementConfiguration.IsTorqueWrenchSerialNumberField,
                        EavDatatype.String,
                        serial.Trim(),
                        "Torque Wrench Serial Number");
                    updated |= TryWriteScalarField(
                        customFieldsModel,
                        customFields,
                        TorqueManagementConfiguration.IsTorqueToolSerialNumberField,
                        EavDatatype.String,
                        serial.Trim(),
                        "Torque Tool Serial Number");
                }

                // This runs before the manual-actual block. The expected-pair write in that block
                // declines when the pair already holds a value.
                if (!string.IsNullOrWhiteSpace(enteredExpected?.ExpectedPrefix))
                {
                    updated |= TryWriteEnteredExpectedFields(customFieldsModel, customFields, enteredExpected);
                }

                // The block runs for captured records or for a manual value. Raw data is attached
                // in both cases.
                if (records.Count > 0 || useManualActual)
                {
                    if (useManualActual)
                    {
                        updated |= TryWriteScalarField(
                            customFieldsModel,
                            customFields,
                            TorqueManagementConfiguration.IsRecordedTorqueValueField,
                            EavDatatype.Double,
                            Convert.ToDouble(manualActual!.Value),
                            "Recorded Torque Value");
                        // A manual actual value also fills an empty expected value and unit pair
                        // for its own prefix.
                        updated |= TryWriteManualExpectedFields(customFieldsModel, customFields, manualActual);
                    }
                    else
                    {
                        // Only the last record's peak is used, not the largest peak across the
                        // records.
                        var peakTorque = records[^1].PeakTorque;
                        // This branch is reached when the last record has no peak and there is no
                        // manual value. The existing Recorded Torque Value is cleared, but only if
                        // the field exists, is a Double and is writable.
                        if (!peakTorque.HasValue)
                        {
                            var recordedTorqueField = customFields.FirstOrDefault(field =>
                                TorqueManagementConfiguration.IsRecordedTorqueValueField(field.TypeAttributeModel.Attribute?.Name));
                            if (recordedTorqueField != null)
                            {
                                var datatype = recordedTorqueField.TypeAttributeModel.Attribute.Datatype;
                                if (datatype == EavDatatype.Double && CanWriteField(recordedTorqueField, out var clearSkipReason))
                                {
                                    EnsureInGroupTypeMap(customFieldsModel, recordedTorqueField);
                                    updated |= ClearFieldValues(recordedTorqueField);
                                }
                            }
                        }
                        else if (records
                            .Where(it => it.PeakTorque.HasValue)
                            .Select(it => NormalizeUnit(it.TorqueUnit))
                            .Distinct(StringComparer.OrdinalIgnoreCase)
                            .ToArray()
                            .Length > 1)
                        {
                            logger.LogWarning("BTE torque write skipped Recorded Torque Value: mixed torque units for task {TaskId}", taskId);
                        }
                        else
                        {
                            // Only the number is written. The recorded unit is not stored
                            // alongside it.
                            updated |= TryWriteScalarField(
                                customFieldsModel,
                                customFields,
                                TorqueManagementConfiguration.IsRecordedTorqueValueField,
                                EavDatatype.Double,
                                Convert.ToDouble(peakTorque!.Value),
                                "Recorded Torque Value");
                        }
                    }

                    // The manual actual value is put into the raw data only when it was the value
                    // used above; otherwise only records and the expected entry are serialized.
                    var rawDataWritten = await TryWriteRawDataFileAsync(customFieldsModel, customFields, records, completionSnapshot.ManualExpectedTorque, useManualActual ? manualActual : null, innerCt);
                    updated |= rawDataWritten;
                }

                if (reportPdf != null)
                {
                    var reportWritten = await TryWriteReportFileAsync(customFieldsModel, customFields, reportPdf, innerCt);
                    updated |= reportWritten;
                }

                // When nothing changed, no device update is created, so an unchanged device
                // produces no update or event.
                if (!updated)
                {
                    return false;
                }

                var model = new DeviceUpdateModel
                {
                    DeviceId = deviceId,
                    CustomFieldsModel = customFieldsModel
                };

                // The update is built from the same customFieldsModel that the writes above
                // changed in place.
                updateActionData = await deviceActionManager().CreateDeviceUpdate(
                    model,
                    progressContext,
                    null,
                    innerCt);
                RecordCompletionCheckpoint("BteTorqueCustomFieldWriter.WriteAsync.AfterDeviceUpdate", taskId);
                return updateActionData != null;
            }, ct);

            // The event is posted and the session drained only after a device update was actually
            // created.
            if (wrote && updateActionData != null)
            {
                await eventBus.Post(new UpdatesCreatedEvent([updateActionData]));
                torqueCaptureSession.Drain(taskId);
            }

            RecordCompletionCheckpoint("BteTorqueCustomFieldWriter.WriteAsync.Completed", taskId, [new KeyValuePair<string, string>("Wrote", wrote.ToString())]);
        }
        catch (Exception ex)
        {
            // Every exception lands here, including cancellation. It is logged and recorded with
            // its type name, and the caller never sees it.
            logger.LogWarning(ex, "BTE torque custom field write failed for task {TaskId} device {DeviceId}", taskId, deviceId);
            RecordCompletionCheckpoint("BteTorqueCustomFieldWriter.WriteAsync.Failed", taskId, [new KeyValuePair<string, string>("ExceptionType", ex.GetType().Name)]);
        }
    }

    /// <summary>
    /// Uses the same user, device and permission gate as WriteAsync, but only removes values. The
    /// capture session for the task is drained however the run ends.
    /// </summary>
    public async Task ClearTorqueFieldsAsync(long taskId, long deviceId, ProgressContext progressContext, CancellationToken ct = default)
    {
        try
        {
            UpdateActionData? updateActionData = null;
            await dataActionExecutor.Run(async (dc, innerCt) =>
            {
                var user = await UserQueries.GetUserAsync(dc, hasUserSession, innerCt);
                if (user == null)
                {
                    return false;
                }

                var device = await dc.Set<Device>()
                    .Include(it => it.Contracts)
                    .ThenInclude(it => it.Contract)
                    .FirstOrDefaultAsync(it => it.Id == deviceId, innerCt);
                if (device == null)
                {
                    return false;
                }

                var contractIds = device.GetActiveContractIds();
                if (!user.CanUpdateDevice(contractIds))
                {
                    logger.LogWarning("BTE torque clear skipped: user cannot update device {DeviceId}", deviceId);
                    return false;
                }
                
                var action = new GetEntityCustomFieldsAction<DeviceCustomFieldsEntity>
                {
                    Entity = new DeviceCustomFieldsEntity(hasUserSession, deviceId),
                    UserSyncId = hasUserSession.UserSession.UserId,
                    FileManager = fileManager,
                    IsDisplayInForm = false,
                    IncludeHidden = true,
                    IncludeReadOnly = true
                };

                var customFieldsModel = await action.Execute(dc, innerCt);
                if (customFieldsModel == null)
                {
                    return false;
                }

                // Only four storage fields are cleared: raw data, wrench serial, recorded torque
                // value and report. Tool serial, manufacturer, model, calibration date and the
                // expected pair keep their values.
                var fields = customFieldsModel.GetAllCustomFields()
                    .Where(it => IsTorqueStorageField(it.TypeAttributeModel.Attribute?.Name))
                    .ToArray();
                if (fields.Length == 0)
                {
                    return false;
                }

                var cleared = false;
                foreach (var field in fields)
                {
                    // Fields the user may not update are skipped without logging, and the
                    // remaining fields are still cleared.
                    if (!CanWriteField(field, out var skipReason))
                    {
                        continue;
                    }

                    // The field is placed into the group map before clearing, the same way the
                    // write path does before setting a value.
                    EnsureInGroupTypeMap(customFieldsModel, field);
                    cleared |= ClearFieldValues(field);
                }

                if (!cleared)
                {
                    return false;
                }

                var model = new DeviceUpdateModel
                {
                    DeviceId = deviceId,
                    CustomFieldsModel = customFieldsModel
                };

                updateActionData = await deviceActionManager().CreateDeviceUpdate(
                    model,
                    progressContext,
                    null,
                    innerCt);
                return updateActionData != null;
            }, ct);

            // No event is posted when no update was created, for example when every matched field
            // was already empty.
            if (updateActionData != null)
            {
                await eventBus.Post(new UpdatesCreatedEvent([updateActionData]));
            }

            // The drain runs even when nothing was cleared or permission was refused, so the
            // captured data for the task is discarded either way.
            torqueCaptureSession.Drain(taskId);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "BTE torque custom field clear failed for task {TaskId} device {DeviceId}", taskId, deviceId);
            try
            {
                // Draining again after a failure has its own try, so a drain error is logged and
                // cannot escape the method.
                torqueCaptureSession.Drain(taskId);
            }
            catch (Exception drainEx)
            {
                logger.LogWarning(drainEx, "BTE torque capture drain failed after clear error for task {TaskId}", taskId);
            }
        }
    }

    /// <summary>
    /// Takes the first field whose attribute name matches. It returns false, with a logged reason,
    /// when the field is absent, not writable, or of a different datatype. It returns true once the
    /// value is set, even if the value did not change.
    /// </summary>
    private bool TryWriteScalarField(
        EntityCustomFieldsModel model,
        IEnumerable<CustomField> customFields,
        Func<string?, bool> nameMatcher,
        EavDatatype expectedDatatype,
        object value,
        string fieldLabel)
    {
        var field = customFields.FirstOrDefault(it => nameMatcher(it.TypeAttributeModel.Attribute?.Name));
        if (field == null)
        {
            logger.LogWarning("BTE torque write skipped {FieldLabel}: attribute absent on SE type", fieldLabel);
            return false;
        }

        if (!CanWriteField(field, out var skipReason))
        {
            logger.LogWarning("BTE torque write skipped {FieldLabel}: {Reason}", fieldLabel, skipReason);
            return false;
        }

        // The datatype must match exactly. A Date value is not written into a String attribute,
        // and neither is the reverse.
        if (field.TypeAttributeModel.Attribute.Datatype != expectedDatatype)
        {
            logger.LogWarning(
                "BTE torque write skipped {FieldLabel}: datatype mismatch (expected {Expected}, actual {Actual})",
                fieldLabel,
                expectedDatatype,
                field.TypeAttributeModel.Attribute.Datatype);
            return false;
        }

        SetFieldValue(model, field, value);
        return true;
    }

    /// <summary>
    /// Reuses an existing value rather than adding one. The first non-default value is preferred,
    /// then the first value of any kind, and a new value with a fresh Uuid is created only when the
    /// field has none.
    /// </summary>
    private static void SetFieldValue(EntityCustomFieldsModel model, CustomField field, object value)
    {
        EnsureInGroupTypeMap(model, field);
        var currentValue = field.Values.FirstOrDefault(it => !it.IsDefault) ?? field.Values.FirstOrDefault();
        if (currentValue != null)
        {
            currentValue.Value = value;
            // A value that was marked deleted is revived, so writing after a clear does not leave
            // a deleted entry holding the new value.
            currentValue.IsDeleted = false;
        }
        else
        {
            field.Values.Add(new CustomFieldValue
            {
                Attribute = field.TypeAttributeModel.Attribute,
                Uuid = Guid.NewGuid().ToString(),
                Value = value
            });
        }
    }

    /// <summary>
    /// Writes the Manual Entry actual torque and its configured unit onto an empty SE expected pair.
    /// </summary>
    private bool TryWriteManualExpectedFields(EntityCustomFieldsModel model, IEnumerable<CustomField> customFields, SnapOnManualActualTorque manualActual)
    {
        // Without a prefix there is no way to pick which expected pair belongs to this reading.
        if (string.IsNullOrWhiteSpace(manualActual.ExpectedPrefix) ||
            !TryFindWritableExpectedPair(customFields, manualActual.ExpectedPrefix, out var valueField, out var unitsField))
        {
            return false;
        }

        // An existing expected value or unit is never overwritten by a manual actual reading.
        // Either one being present blocks the whole pair.
        if (HasCurrentValue(valueField) || HasCurrentValue(unitsField))
        {
            logger.LogWarning("BTE torque write skipped expected torque fields: already populated");
            return false;
        }

        // The unit choice is matched by its text against UnitText, ignoring case, not by parsing
        // it.
        return TrySetExpectedPair(
            model,
            valueField,
            unitsField,
            manualActual.Value,
            manualActual.UnitText,
            choice => string.Equals(choice, manualActual.UnitText, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Writes the technician-entered expected torque. When the SE units field offers choices that do not include the selected unit, the value is converted into the first offered unit.
    /// </summary>
    private bool TryWriteEnteredExpectedFields(EntityCustomFieldsModel model, IEnumerable<CustomField> customFields, SnapOnManualExpectedTorque enteredExpected)
    {
        if (!TryFindWritableExpectedPair(customFields, enteredExpected.ExpectedPrefix, out var valueField, out var unitsField))
        {
            return false;
        }

        var expectedValue = enteredExpected.Value;
        var expectedUnit = enteredExpected.Unit;
        var unitsAttribute = unitsField.TypeAttributeModel.Attribute;
        // Conversion is only considered for Choice unit fields. For a String units field the
        // entered unit is written unchanged.
        if (unitsAttribute.Datatype == EavDatatype.Choice)
        {
            // The enabled choices are ordered by Magnitude, with missing magnitudes last, and then
            // by value. Choices that do not parse as a torque unit are dropped, so storedUnits[0]
            // is the conversion target.
            var storedUnits = (unitsAttribute.ChoiceValues ?? [])
                .Where(it => !it.Disabled)
                .OrderBy(it => it.Magnitude ?? int.MaxValue)
                .ThenBy(it => it.Value, StringComparer.OrdinalIgnoreCase)
                .Select(it => SnapOnTorqueUnitParser.TryParse(it.Value, out var parsed) ? parsed : (SnapOnTorqueUnit?)null)
                .OfType<SnapOnTorqueUnit>()
                .ToArray();
            // Conversion happens only when the entered unit is not offered. The result is rounded
            // to two places away from zero, so a converted 36.875 is stored as 36.88 in the first
            // offered unit.
            if (storedUnits.Length > 0 && !storedUnits.Contains(expectedUnit))
            {
                expectedValue = Math.Round(
                    SnapOnTorqueUnitConverter.Convert(expectedValue, expectedUnit, storedUnits[0]),
                    2,
                    MidpointRounding.AwayFromZero);
                expectedUnit = storedUnits[0];
            }
        }

        // The units choice is matched by parsed unit rather than by text, so spelling differences
        // between choices and the display string still match.
        return TrySetExpectedPair(
            model,
            valueField,
            unitsField,
            expectedValue,
            SnapOnTorqueUnitParser.ToDisplayString(expectedUnit),
            choice => SnapOnTorqueUnitParser.TryParse(choice, out var parsed) && parsed == expectedUnit);
    }

    /// <summary>
    /// Both fields are matched by the prefix parsed from their attribute names, ignoring case. The
    /// method succeeds only when both exist and are writable. On false the out values may be null,
    /// and callers return before using them.
    /// </summary>
    private bool TryFindWritableExpectedPair(
        IEnumerable<CustomField> customFields,
        string expectedPrefix,
        out CustomField valueField,
        out CustomField unitsField)
    {
        // The fields are materialized once because they are searched twice.
        var fields = customFields.ToArray();
        valueField = fields.FirstOrDefault(it =>
            TorqueManagementConfiguration.TryGetExpectedTorqueValuePrefix(it.TypeAttributeModel.Attribute?.Name, out var parsedPrefix) &&
            string.Equals(parsedPrefix, expectedPrefix, StringComparison.OrdinalIgnoreCase))!;
        unitsField = fields.FirstOrDefault(it =>
            TorqueManagementConfiguration.TryGetExpectedTorqueValueUnitsPrefix(it.TypeAttributeModel.Attribute?.Name, out var parsedPrefix) &&
            string.Equals(parsedPrefix, expectedPrefix, StringComparison.OrdinalIgnoreCase))!;
        if (valueField == null || unitsField == null)
        {
            logger.LogWarning("BTE torque write skipped expected torque fields: pair absent for prefix {Prefix}", expectedPrefix);
            return false;
        }

        if (!CanWriteField(valueField, out var valueSkipReason))
        {
            logger.LogWarning("BTE torque write skipped expected torque fields: {Reason}", valueSkipReason);
            return false;
        }

        if (!CanWriteField(unitsField, out var unitsSkipReason))
        {
            logger.LogWarning("BTE torque write skipped expected torque fields: {Reason}", unitsSkipReason);
            return false;
        }

        return true;
    }

    private bool TrySetExpectedPair(
        EntityCustomFieldsModel model,
        CustomField valueField,
        CustomField unitsField,
        decimal torqueValue,
        string unitText,
        Func<string, bool> isUnitChoice)
    {
        // A Double field gets the number; a String field gets its invariant text, so 12.50 becomes
        // "12.50" whatever the culture. Any other datatype yields null and stops the write.
        var typedValue = valueField.TypeAttributeModel.Attribute.Datatype switch
        {
            EavDatatype.Double => (object)Convert.ToDouble(torqueValue),
            EavDatatype.String => torqueValue.ToString(CultureInfo.InvariantCulture),
            _ => null
        };
        var unitsAttribute = unitsField.TypeAttributeModel.Attribute;
        // For a Choice field the matching enabled ChoiceValue object itself is stored, not its
        // text. When no enabled choice matches, the result is null and the pair is skipped.
        var typedUnit = unitsAttribute.Datatype switch
        {
            EavDatatype.Choice => unitsAttribute.ChoiceValues?.FirstOrDefault(it => !it.Disabled && isUnitChoice(it.Value)),
            EavDatatype.String => (object)unitText,
            _ => null
        };
        if (typedValue == null || typedUnit == null)
        {
            logger.LogWarning(
                "BTE torque write skipped expected torque fields: unsupported datatype or unit not configured ({ValueDatatype}, {UnitsDatatype})",
                valueField.TypeAttributeModel.Attribute.Datatype,
                unitsAttribute.Datatype);
            return false;
        }

        // Neither field is set until both values have resolved, so a half-written pair never
        // results.
        SetFieldValue(model, valueField, typedValue);
        SetFieldValue(model, unitsField, typedUnit);
        return true;
    }

    private static bool HasCurrentValue(CustomField field)
    {
        // Default values and deleted values do not count as populated.
        return field.Values.Any(it => !it.IsDefault && !it.IsDeleted && it.HasCurrentValue());
    }

    /// <summary>
    /// Grades the manual value against its own target and returns only the status name, which goes
    /// into the raw-data JSON.
    /// </summary>
    private static string EvaluateManualActual(SnapOnManualActualTorque manualActual)
    {
        var evaluation = BteLastTorqueEvaluator.Evaluate(
            manualActual.Value,
            SnapOnTorqueUnitParser.ToDisplayString(manualActual.Unit),
            manualActual.ToGradingTarget());
        return evaluation.Status.ToString();
    }

    private Task<bool> TryWriteRawDataFileAsync(EntityCustomFieldsModel model, IEnumerable<CustomField> customFields, IReadOnlyList<SnapOnTorqueRecord> records, SnapOnManualExpectedTorque? manualExpectedTorque, SnapOnManualActualTorque? manualActualTorque, CancellationToken ct)
    {
        // The JSON is built in a lambda, so it is serialized only after the field checks pass.
        // Records are serialized as they are. The saved name carries a UTC timestamp to the
        // second, while the path stays fixed.
        return TryReplaceFileFieldAsync(
            model,
            customFields,
            TorqueManagementConfiguration.IsTorqueWrenchRawDataField,
            "Torque Wrench Raw Data",
            () => System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new
            {
                ManualExpectedTorque = manualExpectedTorque == null ? null : new
                {
                    manualExpectedTorque.Value,
                    Unit = SnapOnTorqueUnitParser.ToDisplayString(manualExpectedTorque.Unit),
                    manualExpectedTorque.PushedAtUtc
                },
                ManualActualTorque = manualActualTorque == null ? null : new
                {
                    Source = "Manual Entry",
                    manualActualTorque.Value,
                    Unit = manualActualTorque.UnitText,
                    TargetValue = manualActualTorque.TargetValue,
                    TargetUnit = manualActualTorque.TargetUnit.HasValue
                        ? SnapOnTorqueUnitParser.ToDisplayString(manualActualTorque.TargetUnit.Value)
                        : null,
                    manualActualTorque.TechnicianUserId,
                    manualActualTorque.EnteredAtUtc,
                    manualActualTorque.TaskId,
                    manualActualTorque.ToolConnectionStatus,
                    Evaluation = EvaluateManualActual(manualActualTorque)
                },
                Records = records
            })),
            "bte-torque-raw-data.json",
            $"torque-wrench-raw-data-{DateTime.UtcNow:yyyyMMdd-HHmmss}.json",
            "application/json",
            ct);
    }

    /// <summary>
    /// A failed report attachment returns false so that the other field writes are still submitted.
    /// Only a cancellation of this call's token is rethrown.
    /// </summary>
    private async Task<bool> TryWriteReportFileAsync(EntityCustomFieldsModel model, IEnumerable<CustomField> customFields, byte[] reportPdf, CancellationToken ct)
    {
        try
        {
            return await TryReplaceFileFieldAsync(
                model,
                customFields,
                TorqueManagementConfiguration.IsTorqueReportField,
                "Torque Report",
                () => reportPdf,
                "bte-torque-report.pdf",
                $"termination-torque-report-{DateTime.UtcNow:yyyyMMdd-HHmmss}.pdf",
                "application/pdf",
                ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException || !ct.IsCancellationRequested)
        {
            logger.LogWarning(ex, "BTE torque write skipped Torque Report: attaching the report failed");
            return false;
        }
    }

    /// <summary>
    /// Checks the field, saves the content, and validates the saved file before touching existing
    /// values, so a failed save leaves the old file value in place. The group-map placement at the
    /// start is still applied.
    /// </summary>
    private async Task<bool> TryReplaceFileFieldAsync(
        EntityCustomFieldsModel model,
        IEnumerable<CustomField> customFields,
        Func<string?, bool> nameMatcher,
        string fieldLabel,
        Func<byte[]> getContent,
        string path,
        string fileName,
        string contentType,
        CancellationToken ct)
    {
        var field = customFields.FirstOrDefault(it => nameMatcher(it.TypeAttributeModel.Attribute?.Name));
        if (field == null)
        {
            logger.LogWarning("BTE torque write skipped {FieldLabel}: attribute absent on SE type", fieldLabel);
            return false;
        }

        if (!CanWriteField(field, out var skipReason))
        {
            logger.LogWarning("BTE torque write skipped {FieldLabel}: {Reason}", fieldLabel, skipReason);
            return false;
        }

        if (field.TypeAttributeModel.Attribute.Datatype != EavDatatype.File)
        {
            logger.LogWarning(
                "BTE torque write skipped {FieldLabel}: datatype mismatch (expected File, actual {Actual})",
                fieldLabel,
                field.TypeAttributeModel.Attribute.Datatype);
            return false;
        }

        EnsureInGroupTypeMap(model, field);

        // The whole content is held in memory and handed to the file manager as a new stream.
        var content = getContent();
        var fileData = await FileUtils.SaveAsync(
            fileManager,
            () => Task.FromResult<Stream>(new MemoryStream(content)),
            path,
            fileName,
            contentType,
            ct);
        if (fileData == null)
        {
            logger.LogWarning("BTE torque write skipped {FieldLabel}: file save returned null", fieldLabel);
            return false;
        }

        // The saved file must have a non-empty digest and the file manager must report it as
        // present; otherwise the field is left unchanged.
        if (fileData.Digest is not { Length: > 0 } || !fileManager.Exists(FileManagerType.File, fileData.Digest))
        {
            logger.LogError("BTE torque write skipped {FieldLabel}: saved file failed validation", fieldLabel);
            return false;
        }

        // Old non-default values are marked deleted, and their file data moves to OldFileData. The
        // new file is then appended as a separate value rather than overwriting one.
        foreach (var currentValue in field.Values.Where(it => !it.IsDefault).ToArray())
        {
            currentValue.IsDeleted = true;
            currentValue.OldFileData = currentValue.FileData;
            currentValue.FileData = null;
        }

        field.Values.Add(new CustomFieldValue
        {
            Attribute = field.TypeAttributeModel.Attribute,
            Uuid = Guid.NewGuid().ToString(),
            FileData = fileData,
            FileName = fileName
        });
        return true;
    }

    /// <summary>
    /// Only non-default values that hold something are cleared. It returns false for a field that
    /// is empty or has only defaults, which lets callers skip an update that would change nothing.
    /// </summary>
    private static bool ClearFieldValues(CustomField field)
    {
        var cleared = false;
        foreach (var currentValue in field.Values.Where(it => !it.IsDefault && it.HasCurrentValue()).ToArray())
        {
            // File values keep their previous file in OldFileData when their FileData is removed.
            // Other values simply have Value set to null.
            if (field.TypeAttributeModel.Attribute.IsFile)
            {
                currentValue.IsDeleted = true;
                currentValue.OldFileData = currentValue.FileData;
                currentValue.FileData = null;
            }
            else
            {
                currentValue.Value = null;
                currentValue.IsDeleted = true;
            }

            cleared = true;
        }

        return cleared;
    }

    /// <summary>
    /// A field is writable when it has an attribute and either the attribute has no
    /// UpdatePermissionId or the user CanUpdate it. Attributes without a permission id are open to
    /// anyone who may update the device.
    /// </summary>
    private static bool CanWriteField(CustomField field, out string reason)
    {
        reason = null;
        if (field.TypeAttributeModel.Attribute == null)
        {
            reason = "missing attribute";
            return false;
        }

        if (field.TypeAttributeModel.Attribute.UpdatePermissionId != null && !field.TypeAttributeModel.CanUpdate)
        {
            reason = "user lacks field update permission";
            return false;
        }

        return true;
    }

    private static bool IsTorqueStorageField(string? fieldName)
    {
        return TorqueManagementConfiguration.IsTorqueWrenchRawDataField(fieldName) ||
               TorqueManagementConfiguration.IsTorqueWrenchSerialNumberField(fieldName) ||
               TorqueManagementConfiguration.IsRecordedTorqueValueField(fieldName) ||
               TorqueManagementConfiguration.IsTorqueReportField(fieldName);
    }

    /// <summary>
    /// Puts the field into GroupTypeMap if no group lists it yet. The field is removed from
    /// ExcludedFields and appended to the first group, or to a new group that is added to Groups.
    /// The arrays are replaced rather than changed in place.
    /// </summary>
    private static void EnsureInGroupTypeMap(EntityCustomFieldsModel model, CustomField field)
    {
        var mappedFields = model.GroupTypeMap.SelectMany(it => it.Value);
        if (mappedFields.Contains(field))
        {
            return;
        }

        model.ExcludedFields?.Remove(field);
        // When the model has no groups, a new empty group is created to hold the field.
        var targetGroup = model.Groups?.FirstOrDefault() ?? new CustomFieldGroup();
        if (model.GroupTypeMap.TryGetValue(targetGroup, out var fields))
        {
            if (!fields.Contains(field))
            {
                model.GroupTypeMap[targetGroup] = [.. fields, field];
            }
        }
        else
        {
            model.GroupTypeMap[targetGroup] = [field];
            model.Groups ??= [];
            if (!model.Groups.Contains(targetGroup))
            {
                model.Groups = [.. model.Groups, targetGroup];
            }
        }
    }

    /// <summary>
    /// Null and blank units become the empty string, so records without a unit compare as one
    /// shared unit in the mixed-unit check.
    /// </summary>
    private static string NormalizeUnit(string? unit)
    {
        return string.IsNullOrWhiteSpace(unit) ? string.Empty : unit.Trim();
    }
}
