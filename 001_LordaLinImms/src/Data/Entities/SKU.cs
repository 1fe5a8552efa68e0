/*
 * Describes an abstract stock-keeping unit as a set of properties plus the Entity Framework Core
 * mapping that concrete subclasses reuse. Each setter writes its backing field through SetProperty
 * with the property's name. A derived entity's configuration is expected to call the protected
 * generic Configure with its own builder, so the enum, owned-type and base mappings are applied to
 * its table.
 */
using LordaLin.Imms.Client;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public abstract class SKU : EntityWithId
    {
        private decimal? _perSKUAmount;
        private MeasureUnit? _perSKUUnits;
        private Dimensions _skuDimensions;
        private MeasureCategory? _skuMeasureCategory;
        private string _skuNumber;
        private SKUType? _skuType;
        private Weight _skuWeight;
        private string _upc;

        public decimal? PerSKUAmount
        {
            get { return _perSKUAmount; }
            set { this.SetProperty(ref _perSKUAmount, value, nameof(PerSKUAmount)); }
        }

        public MeasureUnit? PerSKUUnits
        {
            get { return _perSKUUnits; }
            set { this.SetProperty(ref _perSKUUnits, value, nameof(PerSKUUnits)); }
        }

        public Dimensions SkuDimensions
        {
            get { return _skuDimensions; }
            set { this.SetProperty(ref _skuDimensions, value, nameof(SkuDimensions)); }
        }

        public MeasureCategory? SkuMeasureCategory
        {
            get { return _skuMeasureCategory; }
            set { this.SetProperty(ref _skuMeasureCategory, value, nameof(SkuMeasureCategory)); }
        }

        public string SkuNumber
        {
            get { return _skuNumber; }
            set { this.SetProperty(ref _skuNumber, value, nameof(SkuNumber)); }
        }

        public SKUType? SkuType
        {
            get { return _skuType; }
            set { this.SetProperty(ref _skuType, value, nameof(SkuType)); }
        }

        public Weight SkuWeight
        {
            get { return _skuWeight; }
            set { this.SetProperty(ref _skuWeight, value, nameof(SkuWeight)); }
        }

        public string Upc
        {
            get { return _upc; }
            set { this.SetProperty(ref _upc, value, nameof(Upc)); }
        }

        /// <summary>
        /// Generic over the derived type so one mapping serves every subclass. SKU itself does not
        /// implement IEntityTypeConfiguration, so this runs only when a subclass calls it.
        /// </summary>
        protected void Configure<T>(EntityTypeBuilder<T> entity) where T : SKU
        {
            // Applies the inherited mappings before the SKU-specific ones below.
            base.Configure(entity);

            // The three enum properties are stored as their member names rather than as numbers,
            // so renaming an enum member leaves existing rows holding text that no longer matches.
            entity.Property(p => p.PerSKUUnits).HasConversion<string>();
            entity.Property(p => p.SkuMeasureCategory).HasConversion<string>();
            entity.Property(p => p.SkuType).HasConversion<string>();

            // Dimensions and Weight are owned values mapped through their own static Configure
            // helpers, so their columns live in the SKU row rather than in separate tables.
            Dimensions.Configure(entity.OwnsOne(p => p.SkuDimensions));
            Weight.Configure(entity.OwnsOne(p => p.SkuWeight));
        }
    }
}
