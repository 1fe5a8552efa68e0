/*
 * Declares the attribute group type for SR attributes. Its EF Core configuration adds nothing.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class SRAttributeGroup : AttributeGroup, IEntityTypeConfiguration<SRAttributeGroup>
{
    public void Configure(EntityTypeBuilder<SRAttributeGroup> entity)
    {

    }
}
