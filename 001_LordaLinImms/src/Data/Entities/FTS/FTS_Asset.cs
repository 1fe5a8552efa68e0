/*
 * Maps an asset search row with name, tag, serial number, cost code and job strings, keyed by the
 * inherited RowId; Configure stores Match in a column named "FTS_Asset", taken from nameof.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities.FTS;

public class FTS_Asset : FTS_EntityBase,
    IEntityTypeConfiguration<FTS_Asset>
{
    public string? Name { get; set; }
    public string? Tag { get; set; }
    public string? SerialNum { get; set; }
    public string? CostCode { get; set; }
    public string? Job { get; set; }

    public void Configure(EntityTypeBuilder<FTS_Asset> entity)
    {
        entity.HasKey(fts => fts.RowId);
        entity.Property(fts => fts.Match).HasColumnName(nameof(FTS_Asset));
    }
}
