/*
 * An Entity Framework Core entity for a contract, where most properties keep their value in a
 * private field and are set through SetProperty. Each optional link is a pair: a nullable id
 * property and a navigation property. Configure ties each pair together and decides what happens
 * when the linked row is deleted. It also stores two enums as text and makes Uuid, Name and Number
 * unique. The get-only properties at the end combine status, billing flags and the external-number
 * setting into yes/no answers for callers.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities
{
    /// <summary>
    /// The class is both the entity and its own mapping. Configure is the method the model builder
    /// calls for IEntityTypeConfiguration&lt;Contract&gt;.
    /// </summary>
    public class Contract : EntityWithId, IHasUUID, INamed, INumbered, IDescribed, ICanBeDisabled, IHasLastModified,
        Microsoft.EntityFrameworkCore.IEntityTypeConfiguration<Contract>
    {
        #region FIELDS

        private bool allowBilling;
        private bool allowNonCustomerJobNumbers;
        private bool calculateTaskSchedule;
        private WorkCalendar? calendar;
        private ICollection<ContractFormTemplate>? contractFormTemplates;
        private Organization? contractingAgent;
        private Organization? contractor;
        private ContractServiceTerms? contractServiceTerms;
        private DateTime? created;
        private User? createdBy;
        private Organization? customer;
        private ICollection<ContractDefaultAssignee> defaultAssignees;
        private SRCategory? defaultCategory;
        private JobNumber? defaultJobNumber;
        private string? description;
        private ICollection<DeviceContract> devices;
        private bool disableAllNotifications;
        private bool disabled;
        private int? editingGracePeriod;
        private DateTime? endDate;
        private bool includeWorkProgressReport;
        private InvoiceStateMachine? invoiceStateMachine;
        private ICollection<ContractJobNumber> jobNumbers;
        private DateTime? lastModified;
        private bool limitActivityAssignees;
        private ICollection<ContractLocation> locations;
        private User? manager;
        private string? name;
        private string? number;
        private int? pastDueInterval;
        private int? pastDueNearDueTime;
        private int? pastDueStartTime;
        private ICollection<PrintoutRecipient> printoutRecipients;
        private ICollection<ContractPrintoutTemplate> printoutTemplates;
        private ICollection<Priority> priorities;
        private bool requestableAccess;
        private ICollection<SmsContractNotificationRule> smsNotificationRules;
        private SRExternalNumber? srExternalNumber;
        private bool srTaskRuleGenerations;
        private ContractSRTemplate? srTemplate;
        private DateTime? startDate;
        private ContractStatus? status;
        private bool template;
        private ICollection<ContractTemplateLink> templateLinks;
        private bool trackBillableLabor;
        private bool trackMaterialUsage;
        private bool trackMiscellaneousExpenses;
        private DateTime? updated;
        private User? updatedBy;
        private string? uuid;

        #endregion

        #region PROPERTIES
        public bool AllowBilling { get => allowBilling; set => SetProperty(ref allowBilling, value); }
        public bool AllowNonCustomerJobNumbers { get => allowNonCustomerJobNumbers; set => SetProperty(ref allowNonCustomerJobNumbers, value); }
        public bool CalculateTaskSchedule { get => calculateTaskSchedule; set => SetProperty(ref calculateTaskSchedule, value); }
        /// <summary>
        /// Foreign-key ids like this one are plain auto-properties and do not go through
        /// SetProperty. Configure pairs each with its navigation, and null means there is no link.
        /// </summary>
        public long? CalendarId { get; set; }
        public WorkCalendar? Calendar { get => calendar; set => SetProperty(ref calendar, value); }

        /// <summary>
        /// InverseProperty names the Contract navigation on the other entity as the far end of this
        /// collection. EF Core then builds one relationship, not two.
        /// </summary>
        [InverseProperty("Contract")]
        public ICollection<ContractFormTemplate>? ContractFormTemplates { get => contractFormTemplates; set => SetProperty(ref contractFormTemplates, value); }
        public long? ContractingAgentId { get; set; }
        public Organization? ContractingAgent { get => contractingAgent; set => SetProperty(ref contractingAgent, value); }
        public long? ContractorId { get; set; }
        public Organization? Contractor { get => contractor; set => SetProperty(ref contractor, value); }
        public ContractServiceTerms? ContractServiceTerms { get => contractServiceTerms; set => SetProperty(ref contractServiceTerms, value); }
        public DateTime? Created { get => created; set => SetProperty(ref created, value); }
        public long? CreatedById { get; set; }
        public User? CreatedBy { get => createdBy; set => SetProperty(ref createdBy, value); }
        public long? CustomerId { get; set; }
        public Organization? Customer { get => customer; set => SetProperty(ref customer, value); }

        [InverseProperty("Contract")]
        public ICollection<ContractDefaultAssignee> DefaultAssignees { get => defaultAssignees; set => SetProperty(ref defaultAssignees, value); }
        public long? DefaultCategoryId { get; set; }
        public SRCategory? DefaultCategory { get => defaultCategory; set => SetProperty(ref defaultCategory, value); }
        public long? DefaultJobNumberId { get; set; }
        public JobNumber? DefaultJobNumber { get => defaultJobNumber; set => SetProperty(ref defaultJobNumber, value); }
        /// <summary>
        /// MaxLength caps the column size and the validation length at 8000 characters.
        /// </summary>
        [MaxLength(8000)]
        public string? Description { get => description; set => SetProperty(ref description, value); }

        [InverseProperty("Contract")]
        public ICollection<DeviceContract> Devices { get => devices; set => SetProperty(ref devices, value); }
        public bool DisableAllNotifications { get => disableAllNotifications; set => SetProperty(ref disableAllNotifications, value); }
        public bool Disabled { get => disabled; set => SetProperty(ref disabled, value); }
        public int? EditingGracePeriod { get => editingGracePeriod; set => SetProperty(ref editingGracePeriod, value); }
        public DateTime? EndDate { get => endDate; set => SetProperty(ref endDate, value); }
        public bool IncludeWorkProgressReport { get => includeWorkProgressReport; set => SetProperty(ref includeWorkProgressReport, value); }
        public long? InvoiceStateMachineId { get; set; }
        public InvoiceStateMachine? InvoiceStateMachine { get => invoiceStateMachine; set => SetProperty(ref invoiceStateMachine, value); }

        [InverseProperty("Contract")]
        public ICollection<ContractJobNumber> JobNumbers { get => jobNumbers; set => SetProperty(ref jobNumbers, value); }
        public DateTime? LastModified { get => lastModified; set => SetProperty(ref lastModified, value); }
        public bool LimitActivityAssignees { get => limitActivityAssignees; set => SetProperty(ref limitActivityAssignees, value); }

        [InverseProperty("Contract")]
        public ICollection<ContractLocation> Locations { get => locations; set => SetProperty(ref locations, value); }
        public long? ManagerId { get; set; }
        public User? Manager { get => manager; set => SetProperty(ref manager, value); }
        public string? Name { get => name; set => SetProperty(ref name, value); }
        public string? Number { get => number; set => SetProperty(ref number, value); }
        public int? PastDueInterval { get => pastDueInterval; set => SetProperty(ref pastDueInterval, value); }
        public int? PastDueNearDueTime { get => pastDueNearDueTime; set => SetProperty(ref pastDueNearDueTime, value); }
        public int? PastDueStartTime { get => pastDueStartTime; set => SetProperty(ref pastDueStartTime, value); }

        [InverseProperty("Contract")]
        public ICollection<PrintoutRecipient> PrintoutRecipients { get => printoutRecipients; set => SetProperty(ref printoutRecipients, value); }

        [InverseProperty("Contract")]
        public ICollection<ContractPrintoutTemplate> PrintoutTemplates { get => printoutTemplates; set => SetProperty(ref printoutTemplates, value); }

        [InverseProperty("Contract")]
        public ICollection<Priority> Priorities { get => priorities; set => SetProperty(ref priorities, value); }
        public bool RequestableAccess { get => requestableAccess; set => SetProperty(ref requestableAccess, value); }

        [InverseProperty("Contract")]
        public ICollection<SmsContractNotificationRule> SmsNotificationRules { get => smsNotificationRules; set => SetProperty(ref smsNotificationRules, value); }
        /// <summary>
        /// Null is allowed here. The read-only checks below treat null as "no external number
        /// allowed, required or unique".
        /// </summary>
        public SRExternalNumber? SrExternalNumber { get => srExternalNumber; set => SetProperty(ref srExternalNumber, value); }
        public bool SrTaskRuleGenerations { get => srTaskRuleGenerations; set => SetProperty(ref srTaskRuleGenerations, value); }

        public ContractSRTemplate? SrTemplate { get => srTemplate; set => SetProperty(ref srTemplate, value); }
        public DateTime? StartDate { get => startDate; set => SetProperty(ref startDate, value); }
        public ContractStatus? Status { get => status; set => SetProperty(ref status, value); }
        public bool Template { get => template; set => SetProperty(ref template, value); }

        [InverseProperty("Contract")]
        public ICollection<ContractTemplateLink> TemplateLinks { get => templateLinks; set => SetProperty(ref templateLinks, value); }
        public bool TrackBillableLabor { get => trackBillableLabor; set => SetProperty(ref trackBillableLabor, value); }
        public bool TrackMaterialUsage { get => trackMaterialUsage; set => SetProperty(ref trackMaterialUsage, value); }
        public bool TrackMiscellaneousExpenses { get => trackMiscellaneousExpenses; set => SetProperty(ref trackMiscellaneousExpenses, value); }
        public DateTime? Updated { get => updated; set => SetProperty(ref updated, value); }
        public long? UpdatedById { get; set; }
        public User? UpdatedBy { get => updatedBy; set => SetProperty(ref updatedBy, value); }
        /// <summary>
        /// 36 characters is the length of a GUID in its hyphenated text form.
        /// </summary>
        [MaxLength(36)]
        public string? Uuid { get => uuid; set => SetProperty(ref uuid, value); }
        public void Configure(EntityTypeBuilder<Contract> entity)
        {
            // The shared base configuration runs first, so the Contract-specific settings below
            // are applied on top of it.
            Configure<Contract>(entity);

            // Enums converted to string are stored by member name. Reordering enum members keeps
            // existing rows readable, but renaming one does not.
            entity.Property(p => p.Status).HasConversion<string>();
            entity.Property(p => p.SrExternalNumber).HasConversion<string>();

            // SetNull means deleting a calendar clears CalendarId on its contracts instead of
            // deleting them. This works only because CalendarId is nullable. The next optional
            // links follow the same rule.
            entity.HasOne(p => p.Calendar)
                .WithMany(p => p.Contracts)
                .HasForeignKey(p => p.CalendarId)
                .OnDelete(DeleteBehavior.SetNull);

            entity.HasOne(p => p.ContractingAgent)
                .WithMany(p => p.ContractingAgentContracts)
                .HasForeignKey(p => p.ContractingAgentId)
                .OnDelete(DeleteBehavior.SetNull);

            entity.HasOne(p => p.Contractor)
                .WithMany(p => p.ContractorContracts)
                .HasForeignKey(p => p.ContractorId)
                .OnDelete(DeleteBehavior.SetNull);

            entity.HasOne(p => p.Customer)
                .WithMany(p => p.CustomerContracts)
                .HasForeignKey(p => p.CustomerId)
                .OnDelete(DeleteBehavior.SetNull);

            // A WithMany() with no argument declares no navigation back from SRCategory. The
            // contract side is the only way to reach the link.
            entity.HasOne(p => p.DefaultCategory)
                .WithMany()
                .HasForeignKey(p => p.DefaultCategoryId)
                .OnDelete(DeleteBehavior.SetNull);

            entity.HasOne(p => p.DefaultJobNumber)
                .WithMany()
                .HasForeignKey(p => p.DefaultJobNumberId)
                .OnDelete(DeleteBehavior.SetNull);

            entity.HasOne(p => p.InvoiceStateMachine)
                .WithMany(p => p.Contracts)
                .HasForeignKey(p => p.InvoiceStateMachineId)
                .OnDelete(DeleteBehavior.SetNull);

            // Created-by and updated-by users have no back-collection. Deleting a user blanks
            // these ids but keeps the contract.
            entity.HasOne(p => p.CreatedBy)
                .WithMany()
                .HasForeignKey(p => p.CreatedById)
                .OnDelete(DeleteBehavior.SetNull);

            entity.HasOne(p => p.UpdatedBy)
                .WithMany()
                .HasForeignKey(p => p.UpdatedById)
                .OnDelete(DeleteBehavior.SetNull);

            // The foreign key sits on ContractSRTemplate.ContractId, so the contract is the
            // principal in this one-to-one link. Deleting a contract also deletes its SR template
            // row.
            entity.HasOne(p => p.SrTemplate)
                .WithOne(p => p.Contract)
                .HasForeignKey<ContractSRTemplate>(p => p.ContractId)
                .OnDelete(DeleteBehavior.Cascade);

            // Unique indexes stop two contracts from sharing a Uuid, a Name or a Number. Saving a
            // duplicate fails at the database.
            entity.HasIndex(p => p.Uuid).IsUnique();
            entity.HasIndex(p => p.Name).IsUnique();
            entity.HasIndex(p => p.Number).IsUnique();
        }
        #endregion

        #region READ-ONLY PROPERTIES (NOT MAPPED)
        /// <summary>
        /// These get-only properties have no setter, so EF Core does not map them to columns. A
        /// null Status becomes the enum's zero value, so it counts as active only if Active is that
        /// value. Example: Status Active with Disabled true gives false.
        /// </summary>
        public bool IsActive => Status.GetValueOrDefault() == ContractStatus.Active && !Disabled;
        /// <summary>
        /// Both flags must be set. AllowBilling true with TrackBillableLabor false gives false.
        /// </summary>
        public bool DownloadLaborCategory => AllowBilling && TrackBillableLabor;
        /// <summary>
        /// Example: null gives false, NotAvailable gives false, Required gives true.
        /// </summary>
        public bool IsExternalNumberAllowed => SrExternalNumber is not null and not SRExternalNumber.NotAvailable;
        /// <summary>
        /// OptionalUnique is not in this set, so an external number can be unique without being
        /// required.
        /// </summary>
        public bool IsExternalNumberRequired =>
            SrExternalNumber is SRExternalNumber.RequiredUnique or SRExternalNumber.Required;
        /// <summary>
        /// Example: Required gives false here even though IsExternalNumberRequired is true.
        /// </summary>
        public bool IsExternalNumberUnique =>
            SrExternalNumber is SRExternalNumber.OptionalUnique or SRExternalNumber.RequiredUnique;
        #endregion
    }
}
