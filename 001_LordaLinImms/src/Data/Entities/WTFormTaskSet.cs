/*
 * Gives FormTaskSet a WT-specific type whose Configure adds no mapping, leaving EF conventions and
 * FormTaskSet's own declarations.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities;

public class WTFormTaskSet : FormTaskSet,
    IEntityTypeConfiguration<WTFormTaskSet>
{
    public void Configure(EntityTypeBuilder<WTFormTaskSet> entity) { }
}
