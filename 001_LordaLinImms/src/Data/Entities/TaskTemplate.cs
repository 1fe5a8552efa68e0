using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// Template for tasks, giving defaults such as durations, crew size and ordering that apply to the
/// task instances created from it.
/// </summary>
public class TaskTemplate : TemplateBasedEntity, INamed, IDescribed, IColored, IEntityTypeConfiguration<TaskTemplate>
{
    #region MEMBERS

    private bool allowPercentComplete;
    private bool allowSkip;
    private ICollection<TaskTemplateAttributeChoice>? _attributeChoices;
    private int? color;
    private DateTime? created;
    private User? createdBy;
    /// <summary>
    /// Durations are whole minutes, and both default to zero for a new template.
    /// </summary>
    private int defaultDurationMinutes = 0;
    private string? description;
    private ICollection<TaskTemplateEavInclude>? _eavIncludes;
    /// <summary>
    /// Nothing here checks that the minimum duration stays at or below the default duration, or
    /// that either one is non-negative.
    /// </summary>
    private int minimumDurationMinutes = 0;
    private string? name;
    private ICollection<TaskTemplateNoValueAttribute>? _noValueAttributes;
    private int normalCrewSize;
    /// <summary>
    /// Starts at zero, so templates with no order set all sort together at the top.
    /// </summary>
    private int orderNum = 0;
    private Permission? permission;
    private ICollection<Task>? _taskInstances;
    private TaskTemplateType? type;
    private DateTime? updated;
    private User? updatedBy;

    #endregion
    #region PROPERTIES

    /// <summary>
    /// Whether the instances of this task can allow setting the percentage of completion in addition to binary completed/not completed.
    /// </summary>
    public bool AllowPercentComplete
    {
        get => allowPercentComplete;
        set => SetProperty(ref allowPercentComplete, value);
    }
    /// <summary>
    /// Whether the instances of this task can be skipped by any crew member.
    /// </summary>
    public bool AllowSkip
    {
        get => allowSkip;
        set => SetProperty(ref allowSkip, value);
    }

    [InverseProperty(nameof(TaskTemplateAttributeChoice.TaskTemplate))]
    public ICollection<TaskTemplateAttributeChoice>? AttributeChoices
    {
        get => _attributeChoices;
        set => SetProperty(ref _attributeChoices, value);
    }

    public int? Color
    {
        get => color;
        set => SetProperty(ref color, value);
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
    /// The duration that instances of this task should last.
    /// </summary>
    public int DefaultDurationMinutes
    {
        get => defaultDurationMinutes;
        set => SetProperty(ref defaultDurationMinutes, value);
    }
    [MaxLength(8000)]
    public string? Description
    {
        get => description;
        set => SetProperty(ref description, value);
    }

    [InverseProperty(nameof(TaskTemplateEavInclude.TaskTemplate))]
    public ICollection<TaskTemplateEavInclude>? EavIncludes
    {
        get => _eavIncludes;
        set => SetProperty(ref _eavIncludes, value);
    }
    /// <summary>
    /// The minimum duration that instances of this task should last.
    /// </summary>
    public int MinimumDurationMinutes
    {
        get => minimumDurationMinutes;
        set => SetProperty(ref minimumDurationMinutes, value);
    }
    public string? Name
    {
        get => name;
        set => SetProperty(ref name, value);
    }

    [InverseProperty(nameof(TaskTemplateNoValueAttribute.TaskTemplate))]
    public ICollection<TaskTemplateNoValueAttribute>? NoValueAttributes
    {
        get => _noValueAttributes;
        set => SetProperty(ref _noValueAttributes, value);
    }
    /// <summary>
    /// The target size of the crew that the instances of this task should involve.
    /// </summary>
    public int NormalCrewSize
    {
        get => normalCrewSize;
        set => SetProperty(ref normalCrewSize, value);
    }
    /// <summary>
    /// This property provides the order that this task is intended to occur in relative to others.
    /// It is only one of the considerations that compete for attention. Therefore, it should not
    /// necessarily be interpreted as the default order, although tasks can of course be sorted by this field.
    /// 'orderNum' is never null as it is a better default to have tasks sorted to start at the top.
    /// </summary>
    public int OrderNum
    {
        get => orderNum;
        set => SetProperty(ref orderNum, value);
    }
    public long? PermissionId { get; set; }
    public Permission? Permission
    {
        get => permission;
        set => SetProperty(ref permission, value);
    }

    [InverseProperty(nameof(Task.TaskTemplate))]
    public ICollection<Task>? TaskInstances
    {
        get => _taskInstances;
        set => SetProperty(ref _taskInstances, value);
    }
    public long? TypeId { get; set; }

    public TaskTemplateType? Type
    {
        get => type;
        set => SetProperty(ref type, value);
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

    #endregion
    #region METHODS

    public void Configure(EntityTypeBuilder<TaskTemplate> entity)
    {
        // Base configuration runs first; the discriminator below lets subtypes share one table.
        Configure<TaskTemplate>(entity);

        entity.HasDiscriminator<string>(DiscriminatorColumn);
        // Indexed so that queries filtered to one subtype can avoid a full table scan.
        entity.HasIndex(DiscriminatorColumn);

        entity.HasOne(p => p.CreatedBy)
            .WithMany()
            .HasForeignKey(p => p.CreatedById)
            .OnDelete(DeleteBehavior.SetNull);
        // Deleting a permission leaves the template unrestricted instead of deleting it.
        entity.HasOne(p => p.Permission)
            .WithMany()
            .HasForeignKey(p => p.PermissionId)
            .OnDelete(DeleteBehavior.SetNull);
        // Deleting a template type deletes all of its templates, and through the cascades
        // configured on those templates, their state links.
        entity.HasOne(p => p.Type)
            .WithMany(p => p.Templates)
            .HasForeignKey(p => p.TypeId)
            .OnDelete(DeleteBehavior.Cascade);
        // Audit references are cleared rather than cascaded, so deleting a user never removes
        // templates.
        entity.HasOne(p => p.UpdatedBy)
            .WithMany()
            .HasForeignKey(p => p.UpdatedById)
            .OnDelete(DeleteBehavior.SetNull);
    }

    #endregion
}
