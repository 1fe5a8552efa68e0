/*
 * Maps a device search row with Uuid, Name, DisplayName and Description strings, keyed by RowId;
 * Configure stores Match in a column named "FTS_Device", taken from nameof.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities.FTS;

public class FTS_Device : FTS_EntityBase,
    IEntityTypeConfiguration<FTS_Device>
{
    public string? Uuid { get; set; }
    public string? Name { get; set; }
    public string? DisplayName { get; set; }
    public string? Description { get; set; }

    public void Configure(EntityTypeBuilder<FTS_Device> entity)
    {
        entity.HasKey(fts => fts.RowId);
        entity.Property(fts => fts.Match).HasColumnName(nameof(FTS_Device));
    }
}
