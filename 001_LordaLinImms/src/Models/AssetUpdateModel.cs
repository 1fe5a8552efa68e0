using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using ReactiveUI.SourceGenerators;
using Microsoft.EntityFrameworkCore;
using FluentValidation.Results;
using ValidationResult = FluentValidation.Results.ValidationResult;
using LordaLin.Imms.Models.Validators;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

/// <summary>
/// Represents a model used for asset update.
/// </summary>
public sealed partial class AssetUpdateModel : BaseAssetModel
{
    /// <summary>
    /// The <see cref="Contract"/> entities to which the current asset is linked.
    /// </summary>
    private readonly IEnumerable<Contract> contracts;
    /// <summary>
    /// The location field is shown only for assets whose state name matches one of these exactly;
    /// the comparison is case-sensitive.
    /// </summary>
    private static readonly HashSet<string?> AllowedLocationFieldStates = new()
    {
        "In Stock", "Unknown", "Reserved", "Out for Repair", "Checked Out"
    };

    /// <summary>
    /// Indicates whether the change monitor is currently enabled.
    /// </summary>
    private bool isChangeMonitoring;

    /// <summary>
    /// Gets the maximum length of the description.
    /// </summary>
    public static int DescriptionMaxLength => DataConstraints.GetMaxLength<Asset>(it => it.Description).GetValueOrDefault();
    
    /// <summary>
    /// Gets a value indicating whether this instance is modified.
    /// </summary>
    public bool IsModified => (ChangeMonitor.HasChanges || (isChangeMonitoring && (CustomFieldsModel?.HasChanges ?? false)));
    
    /// <summary>
    /// Gets a value indicating whether location related fields are visible in the UI.
    /// </summary>
    public bool ShouldDisplayLocationField { get; private set; }
    
    /// <summary>
    /// Gets or sets a value indicating whether the UI needs to be refreshed.
    /// </summary>
    [Reactive]
    private bool refreshUiToggle;

    /// <summary>
    /// Gets the description value.
    /// </summary>
    [Reactive] [property: SafeHtml] 
    private string? description;

    /// <summary>
    /// Gets or sets the error message pertaining to the description.
    /// </summary>
    [Reactive]
    private string? descriptionError;
    
    /// <summary>
    /// Gets the asset identifier.
    /// </summary>
    public required long AssetId { get; init; }
    
    /// <summary>
    /// Gets the asset synchronization identifier.
    /// </summary>
    public required long? AssetSyncId { get; init; }

    /// <summary>
    /// Gets or sets the custom fields grouped per contract.
    /// </summary>
    public EntityCustomFieldsModel? CustomFieldsAllContractsModel { get; set; }

    /// <summary>
    /// Gets the transition.
    /// </summary>
    public required AssetMachineTransition? Transition { get; init; }

    /// <summary>
    /// Gets or sets the name of the location.
    /// </summary>
    [Reactive]
    private string? locationName;

    /// <summary>
    /// Gets or sets the location.
    /// </summary>
    [Reactive]
    private Location? location;

    /// <summary>
    /// Gets or sets the effective time for the change in status.
    /// </summary>
    [Reactive]
    private DateTime? effectiveTime;

    /// <summary>
    /// Gets or sets the error message associated with the effective time.
    /// </summary>
    [Reactive]
    string? effectiveTimeError;

    /// <summary>
    /// Gets or sets a value indicating whether the change status supports backdating.
    /// </summary>
    [Reactive]
    bool isBackdatingEnabled;

    /// <summary>
    /// Gets or sets error messages returned from the service.
    /// </summary>
    [Reactive]
    private IEnumerable<string> errorMessages = [];
    
    /// <summary>
    /// Gets or sets the time zone offset associated with the location.
    /// </summary>
    public string? TimeZoneOffset { get; set; }
    
    /// <summary>
    /// Gets the <see cref="Contract"/> entities to which the current asset is linked.
    /// </summary>
    public IEnumerable<Contract> Contracts { get; init; }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="AssetUpdateModel"/> class.
    /// </summary>
    /// <param name="asset">The asset.</param>
    public AssetUpdateModel(Asset asset)
    {
        // The asset itself is not kept; only its ids, location, state and contracts are copied out
        // here.
        ArgumentNullException.ThrowIfNull(asset);
        AssetId = asset.Id;
        AssetSyncId = asset.SyncId;

        Description = string.Empty;
        SetLocation(asset.Location);
        SetShouldDisplayLocationField(asset.State);
        // The contract sequence is deferred, so it is evaluated again from the asset's links each
        // time it is enumerated.
        contracts = asset.Contracts?.Select(it => it.Contract) ?? [];
        Contracts = contracts;
    }
    
    /// <summary>
    /// Starts the change monitoring.
    /// </summary>
    public void StartChangeMonitoring()
    {
        // Guards against registering the trackers and the OnChange handler twice, which would
        // raise refreshes twice per change.
        if(isChangeMonitoring) return;
        
        ChangeMonitor.BeginTransaction(true);
        ChangeMonitor.TrackProperty(this, m => m.Description, EqualityComparers.StringNullEqualsEmpty, false).DisposeWith(Disposables);
        ChangeMonitor.TrackProperty(this, m => m.EffectiveTime, EqualityComparers.DateTimeExceptSecondsNullable, false).DisposeWith(Disposables);
        ChangeMonitor.TrackProperty(this, m => m.Location, EqualityComparers.IdComparer, false).DisposeWith(Disposables);
        // Added and removed files count as modifications along with the scalar fields.
        ChangeMonitor.TrackCollection(Files).DisposeWith(Disposables);
        ChangeMonitor.EndTransaction(true);
        // The handler is attached after the transaction ends so capturing the baseline does not
        // itself trigger a refresh.
        ChangeMonitor.OnChange += SetNeedsUiRefresh;
        isChangeMonitoring = true;

        // Disposing the model undoes the subscription and resets the monitor, after which
        // StartChangeMonitoring can run again.
        Disposable.Create(() =>
        {
            ChangeMonitor.OnChange -= SetNeedsUiRefresh;
            ChangeMonitor.Reset();
            isChangeMonitoring = false;
        })
        .DisposeWith(Disposables);
    }
    
    /// <summary>
    /// Sets the location.
    /// </summary>
    /// <param name="newLocation">The new location.</param>
    public void SetLocation(Location? newLocation)
    {
        if (newLocation is null)
        {
            Location = null;
            LocationName = AppResources.NotSet;
            SetNeedsUiRefresh();
            return;
        }

        // The name is set before the location so that anything reacting to Location already sees
        // the matching name.
        LocationName = newLocation.Name;
        Location = newLocation;
        SetNeedsUiRefresh();
    }

    /// <summary>
    /// Sets the custom fields model.
    /// </summary>
    public void SetCustomFieldsModel()
    {
        // Without the full contract-wide set there is nothing to filter, and any existing
        // CustomFieldsModel is left as it was.
        if (CustomFieldsAllContractsModel == null)
        {
            return;
        }

        var contractIds = contracts.GetIds();
        HashSet<CustomFieldGroup> groups = [];
        Dictionary<CustomFieldGroup, ICollection<CustomField>> groupTypeMap = [];
        var hasRestrictedFields = false;
        foreach (var group in CustomFieldsAllContractsModel.Groups)
        {
            if (CustomFieldsAllContractsModel.GroupTypeMap.TryGetValue(group, out var values))
            {
                var customFields = values.Where(customField =>
                {
                    // A field is kept when its attribute has no contract restriction, or when it
                    // names at least one contract this asset is linked to; fields whose attribute
                    // is not an AssetAttribute are always dropped.
                    return customField.TypeAttributeModel.Attribute is AssetAttribute a &&
                        (!a.Contracts.Any() || a.Contracts.Select(it => it.Contract.Id).Intersect(contractIds).Any());
                }).ToArray();

                // Groups whose fields are all filtered out are omitted entirely, so the form never
                // shows an empty group.
                if (customFields.Length != 0)
                {
                    // One restricted, required, empty field anywhere marks the whole model as
                    // having restricted fields.
                    hasRestrictedFields = hasRestrictedFields || customFields.Any(it => it.IsRestrictedEmptyRequired);
                    groups.Add(group);
                    groupTypeMap[group] = customFields;
                }
            }
        }

        // A new model replaces the old one, so values entered in the previous filtered model are
        // not carried over.
        CustomFieldsModel = new()
        {
            EntityDetails = CustomFieldsAllContractsModel.EntityDetails,
            TransitionName = CustomFieldsAllContractsModel.TransitionName,
            Groups = groups,
            GroupTypeMap = groupTypeMap,
            HasRestrictedFields = hasRestrictedFields
        };
        
        SetNeedsUiRefresh();
    }
    
    /// <summary>
    /// Removes the custom fields model.
    /// </summary>
    public void RemoveCustomFieldsModel()
    {
        CustomFieldsAllContractsModel = null;
        CustomFieldsModel = null;
        SetNeedsUiRefresh();
    }
    
    /// <summary>
    /// Gets the title for the form that displays the model.
    /// </summary>
    public string GetFormTitle => Transition is not null ? Transition.Name : AppResources.UpdateAsset;

    /// <summary>
    /// Gets the effective time date string value.
    /// </summary>
    /// <value>
    /// The effective time date string value.
    /// </value>
    public string EffectiveTimeDateString
    {
        get
        {
            if (!effectiveTime.HasValue)
            {
                return AppResources.NotSet;
            }
            return effectiveTime.Value.ToString("MM/dd/yy");
        }
    }

    /// <summary>
    /// Gets the effective time time string value.
    /// </summary>
    /// <value>
    /// The effective time time string value.
    /// </value>
    public string EffectiveTimeTimeString
    {
        get
        {
            if (!effectiveTime.HasValue)
            {
                return string.Empty;
            }
            return effectiveTime.Value.ToString("hh:mm tt");
        }
    }
    
    /// <summary>
    /// Gets the value indicating whether the location property is modified.
    /// </summary>
    public bool IsLocationModified
    {
        get { return ChangeMonitor.IsPropertyModified<AssetUpdateModel, Location>(this, m => m.Location); }
    }

    /// <summary>
    /// Gets the value indicating whether any other property than the location property is modified.
    /// </summary>
    public bool IsPropertyOtherThanLocationModified
    {
        get
        {
            // The location is excluded here on purpose, so a location-only change can be told
            // apart from other edits.
            return 
                ChangeMonitor.IsPropertyModified<AssetUpdateModel, string>(this, m => m.Description) ||
                ChangeMonitor.IsPropertyModified<AssetUpdateModel, DateTime?>(this, m => m.EffectiveTime) ||
                ChangeMonitor.IsCollectionPropertyModified(Files);
        }
    }

    /// <summary>
    /// Resets properties related to error messages to an initial state.
    /// </summary>
    public void ResetErrors()
    {
        EffectiveTimeError =
        DescriptionError = null;
        FileErrors.Clear();
    }
    
    /// <summary>
    /// Validates the model.
    /// </summary>
    /// <param name="dc">The <see cref="DbContext"/> object.</param>
    /// <param name="updateGlobalAsset">True to also validate properties in this model that are specific to updating a global asset to a local asset.</param>
    /// <param name="ct">Optional <see cref="CancellationToken"/>.</param>
    /// <returns>The list of error messages or empty collection if this instance is valid.</returns>
    public async Task<IEnumerable<string>> ValidateModelAsync(
        DbContext dc,
        bool updateGlobalAsset,
        CancellationToken ct = default)
    {
        var validationSettings = new AssetEavValidationConfig(
            await InstanceSettingQueries.GetInstanceSettingAsync(
                dc,
                ct));
        
        // Custom fields are validated always for a plain update and, for a status change, only
        // when the instance setting asks for validation on state change.
        ValidationResult validationResult = await new AssetUpdateModelValidator(
            dc,
            Transition == null || validationSettings.ValidateOnStateChange)
            .ValidateAsync(this, ct);

        // Errors are copied onto this model's error properties before the list is built, so the
        // fields and the summary show the same result.
        validationResult.SetErrors(this, null!);
        ErrorMessages = !validationResult.IsValid ? validationResult.GetValidationErrors() : [];
        // The list is materialized once so the count and the returned value come from the same
        // enumeration.
        var errorMessages = ErrorMessages.ToArray();
        if(errorMessages.Length != 0)
        {
            SetNeedsUiRefresh(true);
        }
        return errorMessages;
    }

    /// <summary>
    /// Sets a value indicating whether the UI needs to be refreshed.
    /// </summary>
    private void SetNeedsUiRefresh() => SetNeedsUiRefresh(false);

    /// <summary>
    /// Sets a value indicating whether the UI needs to be refreshed.
    /// </summary>
    /// <param name="hasErrors">The value to be assigned to <see cref="HasNewErrors"/>.</param>
    private void SetNeedsUiRefresh(bool hasErrors)
    {
        HasNewErrors = hasErrors;
        // Flipping the flag guarantees a property-change notification on every call, even when
        // nothing else changed value.
        RefreshUiToggle = !RefreshUiToggle;
    }

    /// <summary>
    /// Sets the value of <see cref="ShouldDisplayLocationField"/>.
    /// </summary>
    /// <param name="assetState">The asset state value.</param>
    private void SetShouldDisplayLocationField(AssetState? assetState)
    {
        // An asset with no state or an unnamed state never shows the location field.
        ShouldDisplayLocationField = assetState?.Name != null ? AllowedLocationFieldStates.Contains(assetState.Name) : false;
    }
}
