/*
 * Extends an IMMS entity update with task-specific fields: progress, a reset flag, a new status
 * and an optional reason for that status.
 */
namespace LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

public class TaskUpdate : ImmsEntityUpdate, IEntityTypeConfiguration<TaskUpdate>
{
    public int? Progress { get => this.progress; set => this.SetProperty(ref this.progress, value); }
    private int? progress;
    public bool TaskReset { get => this.taskReset; set => this.SetProperty(ref this.taskReset, value); }
    private bool taskReset;
    public LordaLin.Imms.Client.TaskStatus? TaskStatus { get => this.taskStatus; set => this.SetProperty(ref this.taskStatus, value); }
    private LordaLin.Imms.Client.TaskStatus? taskStatus;
    public long? TaskStatusReasonId { get; set; }
    public TaskStatusReason? TaskStatusReason { get => this.taskStatusReason; set => this.SetProperty(ref this.taskStatusReason, value); }
    private TaskStatusReason? taskStatusReason;

    public void Configure(EntityTypeBuilder<TaskUpdate> entity)
    {
        this.Configure<TaskUpdate>(entity);

        // Saves the status enum as its name text, as the other enums in these entities are stored.
        entity
            .Property(p => p.TaskStatus)
            .HasConversion<string>();

        // With Restrict, a status reason still referenced by an update cannot be deleted, and the
        // delete fails instead of removing update history.
        entity
            .HasOne(p => p.TaskStatusReason)
            .WithMany()
            .HasForeignKey(p => p.TaskStatusReasonId)
            .OnDelete(DeleteBehavior.Restrict);
    }
}
