/*
 * Abstract base for type entities holding a name, description, disabled flag, UUID, last-modified
 * time and creation and update audit fields. Concrete subclasses map themselves by calling the
 * protected Configure with their own type. That call runs the inherited base setup and then links
 * CreatedBy and UpdatedBy to User. Unlike the link types, it declares no unique index on Name or
 * Uuid.
 */
using System.ComponentModel.DataAnnotations;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data.Entities;

public abstract class EntityType : EntityWithId, IHasUUID, INamed, IDescribed, IHasLastModified, ICanBeDisabled
{
    private DateTime? _created;
    private User? _createdBy;
    private string? _description;
    private bool _disabled;
    private DateTime? _lastModified;
    private string? _name;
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

    [MaxLength( 8000 )]
    public string? Description
    {
        get => _description;
        set => SetProperty( ref _description, value );
    }

    public bool Disabled
    {
        get => _disabled;
        set => SetProperty( ref _disabled, value );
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

    [MaxLength( 36 )]
    public string? Uuid
    {
        get => _uuid;
        set => SetProperty( ref _uuid, value );
    }

    /// <summary>
    /// T must be the concrete type being configured. The calls below bind CreatedById and
    /// UpdatedById as the foreign keys for the two User navigations.
    /// </summary>
    protected void Configure<T>( Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<T> entity ) where T : EntityType
    {
        base.Configure<T>( entity );

        // SetNull means removing a user keeps the type and clears the id that pointed to it.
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
    }
} // abstract class: EntityType
