/*
 * Models a named state machine with audit fields, an optional default initial state, and
 * transitions that point back through MachineTransition.Machine. Configure applies the inherited
 * base setup, keeps machines in one table told apart by a string discriminator, and wires the
 * state and user relations. The generic subclass adds typed views over the same stored
 * navigations, so callers read them as specific state and transition types.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data.Entities;

public class EntityStateMachine : EntityWithId, INamed, IDescribed, IEntityTypeConfiguration<EntityStateMachine>
{
    private DateTime? _created;
    private User? _createdBy;
    private EntityState? _defaultInitialState;
    private string? _description;
    private string? _name;
    private ICollection<MachineTransition>? _transitions;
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

    public long? DefaultInitialStateId { get; set; }

    public EntityState? DefaultInitialState
    {
        get => _defaultInitialState;
        set => SetProperty( ref _defaultInitialState, value );
    }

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

    [InverseProperty( nameof( MachineTransition.Machine ) )]
    public ICollection<MachineTransition>? Transitions
    {
        get => _transitions;
        set => SetProperty( ref _transitions, value );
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

    public void Configure( Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<EntityStateMachine> entity )
    {
        Configure<EntityStateMachine>( entity );

        entity.HasDiscriminator<string>( DataEntity.DiscriminatorColumn );
        entity
            .HasIndex( [ DataEntity.DiscriminatorColumn ] );

        // Cascade means deleting the EntityState used as default initial state also deletes this
        // machine, rather than just clearing the reference.
        entity
            .HasOne<EntityState>( p => p.DefaultInitialState )
            .WithMany()
            .HasForeignKey( p => p.DefaultInitialStateId )
            .OnDelete( DeleteBehavior.Cascade );

        // Deleting a creating or updating user only nulls the matching id here.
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
} // class: EntityStateMachine

public class EntityStateMachine<TEntityState, TMachineTransition> : EntityStateMachine
    where TEntityState : EntityState
    where TMachineTransition : MachineTransition
{
    /// <summary>
    /// Hides the base property. The getter casts the stored state, so null passes through, but a
    /// default state of another EntityState subclass throws InvalidCastException.
    /// </summary>
    public new TEntityState? DefaultInitialState
    {
        get => (TEntityState?)base.DefaultInitialState;
        set => base.DefaultInitialState = value;
    }

    /// <summary>
    /// Cast is lazy, so a transition that is not a TMachineTransition throws only when enumeration
    /// reaches it. NotMapped keeps this view out of the EF model.
    /// </summary>
    [NotMapped]
    public IEnumerable<TMachineTransition>? TransitionView => Transitions?.Cast<TMachineTransition>();
} // class: EntityStateMachine<TEntityState, TMachineTransition>
