/*
 * Join row tying a PMPlan to one WorkForm through FormId. Configure maps it to PMPlan.Forms and
 * WorkForm.PmPlanWorkForms, with deletes cascading from both sides.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class PMPlanWorkForm : PMPlanScope, IEntityTypeConfiguration<PMPlanWorkForm>
{
    private WorkForm? _form;

    public long? FormId { get; set; }
    public WorkForm? Form { get => _form; set => SetProperty(ref _form, value); }

    public new void Configure(EntityTypeBuilder<PMPlanWorkForm> entity)
    {
        base.Configure(entity);
        entity.HasOne(p => p.Plan).WithMany(p => p.Forms).HasForeignKey(p => p.PlanId).OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.Form).WithMany(p => p.PmPlanWorkForms).HasForeignKey(p => p.FormId).OnDelete(DeleteBehavior.Cascade);
        // Unique per plan and form, so attaching the same form twice to one plan fails on save.
        entity.HasIndex(p => new { p.PlanId, p.FormId }).IsUnique();
    }


}
