/*
 * Binds a FieldBehavior to an SRField for a particular SRState under a particular
 * SRStateMachineLink. All four values are required, and Behavior and Field are stored as strings.
 * Both foreign keys point to one-way relations with cascading delete, so removing either the state
 * or the link removes these rows. The unique index over link, state and field allows a single
 * behavior per field for each state under each link.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;

namespace LordaLin.Imms.Data.Entities;

public class SRCategoryStateFieldBehavior : EntityWithId, IEntityTypeConfiguration<SRCategoryStateFieldBehavior>
{
    private FieldBehavior? _behavior;
    private SRField? _field;
    private SRState? _state;
    private SRStateMachineLink? _stateMachineLink;

    [Required]
    public FieldBehavior? Behavior
    {
        get { return _behavior; }
        set { SetProperty(ref _behavior, value); }
    }
    [Required]
    public SRField? Field
    {
        get { return _field; }
        set { SetProperty(ref _field, value); }
    }
    /// <summary>
    /// IMMS_SR_state
    /// </summary>
    [Required]
    public long StateId { get; set; }
    /// <summary>
    /// IMMS_SR_state
    /// </summary>
    public SRState State
    {
        get { return _state; }
        set { SetProperty(ref _state, value); }
    }
    /// <summary>
    /// IMMS_SR_state_machine_link
    /// </summary>
    [Required]
    public long StateMachineLinkId { get; set; }
    /// <summary>
    /// IMMS_SR_state_machine_link
    /// </summary>
    public SRStateMachineLink StateMachineLink
    {
        get { return _stateMachineLink; }
        set { SetProperty(ref _stateMachineLink, value); }
    }

    /// <summary>
    /// Configures the entity of type <see cref="SRCategoryStateFieldBehavior"/>.
    /// </summary>
    public void Configure(EntityTypeBuilder<SRCategoryStateFieldBehavior> entity)
    {
        Configure<SRCategoryStateFieldBehavior>(entity);

        // Base:
        /* Properties */
        entity.Property(p => p.Behavior)
            .HasConversion<string>(); 
        // Example: rows (link 3, state 5, Field A) and (link 3, state 6, Field A) can coexist, but
        // a second (link 3, state 5, Field A) breaks the unique index and fails on save.
        entity.Property(p => p.Field)
            .HasConversion<string>(); 
        /* Relations */
        entity.HasOne(p => p.State)
            .WithMany()
            .HasForeignKey(p => p.StateId)
            .OnDelete(DeleteBehavior.Cascade);
        // StateMachineLinkId leads the composite index, so queries that filter by link alone can
        // use it as well.
        entity.HasOne(p => p.StateMachineLink)
            .WithMany()
            .HasForeignKey(p => p.StateMachineLinkId)
            .OnDelete(DeleteBehavior.Cascade); 
        /* Indices */
        entity.HasIndex(p => new { p.StateMachineLinkId, p.StateId, p.Field })
            .IsUnique();   
    }
}
