/*
 * Backs the screen that removes an asset from a device, holding the chosen warehouse, transition,
 * condition code and uninstall time, each with a display name and an error property. The Set
 * methods store a selection together with its text. StartChangeMonitoring then tracks that text
 * and the time so IsModified can report edits. ValidateModel checks the whole model and fills the
 * error properties. Both edits and failed validation flip RefreshUiToggle so bound views redraw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models.Validators;
using LordaLin.Imms.Utilities;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

public partial class DeviceAssetRemoveModel : BaseAssetModel
{
    public DeviceAssetRemoveModel(Asset asset)
    {
        ArgumentNullException.ThrowIfNull(asset);

        Asset = asset;
    }

    public bool IsModified
    {
        get
        {
            // Custom field edits count only after monitoring has started; before that, the
            // ChangeMonitor alone decides.
            if (ChangeMonitor.HasChanges)
                return true;
            return isChangeMonitoring && CustomFieldsModel is { HasChanges: true };
        }
    }
    
    private bool isChangeMonitoring;
    public void StartChangeMonitoring()
    {
        // The guard stops a second call from tracking the same properties twice and attaching a
        // second OnChange handler.
        if (isChangeMonitoring)
            return;

        ChangeMonitor.BeginTransaction(true);
        // The display names are tracked rather than the entity references, and null equals empty,
        // so a change counts only when the shown text differs.
        ChangeMonitor.TrackProperty(this, m => m.WarehouseName, EqualityComparers.StringNullEqualsEmpty)
            .DisposeWith(Disposables);
        ChangeMonitor.TrackProperty(this, m => m.TransitionName, EqualityComparers.StringNullEqualsEmpty)
            .DisposeWith(Disposables);
        ChangeMonitor.TrackProperty(this, m => m.ConditionCodeName, EqualityComparers.StringNullEqualsEmpty)
            .DisposeWith(Disposables);
        // Times that differ only in seconds compare equal, in line with the minute-level display
        // format.
        ChangeMonitor.TrackProperty(this, m => m.UnInstallTime, EqualityComparers.DateTimeExceptSecondsNullable)
            .DisposeWith(Disposables);
        ChangeMonitor.EndTransaction(true);
        ChangeMonitor.OnChange += SetNeedsUiRefresh;
        isChangeMonitoring = true;

        // This runs when Disposables is disposed. It unhooks the handler, clears the tracked state
        // and drops the flag, so monitoring can be started again.
        Disposable.Create(() =>
        {
            ChangeMonitor.OnChange -= SetNeedsUiRefresh;
            ChangeMonitor.Reset();
            isChangeMonitoring = false;
        }).DisposeWith(Disposables);
    }

    public Asset Asset { get; }

    [Reactive]
    private Location? warehouse;
    [Reactive]
    private AssetMachineTransition? transition;
    [Reactive]
    private AssetConditionCode? conditionCode;
    [Reactive]
    private DateTime? unInstallTime = DateTime.Now;
    [Reactive]
    private bool refreshUiToggle;  
    [Reactive]
    private string warehouseName = AppResources.NotSelected;
    [Reactive]
    private string transitionName = AppResources.NotSelected;
    [Reactive]
    private string conditionCodeName = AppResources.NotSelected;
    
    public string UnInstallTimeString => UnInstallTime.HasValue 
        ? UnInstallTime.Value.ToString("MM/dd/yy HH:mm")
        : AppResources.NotSet;

    [Reactive]
    private IEnumerable<string> errorMessages = Array.Empty<string>();
    [Reactive]
    private string? warehouseError;
    [Reactive]
    private string? transitionError;
    [Reactive]
    private string? conditionCodeError;
    [Reactive]
    private string? unInstallTimeError;

    public void SetWarehouse(Location? location)
    {
        Warehouse = location;
        // Prefers the full path and falls back to the plain name. It shows NotSet when the
        // location or both of its names are null.
        WarehouseName = location?.FullPathName ?? location?.Name ?? AppResources.NotSet;
    }
    
    public void SetTransition(AssetMachineTransition transition)
    {
        Transition = transition;
        TransitionName = transition.Name ?? AppResources.NotSet;
    }
    
    public void SetConditionCode(AssetConditionCode? conditionCode)
    {
        ConditionCode = conditionCode;
        ConditionCodeName = conditionCode?.Name ?? AppResources.NotSet;
    }

    /// <summary>
    /// Resolve the title for the remove asset screen.
    /// </summary>
    public string ResolveTitle() => AppResources.RemoveAsset + ": " + Asset.Name;

    public void ResetErrors()
    {
        WarehouseError = null;
        TransitionError = null;
        ConditionCodeError = null;
        UnInstallTimeError = null;
    }

    public IEnumerable<string> ValidateModel()
    {
        var validator = new DeviceRemoveAssetModelValidator();
        var result = validator.Validate(this);
        result.SetErrors(this);
        
        ErrorMessages = result.IsValid 
            ? Array.Empty<string>() 
            : result.GetValidationErrors();
        
        // The sequence is materialised once, so the count check and the returned value agree.
        var errorList = ErrorMessages.ToArray();
        if (errorList.Length > 0)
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
    /// Flipping the toggle changes its value on every call, so views bound to it refresh even when
    /// nothing else changed. The parameterless overload, hooked to OnChange, records no new errors.
    /// </summary>
    private void SetNeedsUiRefresh(bool hasErrors)
    {
        HasNewErrors = hasErrors;
        RefreshUiToggle = !RefreshUiToggle;
    }
}
