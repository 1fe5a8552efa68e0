using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
///     A physical entity.
/// </summary>
public class Asset : AssetBase, IEntityTypeConfiguration<Asset>, ICustomFieldValues, ISearchableCustomFieldValues {
    /// <summary>
    /// Collections stay null until they are loaded, so null means "not loaded" rather than "empty".
    /// </summary>
    private ICollection<AssetContract>? contracts;
    private ICollection<AssetAttributeChoice>? _choiceFields;
    private ICollection<AssetContractHistory>? _contractHistories;
    private ICollection<AssetAttributeDouble>? _doubleFields;
    private ICollection<AssetAttributeFile>? _fileFields;
    private ICollection<AssetAttributeLong>? _longFields;
    private bool _markedForPurge;
    private float? _serviceAgePercent;
    private DateTime? _serviceEnd;
    private DateTime? _serviceStart;
    private DateTime? _serviceUpdated;
    private ICollection<AssetAttributeString>? _stringFields;
    private ICollection<AssetAttributeDatetime>? _timeFields;
    private float? _usefulAgePercent;
    private DateTime? _usefulEnd;
    private DateTime? _usefulStart;
    private DateTime? _usefulUpdated;
    private string? _notPermittedAttributesWithValues;

    #region Database query results.

    /// <summary>
    ///     (Optional, when loaded) Attribute-value pairs representing custom field choice values for the asset.
    /// </summary>
    [InverseProperty(nameof(AssetAttributeChoice.Asset))]
    public ICollection<AssetAttributeChoice>? ChoiceFields {
        get => _choiceFields;
        set => SetProperty(ref _choiceFields, value);
    }

    /// <summary>
    ///     (Optional, when loaded) Attribute-value pairs representing this contract-asset's contractual fields.
    /// </summary>
    /// <remarks>This is a <see cref="ICollection{AssetContractHistory}" />.</remarks>
    [InverseProperty(nameof(AssetContractHistory.Asset))]
    public ICollection<AssetContractHistory>? ContractHistories {
        get => _contractHistories;
        set => SetProperty(ref _contractHistories, value);
    }

    /// <summary>
    ///     (Optional, when loaded) Contracts associated with this asset.
    /// </summary>
    /// <remarks>
    ///     This is an intermediary ("pivot") table to reference the abstraction, <see cref="IContractAsset" />.
    /// </remarks>
    [InverseProperty(nameof(AssetContract.Asset))]
    public ICollection<AssetContract>? Contracts {
        get => contracts;
        set => SetProperty(ref contracts, value);
    }

    /// <summary>
    ///     (Optional, when loaded) Attribute-value pairs representing custom fields with double-precision floating-point
    ///     values for the asset.
    /// </summary>
    [InverseProperty(nameof(AssetAttributeDouble.Asset))]
    public ICollection<AssetAttributeDouble>? DoubleFields {
        get => _doubleFields;
        set => SetProperty(ref _doubleFields, value);
    }

    /// <summary>
    ///     (Optional, when loaded) Attribute-value pairs representing custom file fields for the asset.
    /// </summary>
    [InverseProperty(nameof(AssetAttributeFile.Asset))]
    public ICollection<AssetAttributeFile>? FileFields {
        get => _fileFields;
        set => SetProperty(ref _fileFields, value);
    }

    /// <summary>
    ///     (Optional, when loaded) Attribute-value pairs representing custom fields with long integer values for the asset.
    /// </summary>
    [InverseProperty(nameof(AssetAttributeLong.Asset))]
    public ICollection<AssetAttributeLong>? LongFields {
        get => _longFields;
        set => SetProperty(ref _longFields, value);
    }

    /// <summary>
    ///     When checked, indicates the entity's record is selected for deletion.
    /// </summary>
    /// <remarks>This is a more reliable solution than the <see cref="DataEntity.IsActive" /> property.</remarks>
    public bool MarkedForPurge {
        get => _markedForPurge;
        set => SetProperty(ref _markedForPurge, value);
    }

    /// <remarks>
    ///     <inheritdoc cref="UsefulAgePercent" />
    /// </remarks>
    public float? ServiceAgePercent {
        get => _serviceAgePercent;
        set => SetProperty(ref _serviceAgePercent, value);
    }

    /// <remarks>
    ///     <inheritdoc cref="UsefulEnd" />
    /// </remarks>
    public DateTime? ServiceEnd {
        get => _serviceEnd;
        set => SetProperty(ref _serviceEnd, value);
    }

    /// <remarks>
    ///     <inheritdoc cref="UsefulStart" />
    /// </remarks>
    public DateTime? ServiceStart {
        get => _serviceStart;
        set => SetProperty(ref _serviceStart, value);
    }

    /// <remarks>
    ///     <inheritdoc cref="UsefulUpdated" />
    /// </remarks>
    public DateTime? ServiceUpdated {
        get => _serviceUpdated;
        set => SetProperty(ref _serviceUpdated, value);
    }

    /// <summary>
    ///     (Optional, when loaded) Attribute-value pairs representing custom fields with string values for the asset.
    /// </summary>
    [InverseProperty(nameof(AssetAttributeString.Asset))]
    public ICollection<AssetAttributeString>? StringFields {
        get => _stringFields;
        set => SetProperty(ref _stringFields, value);
    }

    /// <summary>
    ///     (Optional, when loaded) Attribute-value pairs representing custom fields with time values for the asset.
    /// </summary>
    [InverseProperty(nameof(AssetAttributeDatetime.Asset))]
    public ICollection<AssetAttributeDatetime>? TimeFields {
        get => _timeFields;
        set => SetProperty(ref _timeFields, value);
    }

    /// <summary>
    ///     The ratio of the entity's total service life period passed in relation to the total useful life period.
    /// </summary>
    public float? UsefulAgePercent {
        get => _usefulAgePercent;
        set => SetProperty(ref _usefulAgePercent, value);
    }

    /// <summary>
    ///     Expected end date set by the sum of the <see cref="UsefulStart" /> value and the period of <see cref="Model" />'s
    ///     <see cref="AssetModel.UsefulLifeMonths" /> property.
    /// </summary>
    public DateTime? UsefulEnd {
        get => _usefulEnd;
        set => SetProperty(ref _usefulEnd, value);
    }

    /// <summary>
    ///     The asset's date of purchase.
    /// </summary>
    public DateTime? UsefulStart {
        get => _usefulStart;
        set => SetProperty(ref _usefulStart, value);
    }

    /// <summary>
    ///     Last date the entity's age ratio was calculated.
    /// </summary>
    public DateTime? UsefulUpdated {
        get => _usefulUpdated;
        set => SetProperty(ref _usefulUpdated, value);
    }

    /// <remarks>
    ///     This field is used to store a list of attributes and their values that are not permitted to be edited by the
    ///     user.
    ///     It is a string field, and the attributes and their values are separated by a semicolon with a comma as a
    ///     delimiter.
    /// </remarks>
    /// <inheritdoc />
    public string? NotPermittedAttributesWithValues {
        get => _notPermittedAttributesWithValues;
        set => SetProperty(ref _notPermittedAttributesWithValues, value);
    }
    #endregion Database query results.

    /// <inheritdoc />
    public void Configure(EntityTypeBuilder<Asset> entity) {
        // The base mapping must come first so that the owned types and relations below build on
        // it.
        this.Configure<Asset>(entity);

        // Owned entities do not have a DbSet of their own.
        Lease.Configure(entity.OwnsOne(p => p.Lease), DeleteBehavior.SetNull);
        // Lease, Purchase and Warranty are stored through owned-type mapping and have no key of
        // their own.
        Purchase.Configure(entity.OwnsOne(p => p.Purchase), DeleteBehavior.SetNull);
        Warranty.Configure(entity.OwnsOne(p => p.Warranty), DeleteBehavior.SetNull);

        entity.HasOne(p => p.ConditionCode)
            .WithMany()
            .HasForeignKey(p => p.ConditionCodeId)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.Location)
            .WithMany(p => p.Assets)
            .HasForeignKey(p => p.LocationId)
            .OnDelete(DeleteBehavior.SetNull);

        // Model is the only cascading parent here: deleting a model deletes all its assets, while
        // other parents only clear their key.
        entity.HasOne(p => p.Model)
            .WithMany(p => p.Assets)
            .HasForeignKey(p => p.ModelId)
            .OnDelete(DeleteBehavior.Cascade);

        // Deleting a parent asset detaches its children by setting ParentId to null instead of
        // deleting them.
        entity.HasMany(p => p.Children)
            .WithOne(p => p.Parent)
            .HasForeignKey(p => p.ParentId)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.Owner)
            .WithMany()
            .HasForeignKey(p => p.OwnerId)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.State)
            .WithMany()
            .HasForeignKey(p => p.StateId)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasIndex(p => p.Uuid)
            .IsUnique();

        entity.HasIndex(p => p.SerialNum);

        // This index is not unique, so the same name under one model is allowed; any uniqueness
        // has to be checked in the service layer.
        entity.HasIndex(p => new
            {
                p.ModelId,
                p.Name
            }); // Names can overlap between different models, making it useful. Attention to uniqueness should be done at the service layer of your app.

        // A tag must be unique per owner; in common relational databases, rows with a null OwnerId
        // or Tag are usually not treated as duplicates.
        entity.HasIndex(p => new
            {
                p.OwnerId,
                p.Tag
            })
            .IsUnique();

        // This index is ordered to support filtering by model, then state, then location, for
        // example finding every asset of one model in a given state at one site.
        entity.HasIndex(p => new
            {
                p.ModelId,
                p.StateId,
                p.LocationId
            }); // Soon there will be many different computers (and all of these combinations) that are identical except their serial number.
    }

    /// <summary>
    ///     Returns a collection of contracts associated with this asset.
    /// </summary>
    public ISet<Contract> GetContracts() {
        // Contracts must be loaded first; a null collection throws here. Links without a loaded
        // contract, or with an inactive contract, are skipped.
        var contractSet = Contracts!
            .Where(it => it.Contract != null && it.Contract.IsActive)
            .Select(it => it.Contract!)
            .ToImmutableHashSet();

        // The immutable set removes duplicates, so a contract linked twice appears once.
        return contractSet;
    }

    /// <summary>
    ///     Returns a list of integer IDs of contracts that are currently in force.
    /// </summary>
    public ISet<long> GetActiveContractIds() =>
        Contracts! // In the app, no one-to-many collections should be null; prefer the empty collection instead.
            .Where(it => it.Contract != null && it.Contract.IsActive)
            .Select(it => it.Contract!.Id)
            .ToImmutableHashSet();

    /// <summary>
    ///     SyncId of the user the asset is checked out to, which is its assigned user; null when
    ///     no one holds it or the assignee is not loaded.
    /// </summary>
    public long? CheckoutUserSyncId => AssignedTo?.SyncId;

    /// <summary>
    ///     Whether the asset is checked out to the user with the given SyncId.
    /// </summary>
    public bool IsOwnedByUser(long userSyncId) => CheckoutUserSyncId == userSyncId;

    /// <inheritdoc cref="ICustomFieldValues.GetCustomFieldValues()" />
    public ICollection<IEavValue> GetCustomFieldValues() {
        // Every value collection that is not loaded counts as empty, so the result may be partial
        // rather than causing an error.
        List<IEavValue> values = [];

        // The order is choices, doubles, files, longs, strings, then times; callers see the values
        // grouped by type in that order.
        values.AddRange(ChoiceFields ?? []);
        values.AddRange(DoubleFields ?? []);
        values.AddRange(FileFields ?? []);
        values.AddRange(LongFields ?? []);
        values.AddRange(StringFields ?? []);
        values.AddRange(TimeFields ?? []);

        return values;
    }

    /// <inheritdoc />
    public IEnumerable<IEavValue> GetSearchableCustomFieldValues() {
        // Choice and time values are left out of the searchable set, and only loaded collections
        // contribute.
        List<IEavValue> values = [];

        values.AddRange(DoubleFields ?? []);
        values.AddRange(FileFields ?? []);
        values.AddRange(LongFields ?? []);
        values.AddRange(StringFields ?? []);

        return values;
    }
}
