/*
 * Describes a reusable task-set definition: its name and description, the state machine it
 * follows, its entity-state links, its attribute choices and no-value attributes, the task sets
 * made from it, and who created and last updated it. Each collection is paired through
 * InverseProperty with the navigation on the child entity that points back here. Configure maps
 * the user references so that deleting a user only clears the id, and makes the template depend on
 * its state machine. It also stores all subtypes in one table, told apart by a string
 * discriminator column.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class TaskSetTemplate : TemplateBasedEntity, INamed, IDescribed, IEntityTypeConfiguration<TaskSetTemplate>
{
    private ICollection<TaskSetTemplateAttributeChoice>? _attributeChoices;
    private DateTime? created;
    private User? createdBy;
    private string? description;
    private ICollection<TaskSetEntityStateLink>? _entityStates;
    private string? name;
    private ICollection<TaskSetTemplateNoValueAttribute>? _noValueAttributes;
    private EntityStateMachine? stateMachine;
    private ICollection<TaskSet>? _taskSetTemplateInstances;
    private DateTime? updated;
    private User? updatedBy;

    [InverseProperty(nameof(TaskSetTemplateAttributeChoice.TaskSetTemplate))]
    public ICollection<TaskSetTemplateAttributeChoice>? AttributeChoices
    {
        get => _attributeChoices;
        set => SetProperty(ref _attributeChoices, value);
    }

    public DateTime? Created
    {
        get => created;
        set => SetProperty(ref created, value);
    }
    public long? CreatedById { get; set; }
    public User? CreatedBy
    {
        get => createdBy;
        set => SetProperty(ref createdBy, value);
    }

    /// <summary>
    /// Limits the description to 8000 characters, both in the column and for validation.
    /// </summary>
    [MaxLength(8000)]
    public string? Description
    {
        get => description;
        set => SetProperty(ref description, value);
    }
    [InverseProperty(nameof(TaskSetEntityStateLink.TaskSetTemplate))]
    public ICollection<TaskSetEntityStateLink>? EntityStates
    {
        get => _entityStates;
        set => SetProperty(ref _entityStates, value);
    }

    public string? Name
    {
        get => name;
        set => SetProperty(ref name, value);
    }

    [InverseProperty(nameof(TaskSetTemplateNoValueAttribute.TaskSetTemplate))]
    public ICollection<TaskSetTemplateNoValueAttribute>? NoValueAttributes
    {
        get => _noValueAttributes;
        set => SetProperty(ref _noValueAttributes, value);
    }
    public long? StateMachineId { get; set; }
    public EntityStateMachine? StateMachine
    {
        get => stateMachine;
        set => SetProperty(ref stateMachine, value);
    }

    /// <summary>
    /// Task sets whose TaskSetTemplate navigation points to this template.
    /// </summary>
    [InverseProperty(nameof(TaskSet.TaskSetTemplate))]
    public ICollection<TaskSet>? TaskSetTemplateInstances
    {
        get => _taskSetTemplateInstances;
        set => SetProperty(ref _taskSetTemplateInstances, value);
    }
    public DateTime? Updated
    {
        get => updated;
        set => SetProperty(ref updated, value);
    }
    public long? UpdatedById { get; set; }
    public User? UpdatedBy
    {
        get => updatedBy;
        set => SetProperty(ref updatedBy, value);
    }

    public void Configure(EntityTypeBuilder<TaskSetTemplate> entity)
    {
        Configure<TaskSetTemplate>(entity);

        // WithMany() with no argument means users hold no collection of the templates they
        // created. SetNull keeps the template when its user is deleted and clears CreatedById.
        entity.HasOne(p => p.CreatedBy)
            .WithMany()
            .HasForeignKey(p => p.CreatedById)
            .OnDelete(DeleteBehavior.SetNull);
        // Deleting a state machine deletes every template that uses it.
        entity.HasOne(p => p.StateMachine)
            .WithMany()
            .HasForeignKey(p => p.StateMachineId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.UpdatedBy)
            .WithMany()
            .HasForeignKey(p => p.UpdatedById)
            .OnDelete(DeleteBehavior.SetNull);

        // Table-per-hierarchy mapping: subtypes of this template share one table, and the column
        // named by DiscriminatorColumn records which type each row is. The index on the next line
        // speeds filtering by that type.
        entity.HasDiscriminator<string>(DiscriminatorColumn);

        entity.HasIndex(DiscriminatorColumn);
    }
}
