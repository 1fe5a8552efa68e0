/*
 * Defines a named, described category entity with creation and update audit fields, plus its EF
 * Core mapping. Categories share one table split by a string discriminator, so subclass rows sit
 * alongside each other. Configure runs the inherited base setup first, then adds the
 * discriminator, the audit-user relations and the indexes.
 */
using System.ComponentModel.DataAnnotations;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data.Entities;

public class EntityCategory : EntityWithId, INamed, IDescribed, IEntityTypeConfiguration<EntityCategory>
{
    private DateTime? _created;
    private User? _createdBy;
    private string? _description;
    private string? _name;
    private DateTime? _updated;
    private User? _updatedBy;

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

    public void Configure( Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<EntityCategory> entity )
    {
        Configure<EntityCategory>( entity );

        // The string discriminator column tells subclass rows apart in the shared table, and the
        // single-column index serves filtering by kind.
        entity.HasDiscriminator<string>( DataEntity.DiscriminatorColumn );
        entity
            .HasIndex( [ DataEntity.DiscriminatorColumn ] );

        // Deleting a user keeps the category and nulls CreatedById here, and UpdatedById below,
        // instead of removing it.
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

        // Names are unique per discriminator value. Two subclasses may each have a category called
        // Default, but one subclass may not have two.
        entity
            .HasIndex( [ DataEntity.DiscriminatorColumn, nameof( Name ) ] )
            .IsUnique();

        entity
            .HasIndex( [ DataEntity.DiscriminatorColumn, "Id" ] );
    }
} // class: EntityCategory
