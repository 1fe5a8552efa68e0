/*
 * Stores validation limits (min, max, a regex with its message) and a set of choices for one owner
 * identified by OwnerSyncId. That number is unique in the table and is also the whole composite
 * key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities;

public class ValueRange : DataEntity, IHasCompositeKey, IEntityTypeConfiguration<ValueRange>
{

    /// <summary>
    /// The only identity used by CompositeKey and the unique index.
    /// </summary>
    long ownerSyncId;
    public long OwnerSyncId
    {
        get => ownerSyncId;
        set => SetProperty(ref ownerSyncId, value);
    }


    ICollection<ValueRangeAttributeChoice> choices;
    [InverseProperty(nameof(ValueRangeAttributeChoice.ValueRange))]
    public ICollection<ValueRangeAttributeChoice> Choices
    {
        get => choices;
        set => SetProperty(ref choices, value);
    }


    /// <summary>
    /// Kept as text. No parsing or comparison of Min and Max happens in this type.
    /// </summary>
    string max;
    public string Max
    {
        get => max;
        set => SetProperty(ref max, value);
    }


    string min;
    public string Min
    {
        get => min;
        set => SetProperty(ref min, value);
    }


    string regex;
    public string Regex
    {
        get => regex;
        set => SetProperty(ref regex, value);
    }


    string regexMessage;
    public string RegexMessage
    {
        get => regexMessage;
        set => SetProperty(ref regexMessage, value);
    }


    /// <summary>
    /// Combines a fixed label with OwnerSyncId. For example, owner 42 yields a key built from the
    /// label and 42.
    /// </summary>
    public object CompositeKey => UniqueKey.CompositeOf("ValueRange.OwnerSyncId", OwnerSyncId);

    /// <summary>
    /// Returns the query unchanged because the key reads only a column on this row and no
    /// navigation needs loading.
    /// </summary>
    public IQueryable<DataEntity> IncludeCompositeKey(IQueryable<DataEntity> q) => q;

    /// <summary>
    /// Applies Configuration during creation of the database
    /// </summary>
    /// <param name="entity"></param>
    public void Configure(EntityTypeBuilder<ValueRange> entity)
    {
        Configure<ValueRange>(entity);
        // Each owner can have only one value range.
        entity.HasIndex(p => p.OwnerSyncId).IsUnique();
    }

}
