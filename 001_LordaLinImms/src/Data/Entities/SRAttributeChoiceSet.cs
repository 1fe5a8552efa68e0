/*
 * Declares the choice set type for SR attributes. Its EF Core configuration is empty, so nothing
 * beyond conventions and annotations applies here.
 */
using System.ComponentModel.DataAnnotations;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class SRAttributeChoiceSet : ChoiceSet, IEntityTypeConfiguration<SRAttributeChoiceSet>
{
    public void Configure(EntityTypeBuilder<SRAttributeChoiceSet> entity)
    {

    }
}
