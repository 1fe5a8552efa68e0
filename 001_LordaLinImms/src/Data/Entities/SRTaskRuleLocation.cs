/*
 * Ties an SR task rule to one Location as a row in its own table, the location version of the
 * device and device type entries. Configure pairs the parent link with SRTaskRule.Locations and
 * cascades deletes from both the rule and the location. It also makes the (SrTaskRuleId,
 * LocationId) pair unique, so a location appears only once per rule.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class SRTaskRuleLocation : EntityWithId, IEntityTypeConfiguration<SRTaskRuleLocation>
{
    private Location _location;
    private SRTaskRule _srTaskRule;

    // Foreign key to Location
    public long? LocationId { get; set; }

    public Location Location
    {
        get => _location;
        set => SetProperty(ref _location, value);
    }

    // Foreign key to SRTaskRule (the parent)
    public long? SrTaskRuleId { get; set; }

    public SRTaskRule SrTaskRule
    {
        get => _srTaskRule;
        set => SetProperty(ref _srTaskRule, value);
    }

    public void Configure(EntityTypeBuilder<SRTaskRuleLocation> entity)
    {
        base.Configure(entity);
        entity.HasOne(p => p.Location) // Location
            .WithMany()
            .HasForeignKey(p => p.LocationId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.SrTaskRule) // Parent SRTaskRule
            .WithMany(p => p.Locations)
            .HasForeignKey(p => p.SrTaskRuleId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasIndex(p => new { p.SrTaskRuleId, p.LocationId }).IsUnique();
    }
}
