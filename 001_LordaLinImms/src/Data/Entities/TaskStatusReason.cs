/*
 * Holds a named reason that users can pick for a status, with creation and update stamps, a
 * last-modified time and a Disabled flag. Configure stores Status as text, links the creator and
 * updater users so that deleting a user clears the id, and requires names to be unique.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// Allows user to specify the nature of some status. For example, why a task or task set was cancelled.
/// </summary>
public class TaskStatusReason : EntityWithId, ICanBeDisabled, INamed, IHasLastModified, IEntityTypeConfiguration<TaskStatusReason>
{
    #region MEMBERS

    private DateTime? created;
    private User createdBy;
    /// <summary>
    /// New reasons start enabled.
    /// </summary>
    private bool disabled = false;
    private DateTime? lastModified;
    private string name;
    private TaskStatus? status;
    private DateTime? updated;
    private User? updatedBy;

    #endregion

    #region PROPERTIES

    public DateTime? Created
    {
        get => created;
        set => SetProperty(ref created, value);
    }
    public long? CreatedById { get; set; }
    public User CreatedBy
    {
        get => createdBy;
        set => SetProperty(ref createdBy, value);
    }

    public bool Disabled
    {
        get => disabled;
        set => SetProperty(ref disabled, value);
    }

    public DateTime? LastModified
    {
        get => lastModified;
        set => SetProperty(ref lastModified, value);
    }

    public string? Name
    {
        get => name;
        set => SetProperty(ref name, value);
    }

    /// <summary>
    /// Whether this status reason applies to tasks with the status specified, or task sets with a matching entity state name.
    /// </summary>
    public TaskStatus? Status
    {
        get => status;
        set => SetProperty(ref status, value);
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

    public void Configure(EntityTypeBuilder<TaskStatusReason> entity)
    {
        Configure<TaskStatusReason>(entity);

        // Stores the Status value in a text column, converted to and from its string form rather
        // than kept as a number.
        entity.Property(p => p.Status).HasConversion<String>();
        entity.HasOne(p => p.UpdatedBy).WithMany().HasForeignKey(p => p.UpdatedById).OnDelete(DeleteBehavior.SetNull);
        // Deleting the creating user keeps the reason and sets CreatedById to null, as the line
        // above does for the updater.
        entity.HasOne(p => p.CreatedBy).WithMany().HasForeignKey(p => p.CreatedById).OnDelete(DeleteBehavior.SetNull);

        // Two reasons cannot share a name, so saving a duplicate name fails.
        entity.HasIndex(p => p.Name).IsUnique();
    }

    #endregion
}
