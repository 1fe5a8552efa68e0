/*
 * Declares a location AttributeGroup whose Configure adds nothing, so EF maps it from inherited
 * members and conventions alone.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class LocationAttributeGroup
        : AttributeGroup
        , IEntityTypeConfiguration<LocationAttributeGroup>
    {

        public void Configure(EntityTypeBuilder<LocationAttributeGroup> entity)
        {
        }
    }
}
