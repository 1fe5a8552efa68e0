/*
 * A reactive model for moving a device's asset through a transition, made of an optional uninstall
 * part and an install part, with a state reason, an expected release date, an effective time and
 * comments. Validation runs through a validator bound to a database context, and failures go to
 * this model and to its two sub-models. StartChangeMonitoring is meant to run once the sub-models
 * are set. It tracks this model's own fields and starts monitoring on each sub-model, and any
 * change flips a toggle the UI can observe. FinalizeData drops the uninstall part when it was
 * optional and not chosen, so the Get methods then return only what will be applied.
 */
using System.Globalization;
using System.Reactive.Disposables;
using FluentValidation.Results;
using ValidationResult = FluentValidation.Results.ValidationResult;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models.Validators;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

public sealed partial class DeviceAssetTransitionModel : BaseAssetModel, IValidationResultProcessor
{
    /// <summary>
    /// Tracks only this model's own fields; IsModified adds the sub-models and custom fields on top
    /// of it.
    /// </summary>
    private readonly ChangeMonitor changeMonitor = new();
    /// <summary>
    /// Guards StartChangeMonitoring against subscribing twice; the disposable it registers sets
    /// this back to false.
    /// </summary>
    private bool isChangeMonitoring;

    [Reactive] private Asset asset;
    [Reactive] private bool isUninstallOptional;
    [Reactive] private bool isUninstallSelected;
    [Reactive] private bool isUninstallVisible;
    [Reactive] private StateReason targetStateReason;
    [Reactive] private string targetStateReasonError;
    [Reactive] private DateTime? expectedReleaseDate;
    [Reactive] private string expectedReleaseDateError;
    [Reactive] private DateTime effectiveTime;
    [property: SafeHtml] [Reactive] private string comments;
    /// <summary>
    /// Holds the messages from the last ValidateModelAsync and starts empty, so Any() is safe
    /// before any validation.
    /// </summary>
    [Reactive] private IEnumerable<string> errorMessages = [];
    /// <summary>
    /// The value itself means nothing: each flip raises a property change that the UI can react to.
    /// </summary>
    [Reactive] private bool refreshUiToggle;

    /// <summary>
    /// Constructor to set default values.
    /// </summary>
    public DeviceAssetTransitionModel()
    {
        // Seconds and smaller parts are dropped, so 14:37:52.8 becomes 14:37:00, matching the
        // seconds-ignoring comparer used when tracking EffectiveTime.
        DateTime effectiveTime = DateTime.Now;
        EffectiveTime = new DateTime(
            effectiveTime.Year,
            effectiveTime.Month,
            effectiveTime.Day,
            effectiveTime.Hour,
            effectiveTime.Minute,
            0);
    }

    /// <summary>
    /// A null sub-model counts as unmodified, because a null compared with true gives false.
    /// </summary>
    public bool IsModified =>
        changeMonitor.HasChanges
        || UnInstallModel?.IsModified == true
        || InstallModel?.IsModified == true
        || CustomFieldsModel is { HasChanges: true };

    public Device Device { get; init; }

    public string TransitionStatusDependencyMessage { get; init; }

    public DeviceMachineTransition Transition { get; init; }

    public bool IsExpectedReleaseDateVisible { get; set; }

    public bool IsExpectedReleaseDateRequired { get; init; }

    /// <summary>
    /// The model for the uninstalling portion of a device asset transition.
    /// </summary>
    [SafeHtml]
    public AssetUnInstallModel UnInstallModel { get; set; }

    /// <summary>
    /// The model for the installing portion of a device asset transition.
    /// </summary>
    [SafeHtml]
    public AssetInstallModel InstallModel { get; init; }

    public IEnumerable<StateReason> TargetStateReasons { get; init; } = [];

    /// <summary>
    /// Indicates whether this device martch state transition requires a state reason.
    /// </summary>
    public bool IsStateReasonRequired { get; init; }

    /// <summary>
    /// Gets the <see cref="Location"/> set for the uninstalling portion of this device asset transition.
    /// </summary>
    /// <returns></returns>
    public Location SelectedLocation => UnInstallModel?.Location;

    /// <summary>
    /// Gets the <see cref="AssetMachineTransition"/> set for the uninstalling portion of this device asset transition.
    /// </summary>
    /// <returns></returns>
    public AssetMachineTransition SelectedTransition => UnInstallModel?.Transition;

    /// <summary>
    /// Gets the <see cref="AssetConditionCode"/> set for the uninstalling portion of this device asset transition.
    /// </summary>
    /// <returns></returns>
    public AssetConditionCode SelectedConditionCode => UnInstallModel?.ConditionCode;

    public string DeviceName => Device?.ResolveName ?? AppResources.NotAvailable;

    public string TransitionName => Transition?.Name ?? AppResources.NotAvailable;

    public string InformationSectionHeaderText => (Transition?.Target?.Name ?? AppResources.Update) + " " + AppResources.Information;

    public string TargetStateReasonName => TargetStateReason?.Name ?? AppResources.NotSelected;

    public bool TransitionHasStateReasons => TargetStateReasons.Any();

    /// <summary>
    /// A required date can be changed but never cleared.
    /// </summary>
    public bool CanDeleteExpectedReleaseDate => ExpectedReleaseDate.HasValue && !IsExpectedReleaseDateRequired;

    public string ExpectedReleaseDateName => IsExpectedReleaseDateRequired
        ? AppResources.ExpectedReleaseDateRequired
        : AppResources.ExpectedReleaseDate;

    /// <summary>
    /// Invariant culture keeps the two-digit month/day/year output the same in every locale.
    /// </summary>
    public string ExpectedReleaseDateText => ExpectedReleaseDate?.ToString("MM/dd/yy", CultureInfo.InvariantCulture) ?? AppResources.NotSet;

    /// <summary>
    /// Gives empty rather than NotSet, so only the date text shows the unset state.
    /// </summary>
    public string ExpectedReleaseDateTimeText => ExpectedReleaseDate?.ToString("hh:mm tt", CultureInfo.InvariantCulture) ?? string.Empty;

    public string EffectiveTimeDateText => EffectiveTime.ToString("MM/dd/yy", CultureInfo.InvariantCulture);

    public string EffectiveTimeTimeText => EffectiveTime.ToString("hh:mm tt", CultureInfo.InvariantCulture);

    public override void Dispose()
    {
        // The sub-models are disposed along with this model because it holds them.
        UnInstallModel?.Dispose();
        InstallModel?.Dispose();
        base.Dispose();
    }

    public async Task<IEnumerable<string>> ValidateModelAsync(DbContext dc, CancellationToken ct = default)
    {
        // A new validator is built on each call, bound to the context passed in.
        ValidationResult result =
            await new DeviceAssetTransitionModelValidator(dc).ValidateAsync(this, ct);
        result.SetErrors(this);

        // A valid result clears the messages; ToArray fixes the list as it stood at this moment.
        ErrorMessages = result.IsValid ? [] : result.GetValidationErrors().ToArray();

        if (ErrorMessages.Any())
        {
            // A refresh flagged with errors happens only on failure; a valid result does not flip
            // the toggle here.
            SetNeedsUiRefresh(true);
        }

        return ErrorMessages;
    }

    /// <summary>
    /// Determines whether the selected transition target state disposes the associated asset with an active warranty.
    /// </summary>
    /// <param name="dc"></param>
    /// <param name="ct"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException"></exception>
#pragma warning disable CA1822
    public async Task<bool> IsDisposingWithActiveWarrantyAsync(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        bool isDisposingWithActiveWarranty = false;

        // The uninstall side is checked first, and the install side only when it gave false, so
        // the first true wins and at most two lookups run.
        if (UnInstallModel?.Transition?.Target is not null)
        {
            isDisposingWithActiveWarranty = await IsDisposingWithActiveWarrantyAsync(
                dc, UnInstallModel.Asset.Id, UnInstallModel.Transition.Target.Id, ct);
        }

        // If the uninstallation dispositions the asset to be discarded, halt and continue.
        if (!isDisposingWithActiveWarranty)
        {
            if (InstallModel?.Transition?.Target is not null)
            {
                isDisposingWithActiveWarranty = await IsDisposingWithActiveWarrantyAsync(
                    dc, InstallModel.Asset.Id, InstallModel.Transition.Target.Id, ct);
            }
        }

        return isDisposingWithActiveWarranty;
    }
#pragma warning restore CA1822

    public void ProcessValidationErrors(ValidationResult result)
    {
        ArgumentNullException.ThrowIfNull(result);

        // Each sub-model gets the result with a prefix that matches its property name on this
        // model.
        if (InstallModel is not null)
        {
            result.SetErrors(InstallModel, "InstallModel.");
        }

        if (UnInstallModel is not null)
        {
            result.SetErrors(UnInstallModel, "UnInstallModel.");
        }

        foreach (var validationFailure in result.Errors)
        {
            // A date conflict belongs to neither sub-model alone, so the same message is shown on
            // both time fields.
            if (validationFailure.PropertyName == "AssetModelsDateConflict")
            {
                if (InstallModel is not null)
                {
                    InstallModel.InstallTimeError = validationFailure.ErrorMessage;
                }

                if (UnInstallModel is not null)
                {
                    UnInstallModel.UnInstallTimeError = validationFailure.ErrorMessage;
                }
            }
        }
    }


    /// <summary>
    /// Gets the <see cref="AssetUninstallation"/> set for the uninstalling portion of this device asset transition.
    /// </summary>
    /// <returns></returns>
    public AssetUninstallation GetAssetUninstallation() => UnInstallModel?.ToAssetUninstallation();

    /// <summary>
    /// Gets the <see cref="AssetInstallation"/> set for the installing portion of this device asset transition.
    /// </summary>
    /// <returns></returns>
    public AssetInstallation GetAssetInstallation() => InstallModel?.ToAssetInstallation();

    public void ResetErrorMessages()
    {
        // Only this model's own messages are cleared; sub-model errors are left as they are.
        TargetStateReasonError = null;
        ExpectedReleaseDateError = null;
        ErrorMessages = [];
    }

    public void StartChangeMonitoring()
    {
        if (isChangeMonitoring) return;

        // The four tracked properties are registered between BeginTransaction and EndTransaction.
        changeMonitor.BeginTransaction();

        // Reasons compare by Id, so replacing a reason with another instance of the same reason is
        // not a change.
        changeMonitor
            .TrackProperty(this, m => m.TargetStateReason, EqualityComparers.IdComparer)
            .DisposeWith(Disposables);

        changeMonitor
            .TrackProperty(
                this,
                m => m.ExpectedReleaseDate,
                EqualityComparers.DateTimeExceptSecondsNullable)
            .DisposeWith(Disposables);

        // Null and empty comments count as equal, so clearing an empty box is not a change.
        changeMonitor
            .TrackProperty(
                this,
                m => m.Comments,
                EqualityComparers.StringNullEqualsEmpty,
                false)
            .DisposeWith(Disposables);

        changeMonitor
            .TrackProperty(
                this,
                m => m.EffectiveTime,
                EqualityComparers.DateTimeExceptSeconds)
            .DisposeWith(Disposables);

        changeMonitor.EndTransaction();

        // Changes to tracked fields refresh the UI with hasErrors false, through the parameterless
        // overload.
        changeMonitor.OnChange += SetNeedsUiRefresh;

        if (UnInstallModel is not null)
        {
            // Each sub-model starts its own monitoring, and its changes also trigger this model's
            // refresh.
            UnInstallModel.StartChangeMonitoring();
            UnInstallModel.ChangeMonitor.OnChange += SetNeedsUiRefresh;
        }

        if (InstallModel is not null)
        {
            InstallModel.StartChangeMonitoring();
            InstallModel.ChangeMonitor.OnChange += SetNeedsUiRefresh;
        }

        // Set only after all subscriptions are made.
        isChangeMonitoring = true;

        // Added to Disposables, so disposing removes the sub-model handlers, resets every monitor
        // and lets StartChangeMonitoring run again.
        Disposable
            .Create(() =>
            {
                if (UnInstallModel is not null)
                {
                    UnInstallModel.ChangeMonitor.OnChange -= SetNeedsUiRefresh;
                    UnInstallModel.ChangeMonitor.Reset();
                }

                if (InstallModel is not null)
                {
                    InstallModel.ChangeMonitor.OnChange -= SetNeedsUiRefresh;
                    InstallModel.ChangeMonitor.Reset();
                }

                changeMonitor.Reset();

                isChangeMonitoring = false;
            })
            .DisposeWith(Disposables);
    }

    public void FinalizeData()
    {
        // An optional uninstall that the user did not select is dropped, so GetAssetUninstallation
        // and the Selected properties then give null.
        if (UnInstallModel is not null && IsUninstallOptional && !IsUninstallSelected)
        {
            UnInstallModel = null;
        }
    }

    public void SetNeedsUiRefresh() => SetNeedsUiRefresh(false);

    public void SetNeedsUiRefresh(bool hasErrors)
    {
        // Records whether this refresh comes from validation errors before the toggle flips.
        HasNewErrors = hasErrors;
        RefreshUiToggle = !RefreshUiToggle;
    }

    public void SetIsUninstallSelected(bool selected)
    {
        IsUninstallSelected = selected;
        // Visible when an uninstall part exists and is either required, or optional and selected;
        // optional with selected false stays hidden.
        IsUninstallVisible = UnInstallModel is not null
            && (!IsUninstallOptional
                || IsUninstallOptional && IsUninstallSelected);

        // Both flags have changed, so the UI is told to refresh without errors.
        SetNeedsUiRefresh();
    }
}
