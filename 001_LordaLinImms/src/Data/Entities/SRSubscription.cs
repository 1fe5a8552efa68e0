/*
 * Defines a stored subscription row with an optional link to an SR, an optional link to the User
 * who created it, and many child collections that each link the subscription to one kind of item,
 * such as contracts, devices, locations or invoice states. Each navigation property writes its
 * private field through SetProperty, while the two foreign-key ids are plain auto-properties read
 * and written directly. Configure sets up only the two parent relationships. Each child type shown
 * here configures its own link back to this entity, matching the InverseProperty attributes on
 * these collections.
 */
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities
{
    /// <summary>
    /// Nothing in this class initialises the collections, so each stays null until it is assigned
    /// or loaded; code that adds to one must first create or load it.
    /// </summary>
    public class SRSubscription : EntityWithId, INamed,
        IEntityTypeConfiguration<SRSubscription>
    {
        /// <summary>
        /// Setters route every change through SetProperty; writing to a backing field directly
        /// skips that call.
        /// </summary>
        private ICollection<SRSubscriptionAtRiskMetric> _atRiskMetrics;
        private ICollection<SRSubscriptionSRCategory> _categories;
        private ICollection<SRSubscriptionContract> _contracts;
        private User _createdBy;
        private bool _createdByAdmin;
        private ICollection<SRSubscriptionDeviceType> _deviceTypes;
        private ICollection<SRSubscriptionDevice> _devices;
        private ICollection<SRSubscriptionEvent> _events;
        private ICollection<SRSubscriptionInvoiceStateReason> _invoiceStateReasons;
        private ICollection<SRSubscriptionInvoiceState> _invoiceStates;
        private ICollection<SRSubscriptionLocation> _locations;
        private string _name;
        private ICollection<SRSubscriptionPastDueMetric> _pastDueMetrics;
        private ICollection<SRSubscriptionPriority> _priorities;
        private SR _sr;
        private ICollection<SRSubscriptionSRStateReason> _stateReasons;
        private ICollection<SRSubscriptionSRState> _states;
        private ICollection<SRSubscriptionPerson> _subscribers;
        private ICollection<SRSubscriptionSymptom> _symptoms;
        private ICollection<SRSubscriptionWTStateReason> _wtStateReasons;
        private ICollection<SRSubscriptionWTState> _wtStates;

        /// <summary>
        /// InverseProperty names SRSubscriptionAtRiskMetric.Subscription as the other end of this
        /// collection. That class's Configure states the same pairing with WithMany(p =&gt;
        /// p.AtRiskMetrics), so a rename must touch both places.
        /// </summary>
        [InverseProperty(nameof(SRSubscriptionAtRiskMetric.Subscription))]
        public ICollection<SRSubscriptionAtRiskMetric> AtRiskMetrics
        {
            get => _atRiskMetrics;
            set => SetProperty(ref _atRiskMetrics, value);
        }

        [InverseProperty(nameof(SRSubscriptionSRCategory.Subscription))]
        public ICollection<SRSubscriptionSRCategory> Categories
        {
            get => _categories;
            set => SetProperty(ref _categories, value);
        }

        [InverseProperty(nameof(SRSubscriptionContract.Subscription))]
        public ICollection<SRSubscriptionContract> Contracts
        {
            get => _contracts;
            set => SetProperty(ref _contracts, value);
        }

        /// <summary>
        /// A null value means no creating user is recorded; Configure binds this key to CreatedBy.
        /// </summary>
        public long? CreatedById { get; set; }

        public User CreatedBy
        {
            get => _createdBy;
            set => SetProperty(ref _createdBy, value);
        }

        /// <summary>
        /// Stored as its own boolean column; nothing in this class ties its value to CreatedBy.
        /// </summary>
        public bool CreatedByAdmin
        {
            get => _createdByAdmin;
            set => SetProperty(ref _createdByAdmin, value);
        }

        [InverseProperty(nameof(SRSubscriptionDeviceType.Subscription))]
        public ICollection<SRSubscriptionDeviceType> DeviceTypes
        {
            get => _deviceTypes;
            set => SetProperty(ref _deviceTypes, value);
        }

        [InverseProperty(nameof(SRSubscriptionDevice.Subscription))]
        public ICollection<SRSubscriptionDevice> Devices
        {
            get => _devices;
            set => SetProperty(ref _devices, value);
        }

        [InverseProperty(nameof(SRSubscriptionEvent.Subscription))]
        public ICollection<SRSubscriptionEvent> Events
        {
            get => _events;
            set => SetProperty(ref _events, value);
        }

        [InverseProperty(nameof(SRSubscriptionInvoiceStateReason.Subscription))]
        public ICollection<SRSubscriptionInvoiceStateReason> InvoiceStateReasons
        {
            get => _invoiceStateReasons;
            set => SetProperty(ref _invoiceStateReasons, value);
        }

        [InverseProperty(nameof(SRSubscriptionInvoiceState.Subscription))]
        public ICollection<SRSubscriptionInvoiceState> InvoiceStates
        {
            get => _invoiceStates;
            set => SetProperty(ref _invoiceStates, value);
        }

        [InverseProperty(nameof(SRSubscriptionLocation.Subscription))]
        public ICollection<SRSubscriptionLocation> Locations
        {
            get => _locations;
            set => SetProperty(ref _locations, value);
        }

        /// <summary>
        /// Gives the Name column a length of 1000 in the model; the setter does not shorten longer
        /// values.
        /// </summary>
        [MaxLength(1000)]
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        [InverseProperty(nameof(SRSubscriptionPastDueMetric.Subscription))]
        public ICollection<SRSubscriptionPastDueMetric> PastDueMetrics
        {
            get => _pastDueMetrics;
            set => SetProperty(ref _pastDueMetrics, value);
        }

        [InverseProperty(nameof(SRSubscriptionPriority.Subscription))]
        public ICollection<SRSubscriptionPriority> Priorities
        {
            get => _priorities;
            set => SetProperty(ref _priorities, value);
        }

        /// <summary>
        /// Nullable key that Configure binds to Sr and to the SR side's Subscriptions collection.
        /// </summary>
        public long? SrId { get; set; }

        public SR Sr
        {
            get => _sr;
            set => SetProperty(ref _sr, value);
        }

        [InverseProperty(nameof(SRSubscriptionSRStateReason.Subscription))]
        public ICollection<SRSubscriptionSRStateReason> StateReasons
        {
            get => _stateReasons;
            set => SetProperty(ref _stateReasons, value);
        }

        [InverseProperty(nameof(SRSubscriptionSRState.Subscription))]
        public ICollection<SRSubscriptionSRState> States
        {
            get => _states;
            set => SetProperty(ref _states, value);
        }

        [InverseProperty(nameof(SRSubscriptionPerson.Subscription))]
        public ICollection<SRSubscriptionPerson> Subscribers
        {
            get => _subscribers;
            set => SetProperty(ref _subscribers, value);
        }

        [InverseProperty(nameof(SRSubscriptionSymptom.Subscription))]
        public ICollection<SRSubscriptionSymptom> Symptoms
        {
            get => _symptoms;
            set => SetProperty(ref _symptoms, value);
        }

        [InverseProperty(nameof(SRSubscriptionWTStateReason.Subscription))]
        public ICollection<SRSubscriptionWTStateReason> WtStateReasons
        {
            get => _wtStateReasons;
            set => SetProperty(ref _wtStateReasons, value);
        }

        [InverseProperty(nameof(SRSubscriptionWTState.Subscription))]
        public ICollection<SRSubscriptionWTState> WtStates
        {
            get => _wtStates;
            set => SetProperty(ref _wtStates, value);
        }

        /// <summary>
        /// Applies the inherited generic configuration first and then adds the two parent
        /// relationships. The child collections are left to each child type's own Configure.
        /// </summary>
        public void Configure(EntityTypeBuilder<SRSubscription> entity)
        {
            Configure<SRSubscription>(entity);

          // User has no inverse collection here, so WithMany() is empty. Cascade means deleting a
          // user deletes every subscription whose CreatedById matches it, and the children's own
          // cascade rules then remove the link rows of the types shown here.
          entity
            .HasOne(p => p.CreatedBy)
            .WithMany()
            .HasForeignKey(p => p.CreatedById)
            .OnDelete(DeleteBehavior.Cascade);

          // Pairs SrId with SR.Subscriptions; deleting an SR cascades to its subscriptions in the
          // same way.
          entity
            .HasOne(p => p.Sr)
            .WithMany(p => p.Subscriptions)
            .HasForeignKey(p => p.SrId)
            .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
