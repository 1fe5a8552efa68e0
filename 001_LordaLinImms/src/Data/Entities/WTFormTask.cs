/*
 * Extends FormTask with an optional WT owner. A null WtId leaves the task unattached. When WtId is
 * set, the task appears in WT.FormTasks, and deleting that WT cascades to the task.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities;

public class WTFormTask : FormTask,
    IEntityTypeConfiguration<WTFormTask>
{
    private WT? wt;

    public long? WtId { get; set; }
    public WT? Wt
    {
        get => wt;
        set => SetProperty(ref wt, value);
    }

    public void Configure(EntityTypeBuilder<WTFormTask> entity)
    {
        base.Configure(entity);
        entity.HasOne(p => p.Wt)
                        .WithMany(p => p.FormTasks)
                        .HasForeignKey(p => p.WtId)
            .OnDelete(DeleteBehavior.Cascade);
        // The index is not unique, so one WT can own many tasks while lookups by WtId can still
        // use it.
        entity.HasIndex(p => p.WtId);
    }
}
