/*
 * Gives FormTaskTemplate a WT-specific type whose empty Configure leaves mapping to EF conventions
 * and the base class.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities;

public class WTFormTaskTemplate : FormTaskTemplate,
    IEntityTypeConfiguration<WTFormTaskTemplate>
{
    public void Configure(EntityTypeBuilder<WTFormTaskTemplate> entity) { }
}
