/*
 * Gives FormTaskSetTemplate a WT-specific type whose empty Configure leaves mapping to EF
 * conventions and the base class.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities;

public class WTFormTaskSetTemplate : FormTaskSetTemplate,
    IEntityTypeConfiguration<WTFormTaskSetTemplate>
{
    public void Configure(EntityTypeBuilder<WTFormTaskSetTemplate> entity) { }
}
