/*
 * Declares a location ChoiceSet whose Configure adds nothing, so EF maps it from inherited members
 * and conventions alone.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class LocationAttributeChoiceSet
        : ChoiceSet
        , IEntityTypeConfiguration<LocationAttributeChoiceSet>
    {

        public void Configure(EntityTypeBuilder<LocationAttributeChoiceSet> entity)
        {
        }
    }
}
