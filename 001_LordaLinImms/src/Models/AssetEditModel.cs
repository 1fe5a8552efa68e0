/*
 * Holds the editable state of one asset form, for a new asset or a copy of an existing one.
 * Setters keep each selected entity in step with its display name. StartChangeMonitoring records a
 * baseline in a ChangeMonitor so IsModified can report edits. Reset turns the form into a fresh
 * create and restarts that tracking. Picking contracts narrows the custom fields taken from
 * CustomFieldsAllContractsModel, and ValidateModelAsync fills the error messages and asks the UI
 * to refresh.
 */
using System.Collections.Immutable;
using System.Reactive.Disposables;
using FluentValidation.Results;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models.Validators;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

public sealed partial class AssetEditModel : BaseAssetModel
{
    /// <summary>
    /// changeMonitor keeps the tracked baseline. changeMonitoring holds the active subscription
    /// set, so assigning or clearing it tears down the previous tracking. isChangeMonitoring stops
    /// tracking from being started twice.
    /// </summary>
    private readonly ChangeMonitor changeMonitor = new();
    private readonly SerialDisposable changeMonitoring = new();
    private bool isChangeMonitoring;

    [Reactive] [property: SafeHtml] private string? job;
    [Reactive] [property: SafeHtml] private string? costCode;
    [Reactive] [property: SafeHtml] private string? description;
    [Reactive] [property: SafeHtml] private string? purchaseOrder;
    [Reactive] [property: SafeHtml] private string? purchaseNotes;
    [Reactive] [property: SafeHtml] private string? tag;
    [Reactive] [property: SafeHtml] private string? serialNumber;

    /// <summary>
    /// contracts is the current selection; HasContractsChanged compares it with OriginalContracts.
    /// </summary>
    [Reactive] private IEnumerable<Contract> contracts = [];
    [Reactive] private IEnumerable<string> errorMessages = [];

    /// <summary>
    /// Display names start as NotSelected, but the setters below write NotSet when given null, so
    /// an untouched field and a cleared one show different text.
    /// </summary>
    [Reactive] private string? manufacturerName = AppResources.NotSelected;
    [Reactive] private string? assetModelName = AppResources.NotSelected;
    [Reactive] private string? ownerName = AppResources.NotSelected;
    [Reactive] private string? contractsNames = AppResources.NotSelected;
    [Reactive] private string? locationName = AppResources.NotSelected;
    [Reactive] private string? conditionCodeName = AppResources.NotSelected;
    [Reactive] private string? assignedToName = AppResources.NotSelected;

    [Reactive] private bool shouldCloneAsset;
    /// <summary>
    /// Both flags are flipped rather than set, so every request changes the value and raises a
    /// notification even when nothing else changed.
    /// </summary>
    [Reactive] private bool refreshUiForModelReset;
    [Reactive] private bool refreshUiToggle;
    [Reactive] private Organization manufacturer;
    [Reactive] private AssetModel assetModel;
    [Reactive] private AssetState status;
    [Reactive] private Organization owner;
    [Reactive] private Location location;
    [Reactive] private AssetConditionCode conditionCode;
    [Reactive] private DateTime? manufactured;
    [Reactive] private User assignedTo;
    [Reactive] private DateTime? purchaseDate;
    [Reactive] private DateTime? effectiveTime;
    [Reactive] private string effectiveTimeError;
    [Reactive] private bool isBackdatingEnabled;
    [Reactive] private string manufacturerError;
    [Reactive] private string modelError;
    [Reactive] private string contractsError;
    [Reactive] private string tagError;
    [Reactive] private string serialNumberError;
    [Reactive] private string ownerError;
    [Reactive] private string manufacturedError;

    /// <summary>
    /// Custom field changes only count while monitoring is active; tracked property changes count
    /// whenever the monitor reports them.
    /// </summary>
    public bool IsModified => changeMonitor.HasChanges || (isChangeMonitoring && CustomFieldsModel is { HasChanges: true });
    /// <summary>
    /// Reset sets AssetId to null, so after a reset the form is treated as a create even though the
    /// other fields still hold the old asset's values.
    /// </summary>
    public bool IsCreate => AssetId == null;
    public long? AssetId { get; set; }
    /// <summary>
    /// Falls back to 0 when the entity has no configured maximum length.
    /// </summary>
    public static int DescriptionMaxLength => DataConstraints.GetMaxLength<Asset>(it => it.Description) ?? 0;
    public bool CanDeleteContracts { get; init; }
    /// <summary>
    /// Set once in the constructor and empty for a new asset, so it is the reference point for
    /// contract changes.
    /// </summary>
    public IEnumerable<Contract> OriginalContracts { get; }

    public EntityCustomFieldsModel? CustomFieldsAllContractsModel { get; set; }
    public AssetClass? AssetClass { get; set; }
    public string? TimeZoneOffset { get; set; }

    public AssetEditModel(Asset? asset = null)
    {
        // Registering the serial disposable with the model's disposables means disposing the model
        // also ends change tracking.
        changeMonitoring.DisposeWith(Disposables);

        if (asset == null)
        {
            OriginalContracts = [];
            return;
        }

        AssetId = asset.Id;

        // SetAssetModel also fills Manufacturer, ManufacturerName and AssetClass from the model,
        // so the constructor does not call SetManufacturer.
        SetAssetModel(asset.Model);
        SetStatus(asset.State);
        SerialNumber = asset.SerialNum ?? string.Empty;
        SetOwner(asset.Owner);
        Tag = asset.Tag ?? string.Empty;

        OriginalContracts = asset.Contracts?.Select(it => it.Contract) ?? [];
        // CustomFieldsAllContractsModel is not set yet at this point, so the SetCustomFieldsModel
        // call inside SetContracts returns early; callers set that model and then call
        // SetContracts or SetCustomFieldsModel again.
        SetContracts(asset.Contracts?.Select(it => it.Contract) ?? []);

        SetLocation(asset.Location);
        SetConditionCode(asset.ConditionCode);
        Manufactured = asset.Manufactured;
        Job = asset.Job ?? string.Empty;
        CostCode = asset.CostCode ?? string.Empty;
        SetAssignedTo(asset.AssignedTo);
        Description = asset.Description ?? string.Empty;
        PurchaseOrder = asset.Purchase?.PurchaseOrder ?? string.Empty;
        PurchaseDate = asset.Purchase?.PurchaseDate;
        PurchaseNotes = asset.Purchase?.PurchaseNotes ?? string.Empty;
    }

    public void Reset()
    {
        // Clearing the serial disposable runs the cleanup made in StartChangeMonitoring, which
        // resets the monitor and clears isChangeMonitoring, so the restart at the end of this
        // method is not skipped by its guard.
        changeMonitoring.Disposable = null;

        ResetErrors();

        AssetId = null;
        SerialNumber = string.Empty;
        Tag = string.Empty;

        CustomFieldsModel.ResetCustomFieldFileValues();

        SetNeedsUiRefresh();
        SetNeedsUiRefreshForModelReset();

        StartChangeMonitoring();
    }

    public void StartChangeMonitoring()
    {
        // A second call while tracking is active does nothing; Reset or disposal must end tracking
        // first.
        if (isChangeMonitoring) return;

        // All tracking subscriptions and the cleanup action go into this one set, so a single
        // disposal undoes all of them.
        var subscriptions = new CompositeDisposable();

        changeMonitor.BeginTransaction(true);

        // Selections are tracked through their display names, except AssignedTo, which is compared
        // with IdComparer.
        changeMonitor.TrackProperty(this, m => m.ManufacturerName, EqualityComparers.StringNullEqualsEmpty, true)
            .DisposeWith(subscriptions);
        changeMonitor.TrackProperty(this, m => m.AssetModelName, EqualityComparers.StringNullEqualsEmpty, true)
            .DisposeWith(subscriptions);
        changeMonitor.TrackProperty(this, m => m.OwnerName, EqualityComparers.StringNullEqualsEmpty, true)
            .DisposeWith(subscriptions);
        changeMonitor.TrackProperty(this, m => m.ContractsNames, EqualityComparers.StringNotSetEqualsNotSelected, true)
            .DisposeWith(subscriptions);
        changeMonitor.TrackProperty(this, m => m.LocationName, EqualityComparers.StringNotSetEqualsNotSelected, true)
            .DisposeWith(subscriptions);
        changeMonitor.TrackProperty(this, m => m.ConditionCodeName, EqualityComparers.StringNullEqualsEmpty, true)
            .DisposeWith(subscriptions);
        changeMonitor.TrackProperty(this, m => m.AssignedTo, EqualityComparers.IdComparer, true)
            .DisposeWith(subscriptions);

        // The last argument is false for free-text fields and true for selections and dates.
        changeMonitor.TrackProperty(this, m => m.SerialNumber, EqualityComparers.StringNullEqualsEmpty, false)
            .DisposeWith(subscriptions);
        changeMonitor.TrackProperty(this, m => m.Tag, EqualityComparers.StringNullEqualsEmpty, false)
            .DisposeWith(subscriptions);
        changeMonitor.TrackProperty(this, m => m.Job, EqualityComparers.StringNullEqualsEmpty, false)
            .DisposeWith(subscriptions);
        changeMonitor.TrackProperty(this, m => m.CostCode, EqualityComparers.StringNullEqualsEmpty, false)
            .DisposeWith(subscriptions);
        changeMonitor.TrackProperty(this, m => m.Description, EqualityComparers.StringNullEqualsEmpty, false)
            .DisposeWith(subscriptions);
        changeMonitor.TrackProperty(this, m => m.Manufactured, EqualityComparers.DateTimeExceptSecondsNullable, true)
            .DisposeWith(subscriptions);
        changeMonitor.TrackProperty(this, m => m.PurchaseOrder, EqualityComparers.StringNullEqualsEmpty, false)
            .DisposeWith(subscriptions);
        changeMonitor.TrackProperty(this, m => m.PurchaseDate, EqualityComparers.DateTimeExceptSecondsNullable, true)
            .DisposeWith(subscriptions);
        changeMonitor.TrackProperty(this, m => m.PurchaseNotes, EqualityComparers.StringNullEqualsEmpty, false)
            .DisposeWith(subscriptions);

        changeMonitor.EndTransaction(true);
        // From here on, every change the monitor reports calls SetNeedsUiRefresh with no errors.
        changeMonitor.OnChange += SetNeedsUiRefresh;

        isChangeMonitoring = true;

        // Cleanup unsubscribes first and then resets the monitor, so the reset itself does not
        // trigger a refresh.
        Disposable.Create(() =>
        {
            changeMonitor.OnChange -= SetNeedsUiRefresh;
            changeMonitor.Reset();
            isChangeMonitoring = false;
        }).DisposeWith(subscriptions);

        changeMonitoring.Disposable = subscriptions;
    }

    public void SetNeedsUiRefresh()
    {
        SetNeedsUiRefresh(false);
    }

    public void SetNeedsUiRefresh(bool hasErrors)
    {
        // The error flag is written before the toggle flips, so observers reacting to the toggle
        // see the current HasNewErrors.
        HasNewErrors = hasErrors;
        RefreshUiToggle = !RefreshUiToggle;
    }

    public void SetManufacturer(Organization? newManufacturer)
    {
        // The null-forgiving operator lets these non-nullable properties hold null when a
        // selection is cleared.
        Manufacturer = newManufacturer!;

        ManufacturerName = newManufacturer?.Name ?? AppResources.NotSet;

        if (newManufacturer == null)
        {
            AssetModel = null!;
            AssetModelName = AppResources.NotSet;
            return;
        }

        // A model is chosen automatically only when the manufacturer has exactly one. With one
        // model it is selected and its name shown; with zero or three, AssetModel becomes null and
        // the name becomes NotSet.
        AssetModel = newManufacturer.AssetModels.Count == 1 ? newManufacturer.AssetModels.First() : null!;
        AssetModelName = AssetModel?.Name ?? AppResources.NotSet;
        AssetClass = AssetModel?.Type?.Category?.Type;
    }

    public void SetAssetModel(AssetModel? newAssetModel)
    {
        AssetModel = newAssetModel!;

        AssetModelName = newAssetModel?.Name ?? AppResources.NotSet;

        if (newAssetModel == null) return;

        Manufacturer = newAssetModel.Manufacturer;
        // Reads from AssetModel, which was just assigned the same instance as newAssetModel.
        ManufacturerName = AssetModel.Manufacturer?.Name ?? AppResources.NotSet;
        AssetClass = newAssetModel.Type?.Category?.Type;
    }

    public void SetStatus(AssetState? assetState)
    {
        Status = assetState!;
    }

    public void SetOwner(Organization? newOwner)
    {
        Owner = newOwner!;

        OwnerName = newOwner?.Name ?? AppResources.NotSet;
    }

    public void SetContracts(IEnumerable<Contract>? newContracts)
    {
        Contracts = newContracts ?? [];
        // Two contracts named A and B display as "A, B"; a null or empty sequence displays as
        // NotSet.
        ContractsNames = newContracts is not null && newContracts.Any() ? string.Join(", ", Contracts.Select(it => it.Name)) : AppResources.NotSet;
        // Custom field visibility depends on the selected contracts, so it is recomputed after
        // every contract change.
        SetCustomFieldsModel();
    }

    public void SetLocation(Location? newLocation)
    {
        Location = newLocation!;

        // The full path name wins when present, then the plain name, then NotSet.
        LocationName = newLocation?.FullPathName ?? newLocation?.Name ?? AppResources.NotSet;
    }

    public void SetConditionCode(AssetConditionCode? newConditionCode)
    {
        ConditionCode = newConditionCode!;
        ConditionCodeName = newConditionCode?.Name ?? AppResources.NotSet;
    }

    public void SetAssignedTo(User? newAssignedTo)
    {
        AssignedTo = newAssignedTo!;
        AssignedToName = newAssignedTo?.FullName ?? AppResources.NotSet;
    }

    /// <summary>
    /// Builds CustomFieldsModel from the full set. A field is kept only if its attribute is an
    /// AssetAttribute with no contracts, or one sharing a contract id with the selection, and
    /// groups left empty are dropped. For example, an attribute bound to contracts 5 and 7 is kept
    /// when 7 is selected and dropped when nothing is selected; an unbound attribute is always
    /// kept.
    /// </summary>
    public void SetCustomFieldsModel()
    {
        if (CustomFieldsAllContractsModel == null) return;

        var groups = new HashSet<CustomFieldGroup>();
        var groupTypeMap = new Dictionary<CustomFieldGroup, ICollection<CustomField>>();
        var contractIds = contracts.GetIds();

        foreach (var group in CustomFieldsAllContractsModel.Groups)
        {
            if (!CustomFieldsAllContractsModel.GroupTypeMap.TryGetValue(group, out var customFields)) continue;

            var filteredCustomFields = customFields.Where(customField => customField.TypeAttributeModel.Attribute is Data.Entities.AssetAttribute attribute && (!attribute.Contracts.Any() || attribute.Contracts.Select(it => it.Contract.Id).Intersect(contractIds).Any())).ToArray();

            if (filteredCustomFields.Length <= 0) continue;

            groups.Add(group);
            groupTypeMap[group] = filteredCustomFields;
        }

        CustomFieldsModel = new EntityCustomFieldsModel
        {
            EntityDetails = CustomFieldsAllContractsModel.EntityDetails,
            TransitionName = CustomFieldsAllContractsModel.TransitionName,
            Groups = groups,
            GroupTypeMap = groupTypeMap,
        };

        SetNeedsUiRefresh();
    }

    public void RemoveCustomFieldsModel()
    {
        // With the source cleared, later SetContracts calls leave custom fields empty until a new
        // source is assigned.
        CustomFieldsAllContractsModel = null;
        CustomFieldsModel = null;
        SetNeedsUiRefresh();
    }

    public string GetFormTitle => IsCreate ? AppResources.CreateAsset : AppResources.EditAsset;

    /// <summary>
    /// Status and location can be edited on create, when no status is set, or when the status is
    /// not the default installation state.
    /// </summary>
    public bool AllowChangingStatusAndLocation => IsCreate || status == null! || !status.IsDefaultInstallationState();

    /// <summary>
    /// Shows a two-digit month, day and year, or NotSet when no date is set.
    /// </summary>
    public string ManufacturedString => manufactured != null ? manufactured.Value.ToString("MM/dd/yy") : AppResources.NotSet;

    public string PurchaseDateString => purchaseDate != null ? purchaseDate.Value.ToString("MM/dd/yy") : AppResources.NotSet;

    public bool IsTrackable => AssetClass == Client.AssetClass.Trackable;

    public bool IsConsumable => AssetClass == Client.AssetClass.Consumable;

    /// <summary>
    /// True if any of the three purchase fields differs from the tracked baseline.
    /// </summary>
    public bool IsAssetPurchaseModified => changeMonitor.IsPropertyModified(this, m => m.PurchaseOrder)
                                           || changeMonitor.IsPropertyModified(this, m => m.PurchaseDate)
                                           || changeMonitor.IsPropertyModified(this, m => m.PurchaseNotes);

    /// <summary>
    /// Only reports contracts that were removed from the original set; a selection that only adds
    /// contracts gives false.
    /// </summary>
    public bool HasContractsChanged => OriginalContracts.Except(contracts).Any();

    public void ResetErrors()
    {
        ManufacturerError = null!;
        ModelError = null!;
        ContractsError = null!;
        TagError = null!;
        SerialNumberError = null!;
        OwnerError = null!;
        ManufacturedError = null!;
    }

    public async Task<IEnumerable<string>> ValidateModelAsync(DataContext dc, bool updateGlobalAsset, long userSyncId, CancellationToken ct = default)
    {
        var instanceSetting = await dc.GetInstanceSettingAsync(ct);
        var eavInstanceSettings = new AssetEavValidationConfig(instanceSetting);

        // Uses the on-create or the on-edit EAV validation setting, depending on IsCreate.
        var validator = new AssetEditModelValidator(dc, userSyncId, updateGlobalAsset, IsCreate ? eavInstanceSettings.ValidateOnCreate : eavInstanceSettings.ValidateOnEdit);
        var results = await validator.ValidateAsync(this, ct);
        results.SetErrors(this);

        ErrorMessages = results.IsValid ? [] : results.GetValidationErrors();

        var messages = ErrorMessages.ToArray();

        // A refresh carrying the error flag is raised only when there are messages; a valid result
        // does not trigger a refresh here.
        if (messages.Length != 0) SetNeedsUiRefresh(true);

        return messages;
    }

    public async Task<bool> IsDisposingWithActiveWarrantyAsync(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        // New assets are never checked and give false without a query.
        var isDisposing = !IsCreate && AssetId is not null;

        // Passes the current status id, so status must be set for an existing asset.
        if (isDisposing) isDisposing = await IsDisposingWithActiveWarrantyAsync(dc, AssetId!.Value, status.Id, ct);

        return isDisposing;
    }

    /// <summary>
    /// The tag counts only if it is not null, empty or whitespace, and an owner must be selected.
    /// </summary>
    public bool HasTagAndOwner() => !string.IsNullOrWhiteSpace(tag) && owner != null!;

    public bool HasSerialNumberAndManufacturer() => !string.IsNullOrWhiteSpace(serialNumber) && manufacturer != null!;

    private void SetNeedsUiRefreshForModelReset()
    {
        // Flipped like RefreshUiToggle; Reset uses it so views can tell a full model reset apart
        // from an ordinary refresh.
        RefreshUiForModelReset = !RefreshUiForModelReset;
    }
}
