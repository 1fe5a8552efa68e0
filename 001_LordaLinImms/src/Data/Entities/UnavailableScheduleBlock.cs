/*
 * Marks a span of time when a user is unavailable, with a category, a description, and
 * created/updated audit fields that point at users. The configuration sets different delete rules
 * for each reference. Removing the assignee or the category deletes the block. A user named only
 * as creator or updater cannot be deleted while the block exists.
 */
namespace LordaLin.Imms.Data.Entities;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

public class UnavailableScheduleBlock : EntityWithId, IEntityTypeConfiguration<UnavailableScheduleBlock>
{
    public long? AssigneeId { get; set; }
    public User? Assignee { get => this.assignee; set => this.SetProperty(ref this.assignee, value); }
    private User? assignee;
    public long? CategoryId { get; set; }
    public UnavailableBlockCategory? Category { get => this.category; set => this.SetProperty(ref this.category, value); }
    private UnavailableBlockCategory? category;
    /// <summary>
    /// Audit times and audit users are plain columns, and nothing here fills them in.
    /// </summary>
    public DateTime? Created { get => this.created; set => this.SetProperty(ref this.created, value); }
    private DateTime? created;
    public long? CreatedById { get; set; }
    public User? CreatedBy { get => this.createdBy; set => this.SetProperty(ref this.createdBy, value); }
    private User? createdBy;
    [MaxLength(8000)]
    public string? Description { get => this.description; set => this.SetProperty(ref this.description, value); }
    private string? description;
    /// <summary>
    /// Start and end are both optional, and no check keeps the end after the start.
    /// </summary>
    public DateTime? EndDateTime { get => this.endDateTime; set => this.SetProperty(ref this.endDateTime, value); }
    private DateTime? endDateTime;
    public DateTime? StartDateTime { get => this.startDateTime; set => this.SetProperty(ref this.startDateTime, value); }
    private DateTime? startDateTime;
    public DateTime? Updated { get => this.updated; set => this.SetProperty(ref this.updated, value); }
    private DateTime? updated;
    public long? UpdatedById { get; set; }
    public User? UpdatedBy { get => this.updatedBy; set => this.SetProperty(ref this.updatedBy, value); }
    private User? updatedBy;

    public void Configure(EntityTypeBuilder<UnavailableScheduleBlock> entity)
    {
        this.Configure<UnavailableScheduleBlock>(entity);

        // Deleting a user removes all of their unavailable blocks.
        entity
            .HasOne(p => p.Assignee)
            .WithMany()
            .HasForeignKey(p => p.AssigneeId)
            .OnDelete(DeleteBehavior.Cascade);

        // Deleting a category removes every block filed under it.
        entity
            .HasOne(p => p.Category)
            .WithMany()
            .HasForeignKey(p => p.CategoryId)
            .OnDelete(DeleteBehavior.Cascade);

        // Restrict keeps the audit history from vanishing with a user, so deleting that user fails
        // instead.
        entity
            .HasOne(p => p.CreatedBy)
            .WithMany()
            .HasForeignKey(p => p.CreatedById)
            .OnDelete(DeleteBehavior.Restrict);

        entity
            .HasOne(p => p.UpdatedBy)
            .WithMany()
            .HasForeignKey(p => p.UpdatedById)
            .OnDelete(DeleteBehavior.Restrict);
    }
}
