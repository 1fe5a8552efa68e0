/*
 * Backs the screen that installs an asset on a device, holding the chosen asset, transition and
 * install time with display names and error properties. SetAsset, RemoveAsset and SetTransition
 * store a value with its text and trigger a UI refresh straight away. StartChangeMonitoring tracks
 * the names and the time so IsModified can report edits. ValidateModel fills ErrorMessages and
 * flags new errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models.Validators;
using LordaLin.Imms.Utilities;
using ReactiveUI.SourceGenerators;
// ReSharper disable ArrangeThisQualifier

namespace LordaLin.Imms.Models;

public sealed partial class DeviceAssetSelectModel : BaseAssetModel
{
    public bool IsModified
    {
        get
        {
            // Custom field changes count only while monitoring is active.
            if (ChangeMonitor.HasChanges)
                return true;
            return isChangeMonitoring && CustomFieldsModel is { HasChanges: true };
        }
    }
    
    private bool isChangeMonitoring;
    public void StartChangeMonitoring()
    {
        // Repeated calls return early, so the properties are tracked and the handler attached only
        // once per monitoring session.
        if (isChangeMonitoring)
            return;

        ChangeMonitor.BeginTransaction(true);
        // AssetName is tracked rather than Asset. Setting a null asset therefore restores the
        // NotSelected text the model started with and registers no change.
        ChangeMonitor.TrackProperty(this, m => m.AssetName, EqualityComparers.StringNullEqualsEmpty)
            .DisposeWith(Disposables);
        ChangeMonitor.TrackProperty(this, m => m.TransitionName, EqualityComparers.StringNullEqualsEmpty)
            .DisposeWith(Disposables);
        // Install times are compared with seconds ignored.
        ChangeMonitor.TrackProperty(this, m => m.InstallTime, EqualityComparers.DateTimeExceptSecondsNullable)
            .DisposeWith(Disposables);
        ChangeMonitor.EndTransaction(true);
        ChangeMonitor.OnChange += SetNeedsUiRefresh;
        isChangeMonitoring = true;

        // The cleanup is registered with Disposables. It undoes the subscription and the tracking
        // and clears the flag, so monitoring can restart.
        Disposable.Create(() =>
        {
            ChangeMonitor.OnChange -= SetNeedsUiRefresh;
            ChangeMonitor.Reset();
            isChangeMonitoring = false;
        }).DisposeWith(Disposables);
    }

    /// <summary>
    /// The linked asset. Only set if it is an existing asset and not a new one, in which case it is null.
    /// </summary>
    public Asset? Asset { get; private set; }

    /// <summary>
    /// The formatted date string for the install time.
    /// </summary>
    public string InstallTimeString => InstallTime.HasValue 
        ? InstallTime.Value.ToString("MM/dd/yy HH:mm")
        : AppResources.NotSet;
    
    /// <summary>
    /// Sets the asset.
    /// </summary>
    public void SetAsset(Asset? asset)
    {
        Asset = asset;
        AssetName = asset?.Name ?? AppResources.NotSelected;
        // Every selection refresh passes false, so picking an asset clears HasNewErrors.
        SetNeedsUiRefresh();
    }

    /// <summary>
    /// Removes the asset. Equivalent to <see cref="SetAsset"/> with null.
    /// </summary>
    public void RemoveAsset()
    {
        Asset = null;
        AssetName = AppResources.NotSelected;
        SetNeedsUiRefresh();
    }

    /// <summary>
    /// Sets the transition.
    /// </summary>
    public void SetTransition(AssetMachineTransition? transition)
    {
        Transition = transition;
        TransitionName = transition?.Name ?? AppResources.NotSelected;
        SetNeedsUiRefresh();
    }

    /// <summary>
    /// The validation error messages.
    /// </summary>
    [Reactive]
    private IEnumerable<string> errorMessages = Array.Empty<string>();
    [Reactive]
    private bool refreshUiToggle;
    [Reactive]
    private string assetName = AppResources.NotSelected;
    [Reactive]
    private AssetMachineTransition? transition;
    [Reactive]
    private string transitionName = AppResources.NotSelected;
    /// <summary>
    /// Defaults to the moment the model is created, so InstallTimeString shows a time before the
    /// user picks one.
    /// </summary>
    [Reactive]
    private DateTime? installTime = DateTime.Now;
    [Reactive]
    private string? assetError;
    [Reactive]
    private string? transitionError;
    [Reactive]
    private string? installTimeError;

    public void ResetErrors()
    {
        AssetError = null;
        TransitionError = null;
        InstallTimeError = null;
    }

    public IEnumerable<string> ValidateModel()
    {
        var validator = new DeviceSelectAssetModelValidator();
        var result = validator.Validate(this);
        // A valid result yields an empty sequence, so callers can treat an empty return as
        // success.
        ErrorMessages = result.IsValid 
            ? Array.Empty<string>() 
            : result.GetValidationErrors();
        
        // The list is materialised once, so the count check and the returned value agree.
        var errorList = ErrorMessages.ToList();
        if (errorList.Count > 0)
        {
            // Force the UI to refresh
            SetNeedsUiRefresh(true);
        }
        
        return errorList;
    }

    private void SetNeedsUiRefresh()
    {
        SetNeedsUiRefresh(false);
    }
    
    /// <summary>
    /// Flipping RefreshUiToggle always changes its value, which makes views bound to it redraw.
    /// hasErrors is true only when a validation has found errors.
    /// </summary>
    private void SetNeedsUiRefresh(bool hasErrors)
    {
        HasNewErrors = hasErrors;
        RefreshUiToggle = !RefreshUiToggle;
    }
}
