/*
 * Holds the editable state of a device update (comment, effective time, backdating flag, custom
 * fields and attached files) and tells the UI when it must redraw. Activate sets up conditional
 * custom-field tracking. StartChangeMonitoring registers the comment and the file collection with
 * ChangeMonitor and subscribes to its OnChange event. Each method is guarded by a flag. Each
 * registers a disposable in Disposables that clears its flag, so once those disposables run, the
 * setup can happen again. ValidateModelAsync clears earlier errors, runs
 * DeviceUpdateModelValidator against the database context and copies its errors onto the model.
 */
using System.Reactive.Disposables;
using DynamicData;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models.Validators;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

public sealed partial class DeviceUpdateModel : UpdateModel, IHasEntityCustomFieldsModel
{
    private bool isActivated;

    private bool isChangeMonitoring;
    
    public long DeviceId { get; init; }

    public string TypeName { get; init; } = string.Empty;

    public long? TransitionId { get; init; }

    public long? AssetId { get; init; }

    public long? ScopeSrId { get; set; }

    public string? TransitionDescription { get; init; }

    public string? TransitionStatusDependencyMessage { get; init; }

    [Reactive]
    [SafeHtml]
    public partial string? Comment { get; set; }

    [Reactive]
    public partial DateTime? EffectiveTime { get; set; }

    [Reactive]
    public partial string? EffectiveTimeError { get; set; }

    [Reactive]
    public partial bool IsBackdatingEnabled { get; set; }
    
    [Reactive]
    public partial bool RefreshUiToggle { get; set; }

    public EntityCustomFieldsModel? CustomFieldsModel { get; set; }

    public DeviceAssetTransitionModel? DeviceAssetTransitionModel { get; init; }

    public WorkFormData_DTO? WorkFormData { get; set; }

    /// <summary>
    /// True when ChangeMonitor holds changes or the custom fields report changes; a null
    /// CustomFieldsModel adds nothing to the result.
    /// </summary>
    public bool IsModified => ChangeMonitor.HasChanges || CustomFieldsModel?.HasChanges == true;

    /// <summary>
    /// The '/' in this custom format is the current culture's date separator, so a date of 7 March
    /// 2024 shows as "03/07/24" under a culture that uses '/'.
    /// </summary>
    public string EffectiveTimeDateString => EffectiveTime != null ? EffectiveTime.Value.ToString("MM/dd/yy") : AppResources.NotSet;
    
    /// <summary>
    /// "hh" is the 12-hour clock, so 14:05 shows as "02:05 PM"; an unset time gives an empty string
    /// instead of the NotSet text used for the date.
    /// </summary>
    public string EffectiveTimeTimeString => EffectiveTime != null ? EffectiveTime.Value.ToString("hh:mm tt") : string.Empty;


    /// <summary>
    /// base.Activate runs on every call, before the guard, while the tracking below is set up only
    /// once per activation; CustomFieldsModel must be assigned by now because the null-forgiving
    /// access would throw otherwise.
    /// </summary>
    public override void Activate()
    {
        base.Activate();
        
        if (isActivated)
        {
            return;
        }
        
        CustomFieldsModel!.TrackConditionalFields().DisposeWith(Disposables);
        
        isActivated = true;
        // Clearing the flag through Disposables lets a later Activate set up tracking again after
        // those disposables have been disposed.
        Disposable.Create(this, static d => d.isActivated = false)
            .DisposeWith(Disposables);
    }


    public void StartChangeMonitoring()
    {
        if (isChangeMonitoring)
        {
            return;
        }
        
        ChangeMonitor.BeginTransaction();
        ChangeMonitor.TrackProperty(this, it => it.Comment, EqualityComparers.StringNullEqualsEmpty)
            .DisposeWith(Disposables);
        
        ChangeMonitor.TrackCollection(Files)
            .DisposeWith(Disposables);
        ChangeMonitor.EndTransaction();

        // The handler is attached only after the tracking registrations are in place; each change
        // then flips RefreshUiToggle with HasNewErrors set to false.
        ChangeMonitor.OnChange += SetNeedsUiRefresh;
        
        isChangeMonitoring = true;
        // Teardown detaches the same handler, resets the monitor and clears the flag, so
        // StartChangeMonitoring can be called again afterwards.
        Disposable.Create(this, static d =>
        {
            d.ChangeMonitor.OnChange -= d.SetNeedsUiRefresh;
            
            d.ChangeMonitor.Reset();
            d.isChangeMonitoring = false;
        })
        .DisposeWith(Disposables);
    }

    public void FinalizeData()
    {
        CustomFieldsModel?.FinalizeData();
    }

    public async Task<IEnumerable<string>> ValidateModelAsync(DbContext dc, CancellationToken ct = default)
    {
        ResetErrors();
        var validationResult = await new DeviceUpdateModelValidator(dc).ValidateAsync(this, ct);
        
        validationResult.SetErrors(this);
        
        // The items are copied before Clear, and the same files are then re-added, so observers of
        // Files receive a clear followed by an add.
        if(FileErrors.Any())
        {
            var validFiles = Files.ToList();
            
            Files.Clear();
            Files.AddRange(validFiles);
        }
        
        // A valid result returns an empty collection rather than null.
        return validationResult.IsValid ? [] : validationResult.GetValidationErrors();
    }

    
    public void SetNeedsUiRefresh()
    {
        SetNeedsUiRefresh(false);
    }

    public void SetNeedsUiRefresh(bool hasErrors)
    {
        HasNewErrors = hasErrors;
        // Only the flip matters, not the resulting value: every call changes the property and so
        // raises its notification.
        RefreshUiToggle = !RefreshUiToggle;
    }
    
    /// <summary>
    /// Only these two error slots are reset here; every other error comes from the SetErrors call
    /// after validation.
    /// </summary>
    private void ResetErrors()
    {
        EffectiveTimeError = null;
        FileErrors.Clear();
    }
}
