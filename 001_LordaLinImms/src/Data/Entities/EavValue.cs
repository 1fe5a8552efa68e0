using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

#if ENTITY_IEAVVALUE_COPY // one-of-several copy: Data/IEavValue.cs holds the fuller IEavValue its callers use; EavValue<T> implements that one
/// <summary>
/// Non-generic surface of an EAV value.
/// </summary>
public interface IEavValue
{
    /// <summary>
    /// Gets or sets the underlying typed value.
    /// </summary>
    object? Value { get; set; }
} // interface: IEavValue
#endif

/// <summary>
/// Base class for a typed EAV value assigned to an attribute.
/// </summary>
public abstract class EavValue<T> : EntityWithId, IHasUUID, IEavValue
{
    private EavAttribute? _attribute;
    private string? _uuid;

    /// <summary>
    /// Gets or sets the underlying typed value.
    /// </summary>
    public abstract T? Value { get; set; }

    /// <summary>
    /// Non-generic access to <see cref="Value"/>.
    /// </summary>
    object? IEavValue.Value
    {
        get => Value;
        // A null object maps to default(T); any other value must already be a T, or the cast
        // throws InvalidCastException.
        set => Value = value is null ? default : (T?)value;
    }

    /// <summary>
    /// Gets or sets the attribute id that owns this value.
    /// </summary>
    public long? AttributeId { get; set; }

    /// <summary>
    /// Gets or sets the attribute reference.
    /// </summary>
    public EavAttribute? Attribute
    {
        get => _attribute;
        set => SetProperty( ref _attribute, value );
    }

    /// <summary>
    /// Gets or sets the UUID of this EAV value.
    /// </summary>
    [MaxLength( 36 )]
    public string? Uuid
    {
        get => _uuid;
        set => SetProperty( ref _uuid, value );
    }

    /// <summary>
    /// Runs the base configuration first, then adds the attribute relation on top of it.
    /// </summary>
    protected void Configure<TEntity, TValue>( EntityTypeBuilder<TEntity> entity ) where TEntity : EavValue<TValue>
    {
        Configure<TEntity>( entity );

        // Deleting an attribute also deletes every value stored for it.
        entity
            .HasOne<EavAttribute>( p => p.Attribute )
            .WithMany()
            .HasForeignKey( p => p.AttributeId )
            .OnDelete( DeleteBehavior.Cascade );
    }
} // class: EavValue
