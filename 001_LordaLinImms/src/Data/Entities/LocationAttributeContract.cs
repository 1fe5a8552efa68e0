/*
 * Links a LocationAttribute to a contract, inheriting the link's columns from EavAttributeContract
 * and configuring the attribute side here.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class LocationAttributeContract
        : EavAttributeContract<LocationAttribute>
        , IEntityTypeConfiguration<LocationAttributeContract>
    {

        public void Configure(EntityTypeBuilder<LocationAttributeContract> entity)
        {
            Configure<LocationAttributeContract>(entity);

                entity.HasOne(p => p.Attribute).WithMany(p => p.Contracts).HasForeignKey(p => p.AttributeId).OnDelete(DeleteBehavior.Cascade);
            // The unique pair allows a given attribute to be linked to a given contract at most
            // once, and deleting the attribute removes its links.
            entity.HasIndex(p => new { p.AttributeId, p.ContractId }).IsUnique(true);
        }
    }
}
