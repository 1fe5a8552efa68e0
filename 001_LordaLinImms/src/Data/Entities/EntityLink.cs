using System.ComponentModel.DataAnnotations;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// Abstract typed edge between two records; concrete subclasses fix the endpoint and link types.
/// </summary>
public abstract class EntityLink<TFrom, TTo, TType> : EntityWithId, IHasUUID
    where TFrom : EntityWithId
    where TTo : EntityWithId
    where TType : EntityLinkType
{
    private string? _uuid;
    private TFrom? _from;
    private TTo? _to;
    private TType? _type;

    /// <summary>
    /// Gets or sets a UUID for this entity.
    /// </summary>
    [MaxLength( 36 )]
    public string? Uuid
    {
        get => _uuid;
        set => SetProperty( ref _uuid, value );
    }

    /// <summary>
    /// Gets or sets the FromId.
    /// </summary>
    public long? FromId { get; set; }

    /// <summary>
    /// Gets or sets the source.
    /// </summary>
    public TFrom? From
    {
        get => _from;
        set => SetProperty( ref _from, value );
    }

    /// <summary>
    /// Gets or sets the ToId.
    /// </summary>
    public long? ToId { get; set; }

    /// <summary>
    /// Gets or sets the destination.
    /// </summary>
    public TTo? To
    {
        get => _to;
        set => SetProperty( ref _to, value );
    }

    /// <summary>
    /// Gets or sets the TypeId.
    /// </summary>
    public long? TypeId { get; set; }

    /// <summary>
    /// Gets or sets the Type reference.
    /// </summary>
    public TType? Type
    {
        get => _type;
        set => SetProperty( ref _type, value );
    }
} // class: EntityLink
