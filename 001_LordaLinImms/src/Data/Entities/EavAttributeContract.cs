/*
 * Links one attribute, typed by TEavAttribute, to one Contract through nullable foreign keys; the
 * protected generic Configure adds the Contract relationship to the base mapping for any derived
 * entity type.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    /// <summary>
    /// Records which release lines should have this attribute
    /// </summary>
    public abstract class EavAttributeContract<TEavAttribute> : EntityWithId, IHasContract where TEavAttribute : EavAttribute
    {
        private TEavAttribute? _attribute;
        private Contract? _contract;

        public long? AttributeId { get; set; }

        public TEavAttribute? Attribute { get => _attribute; set => SetProperty(ref _attribute, value); }

        public long? ContractId { get; set; }

        public Contract? Contract { get => _contract; set => SetProperty(ref _contract, value); }

        protected void Configure<TEntity>(EntityTypeBuilder<TEntity> entity) where TEntity : EavAttributeContract<TEavAttribute>
        {
            base.Configure(entity);
            // Restrict makes deleting a Contract fail while rows here still point to it; only the
            // Contract side is mapped in this method.
            entity.HasOne(p => p.Contract).WithMany().HasForeignKey(p => p.ContractId).OnDelete(DeleteBehavior.Restrict);
        }
    }
}
