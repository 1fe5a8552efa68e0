/*
 * Abstract base for link-type entities carrying a name, description, directed flag, from and to
 * labels, disabled flag, UUID and audit fields. It maps nothing by itself. A concrete subclass
 * calls the protected Configure from its own configuration, which applies the inherited base setup
 * and then the audit-user relations and uniqueness indexes. Timestamps and audit users are plain
 * settable values, and nothing in this class fills them in.
 */
using System.ComponentModel.DataAnnotations;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public abstract class EntityLinkType : EntityWithId, IHasUUID, INamed, IDescribed, ICanBeDisabled, IHasLastModified
{
    private DateTime? _created;
    private User? _createdBy;
    private string? _description;
    private bool _directed;
    private bool _disabled;
    private string? _fromLabel;
    private DateTime? _lastModified;
    private string? _name;
    private string? _toLabel;
    private DateTime? _updated;
    private User? _updatedBy;
    private string? _uuid;

    public DateTime? Created
    {
        get => _created;
        set => SetProperty( ref _created, value );
    }

    public long? CreatedById { get; set; }

    public User? CreatedBy
    {
        get => _createdBy;
        set => SetProperty( ref _createdBy, value );
    }

    [MaxLength( 4000 )]
    public string? Description
    {
        get => _description;
        set => SetProperty( ref _description, value );
    }

    public bool Directed
    {
        get => _directed;
        set => SetProperty( ref _directed, value );
    }

    public bool Disabled
    {
        get => _disabled;
        set => SetProperty( ref _disabled, value );
    }

    public string? FromLabel
    {
        get => _fromLabel;
        set => SetProperty( ref _fromLabel, value );
    }

    public DateTime? LastModified
    {
        get => _lastModified;
        set => SetProperty( ref _lastModified, value );
    }

    public string? Name
    {
        get => _name;
        set => SetProperty( ref _name, value );
    }

    public string? ToLabel
    {
        get => _toLabel;
        set => SetProperty( ref _toLabel, value );
    }

    public DateTime? Updated
    {
        get => _updated;
        set => SetProperty( ref _updated, value );
    }

    public long? UpdatedById { get; set; }

    public User? UpdatedBy
    {
        get => _updatedBy;
        set => SetProperty( ref _updatedBy, value );
    }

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
    /// Each concrete subclass must call this with its own type as T so the relations and indexes
    /// land on that entity.
    /// </summary>
    protected void Configure<T>( EntityTypeBuilder<T> entity ) where T : EntityLinkType
    {
        base.Configure<T>( entity );

        // Removing a user keeps the link type and sets CreatedById, and UpdatedById below, to
        // null.
        entity
            .HasOne<User>( p => p.CreatedBy )
            .WithMany()
            .HasForeignKey( p => p.CreatedById )
            .OnDelete( DeleteBehavior.SetNull );

        entity
            .HasOne<User>( p => p.UpdatedBy )
            .WithMany()
            .HasForeignKey( p => p.UpdatedById )
            .OnDelete( DeleteBehavior.SetNull );

        // The database rejects two link types with the same Uuid.
        entity
            .HasIndex( p => p.Uuid )
            .IsUnique();

        // Name is indexed on its own, not paired with a discriminator as in EntityCategory. Any
        // two rows of the configured entity with the same Name are rejected.
        entity
            .HasIndex( p => p.Name )
            .IsUnique();
    }
} // class: EntityLinkType
