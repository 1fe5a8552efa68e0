/*
 * A view model for a camera scanner screen. It keeps the chosen scanning mode, saves it in the
 * user session store under the key "CameraScannerMode", and reports scanner events to the
 * analytics manager. The constructor restores the saved mode. The view appearing or disappearing
 * turns ShouldStartScanning on or off. SelectMode and every Record method send their event through
 * AddAnalytics. The opened and canceled events are each reported at most once per instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class BarcodeScannerViewModel : BaseBarcodeScannerViewModel
{
    private readonly IHasUserSession hasUserSession;
    private readonly IAnalyticsManager analyticsManager;
    /// <summary>
    /// Flags read and written only with Interlocked.Exchange. 0 means the event has not yet been
    /// reported and 1 means it has. Nothing resets them to 0.
    /// </summary>
    private int cancellationRecorded;
    private int openedRecorded;

    /// <summary>is start scanning?</summary>
    [Reactive]
    public partial bool ShouldStartScanning { get; set; }

    [Reactive]
    public partial CameraScannerMode SelectedMode { get; set; }

    public BarcodeScannerViewModel(
        IViewModelNavigator navigator,
        IHasUserSession hasUserSession,
        IAnalyticsManager analyticsManager) : base(navigator)
    {
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));

        var storedMode = hasUserSession.UserSession.Store.Get(
            "CameraScannerMode",
            CameraScannerMode.Barcode);

        // A stored value that is not a defined member of the enum falls back to the enum's default
        // rather than the Barcode fallback used in the Get call.
        SelectedMode = Enum.IsDefined(storedMode)
            ? storedMode
            : default;
    }

    public void SelectMode(CameraScannerMode mode)
    {
        // Undefined modes and re-selecting the current mode return early, so neither the store nor
        // analytics is touched.
        if (!Enum.IsDefined(mode) || SelectedMode == mode)
        {
            return;
        }

        SelectedMode = mode;
        hasUserSession.UserSession.Store.Set(
            "CameraScannerMode",
            mode);
        AddAnalytics(
            "CameraScannerModeChanged",
            new Dictionary<string, string>
            {
                ["CameraScannerMode"] = mode.ToString(),
            });
    }

    public void RecordCompletion(
        CameraScannerSelection selection,
        TimeSpan elapsed)
    {
        ArgumentNullException.ThrowIfNull(selection);

        AddAnalytics(
            "CameraScannerCompleted",
            new Dictionary<string, string>
            {
                ["CameraScannerMode"] = SelectedMode.ToString(),
                ["CameraScannerCompletionMethod"] = selection.Method.ToString(),
                ["CameraScannerElapsedMilliseconds"] = Math.Max(
                    0,
                    elapsed.TotalMilliseconds)
                    .ToString("0", CultureInfo.InvariantCulture),
                ["CameraScannerVisibleCandidateCount"] = selection.VisibleCandidateCount
                    .ToString(CultureInfo.InvariantCulture),
                ["CameraScannerRowSelected"] = (
                    selection.TargetKind == CameraScannerTargetKind.TextRow)
                    .ToString(CultureInfo.InvariantCulture),
            });
    }

    public void RecordCancellation()
    {
        // Exchange sets the flag and returns its previous value. Only the first caller sees 0,
        // even when calls race, so later calls return without reporting.
        if (Interlocked.Exchange(ref cancellationRecorded, 1) != 0)
        {
            return;
        }

        AddAnalytics(
            "CameraScannerCanceled",
            new Dictionary<string, string>
            {
                ["CameraScannerMode"] = SelectedMode.ToString(),
            });
    }

    public void RecordOpened()
    {
        if (Interlocked.Exchange(ref openedRecorded, 1) != 0)
        {
            return;
        }

        AddAnalytics(
            "CameraScannerOpened",
            new Dictionary<string, string>
            {
                ["CameraScannerMode"] = SelectedMode.ToString(),
            });
    }

    public void RecordPermissionUnavailable()
    {
        AddAnalytics(
            "CameraScannerPermissionUnavailable",
            new Dictionary<string, string>
            {
                ["CameraScannerMode"] = SelectedMode.ToString(),
            });
    }

    public void RecordSetupFailure()
    {
        AddAnalytics(
            "CameraScannerSetupFailed",
            new Dictionary<string, string>
            {
                ["CameraScannerMode"] = SelectedMode.ToString(),
            });
    }

    protected override void OnViewAppearing(ViewStateFlags flags)
    {
        base.OnViewAppearing(flags);
        // The base handling runs first on appearing. On disappearing, the flag is cleared before
        // the base handling runs.
        ShouldStartScanning = true;
    }

    protected override void OnViewDisappearing(ViewStateFlags flags)
    {
        ShouldStartScanning = false;

        base.OnViewDisappearing(flags);
    }

    /// <summary>
    /// CallerMemberName supplies the calling method's name when the caller omits it. For example, a
    /// call from RecordOpened passes "RecordOpened".
    /// </summary>
    private void AddAnalytics(
        string eventName,
        IDictionary<string, string> properties,
        [CallerMemberName] string callingMethodName = "")
    {
        analyticsManager.Add(new AnalyticsEventData(
            typeof(BarcodeScannerViewModel),
            eventName,
            callingMethodName,
            properties));
    }
}
