/*
 * Links one task template to one task-set entity-state link, with two flags that say whether the
 * template is optional there and whether it repeats. Configure maps both parent references as
 * one-to-many relations that cascade on delete and forbids the same pair appearing twice.
 * Properties turns the two flags into a short display label.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.InteropServices;

namespace LordaLin.Imms.Data.Entities;

public class TaskSetEntityStateTaskTemplateLink : EntityWithId, IEntityTypeConfiguration<TaskSetEntityStateTaskTemplateLink>
{
    private bool optional = false;
    private ICollection<TaskToTaskTemplatePrecondition>? _preconditions;
    private bool repeating = false;
    private TaskSetEntityStateLink? link;
    private ImmsTaskTemplate? taskTemplate;

    public bool Optional
    {
        get => optional;
        set => SetProperty(ref optional, value);
    }

    /// <summary>
    /// Pairs this collection with the Link navigation on each precondition, so EF treats the two as
    /// ends of one relationship.
    /// </summary>
    [InverseProperty(nameof(TaskToTaskTemplatePrecondition.Link))]
    public ICollection<TaskToTaskTemplatePrecondition>? Preconditions
    {
        get => _preconditions;
        set => SetProperty(ref _preconditions, value);
    }
    /// <summary>
    /// Whether the item will replicate when completed.
    /// </summary>
    public bool Repeating
    {
        get => repeating;
        set => SetProperty(ref repeating, value);
    }
    public long? TaskSetEntityStateId { get; set; }
    /// <summary>
    /// Tells EF to read and write the link field directly for this navigation.
    /// </summary>
    [BackingField(nameof(link))]
    public TaskSetEntityStateLink? TaskSetEntityState
    {
        get => link;
        set => SetProperty(ref link, value);
    }
    public long? TaskTemplateId { get; set; }

    public ImmsTaskTemplate? TaskTemplate
    {
        get => taskTemplate;
        set => SetProperty(ref taskTemplate, value);
    }

    public void Configure(EntityTypeBuilder<TaskSetEntityStateTaskTemplateLink> entity)
    {
        Configure<TaskSetEntityStateTaskTemplateLink>(entity);

        entity.HasOne(p => p.TaskSetEntityState)
            .WithMany(p => p.TaskTemplates)
            .HasForeignKey(p => p.TaskSetEntityStateId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.TaskTemplate)
            .WithMany(p => p.TaskSetEntityStateLinks)
            .HasForeignKey(p => p.TaskTemplateId)
            .OnDelete(DeleteBehavior.Cascade);
        // Allows at most one row per state-link and template pair, so linking the same template to
        // the same state link again fails on save.
        entity.HasIndex(p => new { p.TaskSetEntityStateId, p.TaskTemplateId }).IsUnique();
    }

    public string? Properties
    {
        get
        {
            // Handles every case except both flags set: neither flag gives null, only Repeating
            // gives the Repeating text, and only Optional gives the Optional text. With both set,
            // the two texts are joined by a comma and a space.
            if (!Optional || !Repeating) {
                if (!Optional) {
                    if (!Repeating)
                        return null;
                    return AppResources.Repeating;
                }
                return AppResources.Optional;
            }
            return AppResources.Optional + ", " + AppResources.Repeating;
        }
    }
}
