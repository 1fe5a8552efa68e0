/*
 * Models a named, numbered service budget tied to a contract, with an allotted Price, a start and
 * end window, audit stamps, and collections of link rows to categories and locations. Configure
 * layers the inherited mapping, the owned Price and three foreign keys. Its delete rules decide
 * what a removal takes with it: dropping a contract deletes its budgets, while a referenced user
 * cannot be deleted. Each navigation has a nullable id property beside it that holds the foreign
 * key, and those ids are auto-properties that bypass SetProperty.
 */
using System;
using LordaLin.Imms.Client;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class ServiceBudget : EntityWithId, INamed, IEntityTypeConfiguration<ServiceBudget>
    {
        private Price _allotted;
        private System.Collections.Generic.ICollection<ServiceBudgetCategory> _categories;
        private Contract _contract;
        private DateTime? _created;
        private User _createdBy;
        private DateTime? _end;
        private System.Collections.Generic.ICollection<ServiceBudgetLocation> _locations;
        private string _name;
        private string _number;
        private DateTime? _start;
        private DateTime? _updated;
        private User _updatedBy;

        public Price Allotted
        {
            get { return _allotted; }
            set { this.SetProperty(ref _allotted, value, nameof(Allotted)); }
        }

        /// <summary>
        /// Pairs this collection with ServiceBudgetCategory.ServiceBudget, the same pair that the
        /// link entity's fluent mapping names, so both describe one relationship.
        /// </summary>
        [InverseProperty(nameof(ServiceBudgetCategory.ServiceBudget))]
        public System.Collections.Generic.ICollection<ServiceBudgetCategory> Categories
        {
            get { return _categories; }
            set { this.SetProperty(ref _categories, value, nameof(Categories)); }
        }

        public long? ContractId { get; set; }

        public Contract Contract
        {
            get { return _contract; }
            set { this.SetProperty(ref _contract, value, nameof(Contract)); }
        }

        public DateTime? Created
        {
            get { return _created; }
            set { this.SetProperty(ref _created, value, nameof(Created)); }
        }

        public long? CreatedById { get; set; }

        public User CreatedBy
        {
            get { return _createdBy; }
            set { this.SetProperty(ref _createdBy, value, nameof(CreatedBy)); }
        }

        public DateTime? End
        {
            get { return _end; }
            set { this.SetProperty(ref _end, value, nameof(End)); }
        }

        /// <summary>
        /// Likewise paired with ServiceBudgetLocation.ServiceBudget, and those link rows are
        /// deleted along with their budget.
        /// </summary>
        [InverseProperty(nameof(ServiceBudgetLocation.ServiceBudget))]
        public System.Collections.Generic.ICollection<ServiceBudgetLocation> Locations
        {
            get { return _locations; }
            set { this.SetProperty(ref _locations, value, nameof(Locations)); }
        }

        public string Name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, nameof(Name)); }
        }

        public string Number
        {
            get { return _number; }
            set { this.SetProperty(ref _number, value, nameof(Number)); }
        }

        public DateTime? Start
        {
            get { return _start; }
            set { this.SetProperty(ref _start, value, nameof(Start)); }
        }

        public DateTime? Updated
        {
            get { return _updated; }
            set { this.SetProperty(ref _updated, value, nameof(Updated)); }
        }

        public long? UpdatedById { get; set; }

        public User UpdatedBy
        {
            get { return _updatedBy; }
            set { this.SetProperty(ref _updatedBy, value, nameof(UpdatedBy)); }
        }

        public void Configure(EntityTypeBuilder<ServiceBudget> entity)
        {
            // Runs the inherited generic mapping first so the owned type and relationships below
            // are added on top of it.
            Configure<ServiceBudget>(entity);

            // Allotted is an owned Price, so Price.Configure stores its columns in the budget's
            // own row.
            Price.Configure(entity.OwnsOne(p => p.Allotted));

            // With Cascade, deleting a Contract deletes its budgets and, in turn, their category
            // and location link rows. Contract exposes no collection of budgets, hence the empty
            // WithMany.
            entity.HasOne(p => p.Contract).WithMany().HasForeignKey(p => p.ContractId).OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);
            // Restrict on both audit users means a User still named as creator or updater of any
            // budget cannot be deleted until those references are cleared.
            entity.HasOne(p => p.CreatedBy).WithMany().HasForeignKey(p => p.CreatedById).OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);
            entity.HasOne(p => p.UpdatedBy).WithMany().HasForeignKey(p => p.UpdatedById).OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);
        }
    }
}
