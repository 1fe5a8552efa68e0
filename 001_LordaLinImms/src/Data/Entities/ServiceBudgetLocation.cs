/*
 * Joins one service budget to one Location as a separate row. Configure ties both ends with
 * cascading deletes, so removing the location or the budget also removes the link.
 */
using LordaLin.Imms.Client;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class ServiceBudgetLocation : EntityWithId, IEntityTypeConfiguration<ServiceBudgetLocation>
    {
        private Location _location;
        private ServiceBudget _serviceBudget;

        public long? LocationId { get; set; }

        public Location Location
        {
            get { return _location; }
            set { this.SetProperty(ref _location, value, nameof(Location)); }
        }

        public long? ServiceBudgetId { get; set; }

        public ServiceBudget ServiceBudget
        {
            get { return _serviceBudget; }
            set { this.SetProperty(ref _serviceBudget, value, nameof(ServiceBudget)); }
        }

        public void Configure(EntityTypeBuilder<ServiceBudgetLocation> entity)
        {
            Configure<ServiceBudgetLocation>(entity);

            // Pairs with Location.Locations on the location side and with ServiceBudget.Locations
            // on the budget side. Both foreign keys are nullable, so these relationships are
            // optional.
            entity.HasOne(p => p.Location).WithMany(p => p.Locations).HasForeignKey(p => p.LocationId).OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);
            entity.HasOne(p => p.ServiceBudget).WithMany(p => p.Locations).HasForeignKey(p => p.ServiceBudgetId).OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);
        }
    }
}
