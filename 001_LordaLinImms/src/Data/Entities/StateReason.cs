/*
 * Defines named reasons that can be disabled and that belong to an EntityState, plus a generic
 * subclass that narrows State to a specific state type. Configure sets a string discriminator, so
 * StateReason and its subclasses share one table. Each reason hangs off State.Reasons with cascade
 * delete, and names are unique within a state.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class StateReason : EntityWithId, INamed, ICanBeDisabled, IEntityTypeConfiguration<StateReason>
{
    private bool _disabled;
    private string _name;
    private EntityState _state;

    public bool Disabled
    {
        get => _disabled;
        set => SetProperty(ref _disabled, value);
    }

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    public long? StateId { get; set; }

    public EntityState State
    {
        get => _state;
        set => SetProperty(ref _state, value);
    }

    public void Configure(EntityTypeBuilder<StateReason> entity)
    {
        base.Configure(entity);
        entity.HasDiscriminator<string>(DataEntity.DiscriminatorColumn); // TPH
        entity.HasOne(p => p.State) // State
            .WithMany(p => p.Reasons)
            .HasForeignKey(p => p.StateId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasIndex(p => new { p.Name, p.StateId }).IsUnique();
    }
}

public class StateReason<TEntityState> : StateReason where TEntityState : EntityState
{
    public new TEntityState State
    {
        // The cast throws InvalidCastException when the stored State is not a TEntityState. The
        // setter needs no cast because TEntityState derives from EntityState.
        get => (TEntityState)base.State;
        set => base.State = value;
    }
}
