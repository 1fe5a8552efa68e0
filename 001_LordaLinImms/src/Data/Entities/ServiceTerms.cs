/*
 * Holds pricing terms for service work: owned Price values for estimated cost and initial trip
 * cost, a decimal multiplier, a labor rate collection and a link to payment terms. Its mapping
 * declares a string discriminator, so any entity deriving from it shares this table and is told
 * apart by the value in DataEntity.DiscriminatorColumn.
 */
using LordaLin.Imms.Client;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class ServiceTerms : EntityWithId, IEntityTypeConfiguration<ServiceTerms>
    {
        private Price _estimatedCost;
        private Price _initialTripCost;
        private System.Collections.Generic.ICollection<LaborRate> _laborRates;
        private PaymentTerms _paymentTerms;
        private decimal? _priceMultiplier;

        public Price EstimatedCost
        {
            get { return _estimatedCost; }
            set { this.SetProperty(ref _estimatedCost, value, nameof(EstimatedCost)); }
        }

        public Price InitialTripCost
        {
            get { return _initialTripCost; }
            set { this.SetProperty(ref _initialTripCost, value, nameof(InitialTripCost)); }
        }

        /// <summary>
        /// Only this attribute links LaborRate.ServiceTerms to the collection. Configure adds no
        /// fluent mapping for labor rates, so their delete behavior follows EF Core's defaults.
        /// </summary>
        [InverseProperty(nameof(LordaLin.Imms.Data.Entities.LaborRate.ServiceTerms))]
        public System.Collections.Generic.ICollection<LaborRate> LaborRates
        {
            get { return _laborRates; }
            set { this.SetProperty(ref _laborRates, value, nameof(LaborRates)); }
        }

        public long? PaymentTermsId { get; set; }

        public PaymentTerms PaymentTerms
        {
            get { return _paymentTerms; }
            set { this.SetProperty(ref _paymentTerms, value, nameof(PaymentTerms)); }
        }

        public decimal? PriceMultiplier
        {
            get { return _priceMultiplier; }
            set { this.SetProperty(ref _priceMultiplier, value, nameof(PriceMultiplier)); }
        }

        public void Configure(EntityTypeBuilder<ServiceTerms> entity)
        {
            Configure<ServiceTerms>(entity);

            entity.HasDiscriminator<string>(DataEntity.DiscriminatorColumn);

            // Restrict keeps a PaymentTerms row from being deleted while any terms still point at
            // it. PaymentTerms exposes no inverse collection.
            entity.HasOne(p => p.PaymentTerms).WithMany().HasForeignKey(p => p.PaymentTermsId).OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

            // Both costs are owned Price values mapped by the same helper, so their columns sit in
            // this table and are distinguished by navigation name.
            Price.Configure(entity.OwnsOne(p => p.EstimatedCost));
            Price.Configure(entity.OwnsOne(p => p.InitialTripCost));
        }
    }
}
