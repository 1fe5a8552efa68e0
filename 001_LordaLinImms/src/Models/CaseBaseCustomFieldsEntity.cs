/*
 * Base for case entities that expose EAV custom fields. Derived classes supply the contract and
 * category, and the protected helpers load that category's attribute associations and their state
 * behaviours from DataContext. Associations are cached in TypeAttributes after the first load.
 * GetTypeStateBehaviorsAsync reuses that cache to limit behaviours to those associations' ids.
 * Both queries are read-only and return arrays.
 */
using System.Linq;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

using CA = LordaLin.Imms.Data.Entities.SRCategoryAttribute;

namespace LordaLin.Imms.Models;

public abstract class CaseBaseCustomFieldsEntity : ICustomFieldsEntity
{
    /// <summary>
    /// Per-instance cache of the loaded associations; it is null until the first load completes.
    /// </summary>
    protected ICollection<EavAssociation> TypeAttributes;

    public abstract Task<EntityDetailsModel> GetEntityDetailsAsync(DataContext dc,
        CancellationToken ct = default);

    public abstract Task<EntityState> GetCurrentStateAsync(DataContext dc,
        CancellationToken ct = default);

    public abstract Task<ICollection<EavAssociation>> GetTypeAttributesAsync(DataContext dc,
        CancellationToken ct = default);

    public abstract Task<ICollection<EavStateBehavior>> GetTypeStateBehaviorsAsync(DataContext dc,
        CancellationToken ct = default);

    public abstract Task<ICollection<IEavValue>> GetCustomFieldValuesAsync(DataContext dc,
        CancellationToken ct = default);

    public abstract Task<ICollection<long>> GetNotPermittedAttributesWithValuesAsync(DataContext dc,
        CancellationToken ct = default);

    protected async Task<ICollection<EavAssociation>> GetTypeAttributesAsync(DataContext dc, long contractId,
        long categoryId, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        // Once set, the cache is returned for any contractId and categoryId passed later, with no
        // database query.
        if (TypeAttributes != null)
        {
            return TypeAttributes;
        }

        // Loads the category attributes for the given contract and category, including groups,
        // choices, filters, defaults and files, and skips rows with no Attribute. Identity
        // resolution makes each shared related row a single instance without change tracking.
        TypeAttributes = (await dc.Set<CA>()
                .Include(it => it.Attribute.Group)
                .Include(it => it.Contract)
                .Include(it => it.ChoiceConditions).ThenInclude(it => it.Choice)
                .Include(it => it.Attribute.ChoiceValues).ThenInclude(it => it.FilterBy).ThenInclude(it => it.FilterBy)
                .Include(it => it.ChoiceDefaultValue)
                .Include(it => it.DefaultFile)
                .AsNoTrackingWithIdentityResolution()
                .Where(it => it.Attribute != null && it.CategoryId == categoryId && it.ContractId == contractId)
                .ToArrayAsync(ct))
            .OfType<EavAssociation>()
            .ToArray();

        return TypeAttributes;
    }

    protected async Task<ICollection<EavStateBehavior>> GetTypeStateBehaviorsAsync(DataContext dc, long contractId,
        long categoryId, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        TypeAttributes ??= await GetTypeAttributesAsync(dc, contractId, categoryId, ct);

        var typeAttributeIds = TypeAttributes.GetIds().ToHashSet();

        // Returns only behaviours whose association id is in the hash set, each with its
        // association and state loaded.
        return (await dc.Set<SRCategoryAttributeStateBehavior>()
                .Include(it => it.Association)
                .Include(it => it.State)
                .AsNoTrackingWithIdentityResolution()
                .Where(it => typeAttributeIds.Contains(it.Association.Id))
                .ToArrayAsync(ct))
            .OfType<EavStateBehavior>()
            .ToArray();
    }
}
