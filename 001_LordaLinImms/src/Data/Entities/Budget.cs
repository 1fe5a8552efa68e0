/*
 * Holds a budget record as an Entity Framework Core entity that also describes its own table
 * mapping. Each mapped property is backed by a private field and writes through the base class's
 * SetProperty. Each nullable long Id property sits beside its navigation as that relationship's
 * foreign-key value. Configure is the IEntityTypeConfiguration hook: it starts from the base
 * mapping, then adds string conversions, four single-valued relationships with their delete rules,
 * and a unique Uuid index.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;

namespace LordaLin.Imms.Data.Entities
{
    public class Budget : EntityWithId, IHasUUID, INamed, IDescribed, IHasContract, IEntityTypeConfiguration<Budget>
    {
        private BudgetCalculationType? _calculationType;
        private Contract? _contract;
        private DateTime? _created;
        private User? _createdBy;
        /// <summary>
        /// Non-nullable, so the column is required and a new budget starts at zero days until this
        /// is set.
        /// </summary>
        private int _defaultLifeExpectancyDays;
        private string? _description;
        private Device? _device;
        private DateTime? _endDate;
        private ICollection<BudgetItem>? _items;
        private BudgetAssetLifetimeType? _lifeExpectancyType;
        private string _name;
        private DateTime? _startDate;
        private BudgetStatus? _status;
        private BudgetType? _type;
        private DateTime? _updated;
        private User? _updatedBy;
        private string? _uuid;

        public BudgetCalculationType? CalculationType
        {
            get { return _calculationType; }
            set { SetProperty(ref _calculationType, value); }
        }
        public long? ContractId { get; set; }
        public Contract? Contract
        {
            get { return _contract; }
            set { SetProperty(ref _contract, value); }
        }
        public DateTime? Created
        {
            get { return _created; }
            set { SetProperty(ref _created, value); }
        }
        public long? CreatedById { get; set; }
        public User? CreatedBy
        {
            get { return _createdBy; }
            set { SetProperty(ref _createdBy, value); }
        }
        public int DefaultLifeExpectancyDays
        {
            get { return _defaultLifeExpectancyDays; }
            set { SetProperty(ref _defaultLifeExpectancyDays, value); }
        }
        [MaxLength(8_000)]
        public string? Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }
        public long? DeviceId { get; set; }
        public Device? Device
        {
            get { return _device; }
            set { SetProperty(ref _device, value); }
        }
        public DateTime? EndDate
        {
            get { return _endDate; }
            set { SetProperty(ref _endDate, value); }
        }
        /// <summary>
        /// Pairs with BudgetItem.Budget, and BudgetItem.Configure names the same pair through
        /// WithMany(p =&gt; p.Items). EF therefore maps one relationship, and the two sides must be
        /// changed together.
        /// </summary>
        [InverseProperty(nameof(BudgetItem.Budget))]
        public ICollection<BudgetItem>? Items
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }
        public BudgetAssetLifetimeType? LifeExpectancyType
        {
            get { return _lifeExpectancyType; }
            set { SetProperty(ref _lifeExpectancyType, value); }
        }
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }
        public DateTime? StartDate
        {
            get { return _startDate; }
            set { SetProperty(ref _startDate, value); }
        }
        public BudgetStatus? Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }
        public BudgetType? Type
        {
            get { return _type; }
            set { SetProperty(ref _type, value); }
        }
        public DateTime? Updated
        {
            get { return _updated; }
            set { SetProperty(ref _updated, value); }
        }
        public long? UpdatedById { get; set; }
        public User? UpdatedBy
        {
            get { return _updatedBy; }
            set { SetProperty(ref _updatedBy, value); }
        }
        /// <summary>
        /// Thirty-six characters fits the hyphenated text form of a UUID. The unique index in
        /// Configure stops two budgets from sharing one.
        /// </summary>
        [MaxLength(36)]
        public string? Uuid
        {
            get { return _uuid; }
            set { SetProperty(ref _uuid, value); }
        }

        /// <summary>
        /// Runs when EF Core applies this configuration while building the model. base.Configure
        /// sets up whatever EntityWithId maps before the Budget-specific rules below are added.
        /// </summary>
        public void Configure(EntityTypeBuilder<Budget> entity)
        {
            base.Configure(entity);

            // Properties

            entity.Property(p => p.CalculationType).HasConversion<string>();
            entity.Property(p => p.LifeExpectancyType).HasConversion<string>();
            entity.Property(p => p.Status).HasConversion<string>();
            entity.Property(p => p.Type).HasConversion<string>();

            // Relationships

            entity.HasOne(p => p.Contract)
                .WithMany()
                .HasForeignKey(p => p.ContractId)
                .OnDelete(DeleteBehavior.Cascade);
            // Restrict: while a budget still references a user as creator or updater, or
            // references a device, that user or device cannot be deleted. Clear or reassign the
            // reference first.
            entity.HasOne(p => p.CreatedBy)
                .WithMany()
                .HasForeignKey(p => p.CreatedById)
                .OnDelete(DeleteBehavior.Restrict);
            entity.HasOne(p => p.Device)
                .WithMany()
                .HasForeignKey(p => p.DeviceId)
                .OnDelete(DeleteBehavior.Restrict);
            entity.HasOne(p => p.UpdatedBy)
                .WithMany()
                .HasForeignKey(p => p.UpdatedById)
                .OnDelete(DeleteBehavior.Restrict);

            // Indexes

            entity.HasIndex(p => p.Uuid).IsUnique();
        }
    }
}
