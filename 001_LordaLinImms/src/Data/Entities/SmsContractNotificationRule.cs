/*
 * Defines an SMS notification rule owned by a contract. It holds four boolean flags, an optional
 * person, a notification time and a priority, plus a name, an order, a UUID and audit stamps. Its
 * mapping stores both enums as text, cascades deletes from its contract and from its person,
 * blocks deletion of the audit users, and makes Uuid unique across all rules.
 */
using System;
using LordaLin.Imms.Client;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class SmsContractNotificationRule : EntityWithId, IHasUUID, INamed, IHasOrder, IHasContract, IEntityTypeConfiguration<SmsContractNotificationRule>
    {
        /// <summary>
        /// The four bool flags are non-nullable, so each defaults to false and every row must store
        /// a value for them.
        /// </summary>
        private bool _assignee;
        private Contract _contract;
        private DateTime? _created;
        private User _createdBy;
        private bool _creator;
        private string _name;
        private SmsNotificationTime? _notificationTime;
        private bool _onCall;
        private int? _order;
        private Person _person;
        private PriorityEnum? _priorityEnum;
        private DateTime? _updated;
        private User _updatedBy;
        private string _uuid;
        private bool _watcher;

        public bool Assignee
        {
            get { return _assignee; }
            set { this.SetProperty(ref _assignee, value, nameof(Assignee)); }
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

        public bool Creator
        {
            get { return _creator; }
            set { this.SetProperty(ref _creator, value, nameof(Creator)); }
        }

        public string Name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, nameof(Name)); }
        }

        public SmsNotificationTime? NotificationTime
        {
            get { return _notificationTime; }
            set { this.SetProperty(ref _notificationTime, value, nameof(NotificationTime)); }
        }

        public bool OnCall
        {
            get { return _onCall; }
            set { this.SetProperty(ref _onCall, value, nameof(OnCall)); }
        }

        /// <summary>
        /// Order is nullable, and the model puts no uniqueness or range rule on it.
        /// </summary>
        public int? Order
        {
            get { return _order; }
            set { this.SetProperty(ref _order, value, nameof(Order)); }
        }

        public long? PersonId { get; set; }

        public Person Person
        {
            get { return _person; }
            set { this.SetProperty(ref _person, value, nameof(Person)); }
        }

        public PriorityEnum? PriorityEnum
        {
            get { return _priorityEnum; }
            set { this.SetProperty(ref _priorityEnum, value, nameof(PriorityEnum)); }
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

        /// <summary>
        /// MaxLength caps the column at 36 characters, and the unique index in Configure rejects a
        /// second rule with the same value.
        /// </summary>
        [MaxLength(36)]
        public string Uuid
        {
            get { return _uuid; }
            set { this.SetProperty(ref _uuid, value, nameof(Uuid)); }
        }

        public bool Watcher
        {
            get { return _watcher; }
            set { this.SetProperty(ref _watcher, value, nameof(Watcher)); }
        }

        public void Configure(EntityTypeBuilder<SmsContractNotificationRule> entity)
        {
            Configure<SmsContractNotificationRule>(entity);

            // Both enums are saved as their member names, so renaming a member of
            // SmsNotificationTime or PriorityEnum strands rows already stored under the old name.
            entity.Property(p => p.NotificationTime).HasConversion<string>();
            entity.Property(p => p.PriorityEnum).HasConversion<string>();

            // Contract.SmsNotificationRules is the inverse collection, and deleting a contract
            // deletes its rules.
            entity.HasOne(p => p.Contract).WithMany(p => p.SmsNotificationRules).HasForeignKey(p => p.ContractId).OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);
            // With Restrict, a user recorded as creator or updater cannot be deleted while any
            // rule still references them.
            entity.HasOne(p => p.CreatedBy).WithMany().HasForeignKey(p => p.CreatedById).OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);
            // Cascade here means deleting a Person also deletes every rule that names that person.
            entity.HasOne(p => p.Person).WithMany().HasForeignKey(p => p.PersonId).OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);
            entity.HasOne(p => p.UpdatedBy).WithMany().HasForeignKey(p => p.UpdatedById).OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

            // The database enforces this unique index, so a duplicate Uuid fails when changes are
            // saved, not when the property is set.
            entity.HasIndex(p => new { p.Uuid }).IsUnique();
        }
    }
}
