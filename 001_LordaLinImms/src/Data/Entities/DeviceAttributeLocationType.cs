/*
 * Attribute condition bound to a location type through a many-to-one link that has no collection
 * on the LocationType side.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class DeviceAttributeLocationType : EavAttributeCondition, IEntityTypeConfiguration<DeviceAttributeLocationType>
{
    public long? LocationTypeId { get; set; }
    public LocationType LocationType
    {
        get => locationType;
        set => SetProperty(ref locationType, value);
    }

    /// <summary>
    /// No base Configure call is made here, so this link is all this method adds.
    /// </summary>
    public void Configure(EntityTypeBuilder<DeviceAttributeLocationType> entity)
    {
        // Cascade means removing a location type also removes conditions that point at it.
        entity.HasOne(p => p.LocationType)
            .WithMany()
            .HasForeignKey(p => p.LocationTypeId)
            .OnDelete(DeleteBehavior.Cascade);
    }

    private LocationType locationType;
}
