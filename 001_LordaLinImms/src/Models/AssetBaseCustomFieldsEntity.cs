/*
 * Gives asset-based entities a base for the custom-field contract: the six interface members stay
 * abstract, and two protected helpers do the shared database work. The attribute helper loads the
 * attribute associations of one asset type whose values belong to the asset itself. It keeps them
 * in a field, so later calls return that list without querying. The state-behavior helper takes
 * its attributes from that field, loading them first if it is empty, and then fetches the state
 * behaviors tied to those associations. Both queries run without change tracking but with identity
 * resolution.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Models;

/// <summary>
/// This entity type helps to 
/// implement the <see cref="ICustomFieldsEntity"/> interface for asset-based entities.<br />
/// When used in client side projects (MAUI for eg), ensure to override the <see cref="GetTypeStateBehaviorsAsync"/>
/// method with the client-side DbContext.
/// </summary>
public abstract class AssetBaseCustomFieldsEntity : ICustomFieldsEntity
{
    /// <inheritdoc />
    public abstract Task<EntityDetailsModel> GetEntityDetailsAsync(DataContext dc, CancellationToken ct = default);
    
    /// <inheritdoc />
    public abstract Task<EntityState> GetCurrentStateAsync(DataContext dc, CancellationToken ct = default);
    
    /// <inheritdoc />
    public abstract Task<ICollection<EavAssociation>> GetTypeAttributesAsync(DataContext dc, CancellationToken ct = default);
    
    /// <inheritdoc />
    public abstract Task<ICollection<EavStateBehavior>> GetTypeStateBehaviorsAsync(DataContext dc, CancellationToken ct = default);
    
    /// <inheritdoc />
    public abstract Task<ICollection<IEavValue>> GetCustomFieldValuesAsync(DataContext dc, CancellationToken ct = default);
    
    /// <inheritdoc />
    public abstract Task<ICollection<long>> GetNotPermittedAttributesWithValuesAsync(DataContext dc, CancellationToken ct = default);

    /// <summary>
    /// Filled on the first attribute load and never reset here, so a later call with a different
    /// assetTypeId still returns the first type's list.
    /// </summary>
    protected ICollection<EavAssociation>? TypeAttributes;
    protected async Task<ICollection<EavAssociation>> GetTypeAttributesAsync(DataContext dc, long assetTypeId, CancellationToken ct = default)
    {
        // Checked before the cache lookup, so a cancelled token throws even when the list is
        // already cached.
        ct.ThrowIfCancellationRequested();
        if (TypeAttributes != null)
            return TypeAttributes;

        // Pulls each attribute with its choice values and their two-level FilterBy chain, plus
        // defaults, group and contracts; OfType keeps only elements that are EavAssociation.
        TypeAttributes = (await dc.Set<AssetTypeAttribute>()
                .Include(it => it.Attribute.ChoiceValues!)
                   .ThenInclude(it => it.FilterBy!)
                   .ThenInclude(it => it.FilterBy!)
                .Include(it => it.DefaultFile!)
                .Include(it => it.ChoiceDefaultValue!)
                .Include(it => it.Attribute.Group!)
                .Include(it => it.Attribute.Contracts!)
                   .ThenInclude(it => it.Contract)
                .Where(it =>
                    it.Attribute != null &&
                    it.AssetType.Id == assetTypeId &&
                    it.ValueOwner.HasValue &&
                    it.ValueOwner == AssetEavValueOwner.Asset
                )
                .AsNoTrackingWithIdentityResolution()
                .ToArrayAsync(ct))
            .OfType<EavAssociation>()
            .ToArray();

        return TypeAttributes;
    }

    protected async Task<ICollection<EavStateBehavior>> GetTypeStateBehaviorsAsync(DataContext dc, long assetTypeId, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        var typeAttributes = TypeAttributes ?? await GetTypeAttributesAsync(dc, assetTypeId, ct);
        // An empty set yields an empty result, since no association id can match.
        var typeAttributeIds = typeAttributes.GetIds().ToHashSet();
        return
            (await dc.Set<AssetTypeAttributeStateBehavior>()
                .Include(it => it.Association)
                .Include(it => it.State)
                .Where(it => typeAttributeIds.Contains(it.Association.Id))
                .AsNoTrackingWithIdentityResolution()
                .ToArrayAsync(ct))
            .OfType<EavStateBehavior>()
            .ToArray();
    }
}
