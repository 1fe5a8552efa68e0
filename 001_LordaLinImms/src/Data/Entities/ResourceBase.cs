/*
 * Abstract base for named, describable, disableable resources that carry a cost, an amount with a
 * unit and a unique identifier. Subclasses call its protected Configure from their own entity
 * configuration to map these shared columns.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities
{
    public abstract class ResourceBase: EntityWithId, IHasUUID, INamed, IDescribed, ICanBeDisabled
    {
        private Price? _cost;
        private string? _customModel;
        private string? _description;
        private bool _disabled;
        private string? _name;
        private decimal? _resourceAmount;
        private MeasureUnit? _uom;
        private string? _uuid;

        public Price? Cost { get => _cost; set => SetProperty(ref _cost, value); }

        [MaxLength(4096)]
        public string? CustomModel { get => _customModel; set => SetProperty(ref _customModel, value); }

        [MaxLength(4096)]
        public string? Description { get => _description; set => SetProperty(ref _description, value); }

        public bool Disabled { get => _disabled; set => SetProperty(ref _disabled, value); }

        [MaxLength(4096)]
        public string? Name { get => _name; set => SetProperty(ref _name, value); }

        public decimal? ResourceAmount { get => _resourceAmount; set => SetProperty(ref _resourceAmount, value); }

        public MeasureUnit? Uom { get => _uom; set => SetProperty(ref _uom, value); }        
        [MaxLength(36)]
        public string? Uuid { get => _uuid; set => SetProperty(ref _uuid, value); }

        /// <summary>
        /// Runs the inherited configuration first. It then stores Uom by its string name, maps Cost
        /// as an owned type shaped by Price.Configure, and adds a unique index so that no two rows
        /// can share one Uuid.
        /// </summary>
        protected void Configure<T>(EntityTypeBuilder<T> entity) where T : ResourceBase {
            base.Configure(entity);
            entity.Property(p => p.Uom).HasConversion<string>();
            Price.Configure(entity.OwnsOne(p => p.Cost));
            entity.HasIndex(p => p.Uuid).IsUnique();
        }
    } 
}
