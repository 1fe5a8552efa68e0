/*
 * Adds one symptom to a subscription's Symptoms filter, once for each subscription. Symptom keeps
 * no collection of these rows.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class SRSubscriptionSymptom : SRSubscriptionOption, IEntityTypeConfiguration<SRSubscriptionSymptom>
{
    private Symptom? symptom;

    public long? SymptomId { get; set; }
    public Symptom? Symptom { get => symptom; set => SetProperty(ref symptom, value); }

    public void Configure(EntityTypeBuilder<SRSubscriptionSymptom> entity)
    {
        base.Configure(entity);
        // Both links use ClientNoAction, so removing a subscription or a symptom does not clear or
        // delete these rows in the tracked context.
        entity.HasOne(p => p.Subscription).WithMany(p => p.Symptoms).HasForeignKey(p => p.SubscriptionId).OnDelete(DeleteBehavior.ClientNoAction);
        entity.HasOne(p => p.Symptom).WithMany().HasForeignKey(p => p.SymptomId).OnDelete(DeleteBehavior.ClientNoAction);
        entity.HasIndex(p => new { p.SubscriptionId, p.SymptomId }).IsUnique();
    }
}
