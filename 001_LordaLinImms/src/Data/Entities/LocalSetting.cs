/*
 * Holds three nullable long sync markers; Configure only applies the inherited generic Configure,
 * adding no indexes or relationships of its own.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class LocalSetting : DataEntity, IEntityTypeConfiguration<LocalSetting>
{
    public long? LastSync { get; set => SetProperty(ref field, value); }

    public long? LastStaticDataSync { get; set => SetProperty(ref field, value); }

    public long? InitialPreload { get; set => SetProperty(ref field, value); }

    public void Configure(EntityTypeBuilder<LocalSetting> entity)
    {
        Configure<LocalSetting>(entity);
    }
}
