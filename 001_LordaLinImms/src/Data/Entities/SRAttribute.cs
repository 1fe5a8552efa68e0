/*
 * Declares the SR attribute type on the EAV base. Its EF Core configuration adds no mappings.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class SRAttribute : EavAttribute, IEntityTypeConfiguration<SRAttribute>
{
    public void Configure(EntityTypeBuilder<SRAttribute> entity)
    {

    }
}
