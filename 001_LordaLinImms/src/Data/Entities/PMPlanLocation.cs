/*
 * Join row tying a PMPlan to one Location through the inherited plan link. Configure cascades
 * deletes from both sides and keeps each plan–location pair unique.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class PMPlanLocation : PMPlanScope, IEntityTypeConfiguration<PMPlanLocation>
{
    private Location? _location;

    public long? LocationId { get; set; }
    public Location? Location { get => _location; set => SetProperty(ref _location, value); }

    /// <summary>
    /// PMPlanScope defines no Configure, so base.Configure reaches the method it inherits. Removing
    /// the plan or the location removes this row.
    /// </summary>
    public new void Configure(EntityTypeBuilder<PMPlanLocation> entity)
    {
        base.Configure(entity);
        entity.HasOne(p => p.Plan).WithMany(p => p.Locations).HasForeignKey(p => p.PlanId).OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.Location).WithMany(p => p.PmPlanLocations).HasForeignKey(p => p.LocationId).OnDelete(DeleteBehavior.Cascade);
        entity.HasIndex(p => new { p.PlanId, p.LocationId }).IsUnique();
    }
}
