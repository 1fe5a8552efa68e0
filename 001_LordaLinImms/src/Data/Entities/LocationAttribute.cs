/*
 * Extends EavAttribute with the attribute's contract links and maps the type through the inherited
 * Configure.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class LocationAttribute
        : EavAttribute
        , IEntityTypeConfiguration<LocationAttribute>
    {
        private ICollection<LocationAttributeContract>? contracts;

        /// <summary>
        /// Pairs with LocationAttributeContract.Attribute; the foreign key and cascade delete for
        /// this link are set in LocationAttributeContract.Configure.
        /// </summary>
        [InverseProperty(nameof(LocationAttributeContract.Attribute))]
        public ICollection<LocationAttributeContract>? Contracts
        {
            get => contracts;
            set => SetProperty(ref contracts, value);
        }

        public void Configure(EntityTypeBuilder<LocationAttribute> entity)
        {
            Configure<LocationAttribute>(entity);
        }
    }
}
