/*
 * Joins one service budget to one SRCategory as a row of its own. Configure binds both ends with
 * cascading deletes, so the link disappears when either side is removed.
 */
using LordaLin.Imms.Client;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class ServiceBudgetCategory : EntityWithId, IEntityTypeConfiguration<ServiceBudgetCategory>
    {
        private SRCategory _category;
        private ServiceBudget _serviceBudget;

        public long? CategoryId { get; set; }

        public SRCategory Category
        {
            get { return _category; }
            set { this.SetProperty(ref _category, value, nameof(Category)); }
        }

        public long? ServiceBudgetId { get; set; }

        public ServiceBudget ServiceBudget
        {
            get { return _serviceBudget; }
            set { this.SetProperty(ref _serviceBudget, value, nameof(ServiceBudget)); }
        }

        public void Configure(EntityTypeBuilder<ServiceBudgetCategory> entity)
        {
            Configure<ServiceBudgetCategory>(entity);

            // On the category side the inverse collection is named ContractBudgets. Both foreign
            // keys are nullable, so a link row can exist with either end unset.
            entity.HasOne(p => p.Category).WithMany(p => p.ContractBudgets).HasForeignKey(p => p.CategoryId).OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);
            entity.HasOne(p => p.ServiceBudget).WithMany(p => p.Categories).HasForeignKey(p => p.ServiceBudgetId).OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);
        }
    }
}
