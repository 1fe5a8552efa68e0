/*
 * Turns a device task's torque settings, the wrench connection snapshot and UI state supplied by
 * the caller into one presentation record that says which wrench controls to show, enable and
 * label. Create tests its gates in a fixed order: torque feature off, task completed, task not
 * incomplete, provider unavailable, wrench not connected. Only when every gate passes does it
 * build the connected view. Private helpers format the expected torque, the last torque reading
 * and the device name from resource format strings and the torque quantizer. FormatLastTorque and
 * FormatCapturedTorque are public and can be called apart from Create.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

internal static class DeviceTaskWrenchPresentationFactory
{
    /// <summary>
    /// Completed is tested before IsIncomplete, so a completed task gets its own Completed state
    /// rather than falling through to None.
    /// </summary>
    public static BteTaskDetailsPresentation Create(
        DeviceTaskDetailsModel detailsModel,
        bool isProviderAvailable,
        SnapOnWrenchTaskConnectionSnapshot? snapshot,
        BtePresetPresenceState presenceState = BtePresetPresenceState.None,
        string? presenceText = null,
        BtePushButtonMode pushButtonMode = BtePushButtonMode.Push,
        string? pushButtonTitle = null,
        string? capturedTorqueText = null,
        bool areCommandsSuspended = false,
        BteLastTorqueEvaluation? lastTorque = null,
        SnapOnManualExpectedTorque? manualExpectedTorque = null)
    {
        // Comparing to true makes a null TorqueManagementDetails act like a disabled flag, and
        // both give None.
        if (detailsModel.TorqueManagementDetails?.IsBteTorqueEnabled != true)
            return BteTaskDetailsPresentation.None;

        if (detailsModel.Status is Client.TaskStatus.Completed)
            return new BteTaskDetailsPresentation(
                BteTaskDetailsPresentationState.Completed,
                SuppressGenericActions: false,
                ShowConnection: false,
                ConnectionName: null,
                ShowConnect: false,
                IsConnectEnabled: false,
                ShowPush: false,
                IsPushEnabled: false,
                ShowComplete: false,
                IsCompleteEnabled: false,
                PushButtonTitle: null,
                PushButtonMode: BtePushButtonMode.Push,
                PresenceText: null,
                PresenceState: BtePresetPresenceState.None,
                CapturedTorqueText: null,
                AreCommandsSuspended: false,
                IsClearCapturedTorqueEnabled: false,
                LastTorqueText: null,
                LastTorqueStatus: BteLastTorqueStatus.None,
                LastTorqueValueText: null,
                ManualExpectedTorqueText: null,
                CanEditManualExpectedTorque: false);

        // A status that is neither Completed nor incomplete shows no wrench section at all.
        if (!detailsModel.Status.IsIncomplete())
            return BteTaskDetailsPresentation.None;

        if (!isProviderAvailable)
            return new BteTaskDetailsPresentation(
                BteTaskDetailsPresentationState.Unavailable,
                SuppressGenericActions: false,
                ShowConnection: false,
                ConnectionName: null,
                ShowConnect: false,
                IsConnectEnabled: false,
                ShowPush: false,
                IsPushEnabled: false,
                ShowComplete: false,
                IsCompleteEnabled: false,
                PushButtonTitle: null,
                PushButtonMode: BtePushButtonMode.Push,
                PresenceText: null,
                PresenceState: BtePresetPresenceState.None,
                CapturedTorqueText: null,
                AreCommandsSuspended: false,
                IsClearCapturedTorqueEnabled: false,
                LastTorqueText: null,
                LastTorqueStatus: BteLastTorqueStatus.None,
                LastTorqueValueText: null,
                ManualExpectedTorqueText: null,
                CanEditManualExpectedTorque: false);

        // TorqueManagementDetails is known non-null here, because the first gate returned for
        // null.
        var expectedTorqueSelection = SnapOnExpectedTorqueSelector.Select(
            detailsModel.TorqueManagementDetails.ExpectedTorqueEntries);
        bool isExpectedTorqueAbsent = expectedTorqueSelection.Kind is SnapOnExpectedTorqueSelectionKind.Absent;
        // This is computed before the connection check so that the disconnected and connected
        // views show the same expected torque text.
        string? expectedTorqueText = FormatManualExpectedTorque(manualExpectedTorque, isExpectedTorqueAbsent);
        // A null snapshot also fails this comparison and gives the Disconnected view. There,
        // Connect and Complete stay enabled, Push is shown but disabled, and the expected torque
        // cannot be edited.
        if (snapshot?.State != SnapOnWrenchTaskConnectionState.Connected)
        {
            return new BteTaskDetailsPresentation(
                BteTaskDetailsPresentationState.Disconnected,
                SuppressGenericActions: true,
                ShowConnection: true,
                ConnectionName: AppResources.NotConnected,
                ShowConnect: true,
                IsConnectEnabled: true,
                ShowPush: true,
                IsPushEnabled: false,
                ShowComplete: true,
                IsCompleteEnabled: true,
                PushButtonTitle: null,
                PushButtonMode: BtePushButtonMode.Push,
                PresenceText: null,
                PresenceState: BtePresetPresenceState.None,
                CapturedTorqueText: capturedTorqueText,
                AreCommandsSuspended: false,
                IsClearCapturedTorqueEnabled: !string.IsNullOrWhiteSpace(capturedTorqueText),
                LastTorqueText: FormatLastTorque(lastTorque),
                LastTorqueStatus: lastTorque?.Status ?? BteLastTorqueStatus.None,
                LastTorqueValueText: FormatLastTorqueValue(lastTorque),
                ManualExpectedTorqueText: expectedTorqueText,
                CanEditManualExpectedTorque: false);
        }

        // A None state from the caller is shown as Checking while connected, and its text falls
        // back to the checking message the same way.
        var resolvedPresenceState = presenceState is BtePresetPresenceState.None
            ? BtePresetPresenceState.Checking
            : presenceState;

        string statusText = string.IsNullOrWhiteSpace(presenceText)
            ? AppResources.BtePresetPresenceChecking
            : presenceText;
        // snapshot is non-null here, because a null snapshot failed the Connected test above.
        string connectedText = GetConnectedDeviceDisplayName(snapshot.Device);
        string wrenchText = areCommandsSuspended
            ? string.Format(AppResources.BteWrenchNotRespondingFormat, connectedText)
            : connectedText;
        // A supplied manual torque is always editable, unless commands are suspended. Without one,
        // the task must allow edits and have an expected torque. Example: manual null, editable
        // true, selection Absent gives false; the same with selection present and not suspended
        // gives true.
        bool canEditExpectedTorque = (manualExpectedTorque is not null || (detailsModel.TorqueManagementDetails.IsExpectedTorqueEditable && !isExpectedTorqueAbsent))
                                     && !areCommandsSuspended;

        return new BteTaskDetailsPresentation(
            BteTaskDetailsPresentationState.Connected,
            SuppressGenericActions: true,
            ShowConnection: true,
            ConnectionName: wrenchText,
            ShowConnect: true,
            IsConnectEnabled: true,
            ShowPush: true,
            IsPushEnabled: !areCommandsSuspended,
            ShowComplete: true,
            IsCompleteEnabled: true,
            PushButtonTitle: pushButtonTitle ?? AppResources.PushToWrench,
            PushButtonMode: pushButtonMode,
            PresenceText: statusText,
            PresenceState: resolvedPresenceState,
            CapturedTorqueText: capturedTorqueText,
            AreCommandsSuspended: areCommandsSuspended,
            IsClearCapturedTorqueEnabled: !string.IsNullOrWhiteSpace(capturedTorqueText),
            LastTorqueText: FormatLastTorque(lastTorque),
            LastTorqueStatus: lastTorque?.Status ?? BteLastTorqueStatus.None,
            LastTorqueValueText: FormatLastTorqueValue(lastTorque),
            ManualExpectedTorqueText: expectedTorqueText,
            CanEditManualExpectedTorque: canEditExpectedTorque);
    }

    /// <summary>
    /// The label format depends on the task's own expected torque. When it is absent, the value is
    /// shown with the manual format, otherwise with the expected format.
    /// </summary>
    private static string? FormatManualExpectedTorque(SnapOnManualExpectedTorque? manualExpectedTorque, bool isExpectedTorqueAbsent)
    {
        return manualExpectedTorque is null ? null :
            string.Format(
                isExpectedTorqueAbsent
                    ? AppResources.BteManualExpectedTorqueValueFormat
                    : AppResources.BteExpectedTorqueValueFormat,
                SnapOnWrenchTorqueQuantizer.Format(manualExpectedTorque.Value),
                SnapOnTorqueUnitParser.ToDisplayString(manualExpectedTorque.Unit));
    }

    /// <summary>
    /// Trim drops leading or trailing spaces the format leaves, for example when UnitDisplay is
    /// empty.
    /// </summary>
    private static string? FormatLastTorqueValue(BteLastTorqueEvaluation? lastTorque)
    {
        return lastTorque is null ? null :
            string.Format(AppResources.BteLastTorqueWithoutStatusFormat, SnapOnWrenchTorqueQuantizer.Format(lastTorque.PeakTorque), lastTorque.UnitDisplay).Trim();
    }

    /// <summary>
    /// Under and Over rework share one status text. Any status not listed, such as None, falls back
    /// to the value-only text from FormatLastTorqueValue.
    /// </summary>
    public static string? FormatLastTorque(BteLastTorqueEvaluation? lastTorque)
    {
        if (lastTorque is null)
            return null;

        string torqueText = SnapOnWrenchTorqueQuantizer.Format(lastTorque.PeakTorque);
        string? statusText = lastTorque.Status switch
        {
            BteLastTorqueStatus.Accepted => AppResources.BteLastTorqueStatusAccepted,
            BteLastTorqueStatus.AcceptedWithReview => AppResources.BteLastTorqueStatusAcceptedWithReview,
            BteLastTorqueStatus.ReworkRequiredUnder or BteLastTorqueStatus.ReworkRequiredOver => AppResources.BteLastTorqueStatusReworkRequired,
            BteLastTorqueStatus.Void => AppResources.BteLastTorqueStatusVoid,
            _ => null
        };

        return statusText is null
            ? FormatLastTorqueValue(lastTorque)
            : string.Format(AppResources.BteLastTorqueWithStatusFormat, torqueText, lastTorque.UnitDisplay, statusText);
    }

    /// <summary>
    /// The display name falls back from Name, to Address, to the numeric AddressLong, skipping
    /// blank strings.
    /// </summary>
    private static string GetConnectedDeviceDisplayName(SnapOnWrenchDevice? device)
    {
        if (device is null)
            return AppResources.NotConnected;

        if (!string.IsNullOrWhiteSpace(device.Name))
            return device.Name!;

        if (!string.IsNullOrWhiteSpace(device.Address))
            return device.Address!;

        return device.AddressLong.ToString();
    }

    /// <summary>
    /// An empty list gives null. The count in every message is all records, including those without
    /// a peak.
    /// </summary>
    public static string? FormatCapturedTorque(
        IReadOnlyList<SnapOnTorqueRecord> records)
    {
        if (records.Count == 0)
            return null;

        var validEntries = records.Where(it => it.PeakTorque.HasValue).ToList();
        // When no record has a peak, only the count is shown.
        if (validEntries.Count == 0)
            return records.Count == 1
                ? string.Format(AppResources.BteCapturedTorqueCountSingularFormat, records.Count)
                : string.Format(AppResources.BteCapturedTorqueCountPluralFormat, records.Count);

        // A blank unit becomes the empty string and counts as its own unit. So "Nm" plus a blank
        // unit is two units and gives count-only text. "Nm" and "nm" merge, because the comparison
        // ignores case.
        var units = validEntries
            .Select(it => string.IsNullOrWhiteSpace(it.TorqueUnit) ? string.Empty : it.TorqueUnit!.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        if (units.Count > 1)
            return records.Count == 1
                ? string.Format(AppResources.BteCapturedTorqueCountSingularFormat, records.Count)
                : string.Format(AppResources.BteCapturedTorqueCountPluralFormat, records.Count);

        // Example: peaks 10, 12 and null with units "Nm" and "nm". There is one unit, the peak is
        // 12, and the plural format gets count 3.
        string peakText = SnapOnWrenchTorqueQuantizer.Format(
            validEntries.Max(it => it.PeakTorque!.Value));
        // If the unit cannot be parsed, the first valid entry's raw unit is shown trimmed.
        string unitText = SnapOnTorqueUnitParser.TryParse(units[0], out var unit)
            ? SnapOnTorqueUnitParser.ToDisplayString(unit)
            : validEntries[0].TorqueUnit?.Trim() ?? string.Empty;

        return records.Count == 1
            ? string.Format(AppResources.BteCapturedTorquePeakSingularFormat, records.Count, peakText, unitText)
            : string.Format(AppResources.BteCapturedTorquePeakPluralFormat, records.Count, peakText, unitText);
    }
}
