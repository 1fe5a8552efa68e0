/*
 * Adds an optional Geolocation to ImmsEntityUpdate and exposes StateUpdate as a
 * WTStateUpdateRecord. Configure adds no mapping of its own.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class WTUpdate :
    ImmsEntityUpdate,
    IEntityTypeConfiguration<WTUpdate>
{
    private Geolocation? geolocation;

    public Geolocation? Geolocation
    {
        get => geolocation;
        set => SetProperty(ref geolocation, value);
    }

    /// <summary>
    /// new hides the base property. The getter returns null when the stored record is some other
    /// type, and the setter writes straight through to the base.
    /// </summary>
    public new WTStateUpdateRecord? StateUpdate
    {
        get => base.StateUpdate as WTStateUpdateRecord;
        set => base.StateUpdate = value;
    }

    public void Configure(EntityTypeBuilder<WTUpdate> entity)
    {
    }
}
