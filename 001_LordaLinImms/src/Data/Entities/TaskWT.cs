/*
 * Joins a task to a WT in an ordered many-to-many relationship, with OrderNum giving each
 * pairing's position. Deleting either the task or the WT cascades to the join row.
 */
namespace LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

public class TaskWT : EntityWithId, IEntityTypeConfiguration<TaskWT>
{
    /// <summary>
    /// Gives the position of this WT within the task's list; nothing here enforces uniqueness or a
    /// starting value.
    /// </summary>
    public int OrderNum { get => this.orderNum; set => this.SetProperty(ref this.orderNum, value); }
    private int orderNum;
    public long? TaskId { get; set; }
    public ImmsTask? Task { get => this.task; set => this.SetProperty(ref this.task, value); }
    private ImmsTask? task;
    public long? WtId { get; set; }
    public WT? Wt { get => this.wt; set => this.SetProperty(ref this.wt, value); }
    private WT? wt;

    public void Configure(EntityTypeBuilder<TaskWT> entity)
    {
        this.Configure<TaskWT>(entity);

        entity
            .HasOne(p => p.Task)
            .WithMany(p => p.Wts)
            .HasForeignKey(p => p.TaskId)
            .OnDelete(DeleteBehavior.Cascade);

        entity
            .HasOne(p => p.Wt)
            .WithMany(p => p.Tasks)
            .HasForeignKey(p => p.WtId)
            .OnDelete(DeleteBehavior.Cascade);

        // Each WT appears at most once per task.
        entity
            .HasIndex(p => new { p.TaskId, p.WtId })
            .IsUnique();
    }
}
