/*
 * A resource usage with no extra data: Configure only links each row to its update's
 * MiscellaneousUsages collection, so deleting the update deletes the usage.
 */
using LordaLin.Imms.Client;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities;

public class MiscellaneousUsage: ResourceUsage, IEntityTypeConfiguration<MiscellaneousUsage>
{
    public void Configure(EntityTypeBuilder<MiscellaneousUsage> entity)
    {
        base.Configure(entity);

        entity.HasOne(p => p.Update).WithMany(p => p.MiscellaneousUsages).HasForeignKey(p => p.UpdateId).OnDelete(DeleteBehavior.Cascade);

    }
}
