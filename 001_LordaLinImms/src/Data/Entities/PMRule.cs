/*
 * Persisted PM rule holding scalar settings, audit fields, an owned Schedule and child collections
 * that point back to it through their Rule or PmRule navigation. Every setter goes through
 * SetProperty except the plain foreign-key Id properties. Configure stores the three enums as text
 * and embeds the schedule. It also sets a delete rule for each reference: cascades for category,
 * contract, job number and last update, and clearing the key for the two users.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class PMRule : EntityWithId, INamed, IDescribed, IHasLastModified, IHasContract, IEntityTypeConfiguration<PMRule>
{
    private ICollection<PMRuleAssignee>? _assigned;
    private PMRuleAssociationType? _associationType;
    private SRCategory? _category;
    private DateTime? _certificationStartDate;
    private Contract? _contract;
    private bool _createPMWorkTickets;
    private DateTime? _created;
    private User? _createdBy;
    private PriorityEnum? _defaultPriority;
    private string? _description;
    private ICollection<PMRuleDeviceLogicalStateType>? _deviceLogicalStateTypes;
    private ICollection<PMRuleDeviceType>? _deviceTypes;
    private ICollection<PMRuleDevice>? _devices;
    private int _inAdvance;
    private JobNumber? _jobNumber;
    private DateTime? _lastModified;
    private PMRuleUpdate? _lastUpdate;
    private ICollection<PMRuleLocation>? _locations;
    private int _maxHoursPerOccurrance;
    private int _maxHoursPerWT;
    private string? _name;
    private DateTime? _nextScheduledDate;
    private ICollection<PMRuleParentDevice>? _parentDevices;
    private bool _requiresCertificaton;
    private Schedule? _schedule;
    private ICollection<SR>? _srs;
    private PMRuleStatus? _status;
    private ICollection<PMTask>? _tasks;
    private DateTime? _updated;
    private User? _updatedBy;

    /// <summary>
    /// InverseProperty pairs this collection with PMRuleAssignee.Rule, so EF Core builds one
    /// relationship rather than two. The same holds for each collection below that is marked this
    /// way.
    /// </summary>
    [InverseProperty(nameof(PMRuleAssignee.Rule))]
    public ICollection<PMRuleAssignee>? Assigned { get => _assigned; set => SetProperty(ref _assigned, value); }
    public PMRuleAssociationType? AssociationType { get => _associationType; set => SetProperty(ref _associationType, value); }
    public long? CategoryId { get; set; }
    public SRCategory? Category { get => _category; set => SetProperty(ref _category, value); }
    public DateTime? CertificationStartDate { get => _certificationStartDate; set => SetProperty(ref _certificationStartDate, value); }
    public long? ContractId { get; set; }
    public Contract? Contract { get => _contract; set => SetProperty(ref _contract, value); }
    public bool CreatePMWorkTickets { get => _createPMWorkTickets; set => SetProperty(ref _createPMWorkTickets, value); }
    public DateTime? Created { get => _created; set => SetProperty(ref _created, value); }
    public long? CreatedById { get; set; }
    public User? CreatedBy { get => _createdBy; set => SetProperty(ref _createdBy, value); }
    public PriorityEnum? DefaultPriority { get => _defaultPriority; set => SetProperty(ref _defaultPriority, value); }
    [MaxLength(16384)]
    public string? Description { get => _description; set => SetProperty(ref _description, value); }
    [InverseProperty(nameof(PMRuleDeviceLogicalStateType.Rule))]
    public ICollection<PMRuleDeviceLogicalStateType>? DeviceLogicalStateTypes { get => _deviceLogicalStateTypes; set => SetProperty(ref _deviceLogicalStateTypes, value); }
    [InverseProperty(nameof(PMRuleDeviceType.Rule))]
    public ICollection<PMRuleDeviceType>? DeviceTypes { get => _deviceTypes; set => SetProperty(ref _deviceTypes, value); }
    [InverseProperty(nameof(PMRuleDevice.Rule))]
    public ICollection<PMRuleDevice>? Devices { get => _devices; set => SetProperty(ref _devices, value); }
    public int InAdvance { get => _inAdvance; set => SetProperty(ref _inAdvance, value); }
    public long? JobNumberId { get; set; }
    public JobNumber? JobNumber { get => _jobNumber; set => SetProperty(ref _jobNumber, value); }
    public DateTime? LastModified { get => _lastModified; set => SetProperty(ref _lastModified, value); }
    public long? LastUpdateId { get; set; }
    public PMRuleUpdate? LastUpdate { get => _lastUpdate; set => SetProperty(ref _lastUpdate, value); }
    [InverseProperty(nameof(PMRuleLocation.Rule))]
    public ICollection<PMRuleLocation>? Locations { get => _locations; set => SetProperty(ref _locations, value); }
    /// <summary>
    /// The field's name differs from the property's, so EF Core's naming convention would not find
    /// it, and the attribute names it explicitly. By default EF Core then reads and writes the
    /// field directly rather than through the setter.
    /// </summary>
    [BackingField(nameof(_maxHoursPerOccurrance))]
    public int MaxHoursPerOccurrence { get => _maxHoursPerOccurrance; set => SetProperty(ref _maxHoursPerOccurrance, value); }
    public int MaxHoursPerWT { get => _maxHoursPerWT; set => SetProperty(ref _maxHoursPerWT, value); }
    public string? Name { get => _name; set => SetProperty(ref _name, value); }
    public DateTime? NextScheduledDate { get => _nextScheduledDate; set => SetProperty(ref _nextScheduledDate, value); }
    [InverseProperty(nameof(PMRuleParentDevice.Rule))]
    public ICollection<PMRuleParentDevice>? ParentDevices { get => _parentDevices; set => SetProperty(ref _parentDevices, value); }
    /// <summary>
    /// Same reason as MaxHoursPerOccurrence: the field name does not follow the property name, so
    /// the mapping is given by hand.
    /// </summary>
    [BackingField(nameof(_requiresCertificaton))]
    public bool RequiresCertification { get => _requiresCertificaton; set => SetProperty(ref _requiresCertificaton, value); }
    public Schedule? Schedule { get => _schedule; set => SetProperty(ref _schedule, value); }
    /// <summary>
    /// SR.PmRule is the inverse navigation for this collection.
    /// </summary>
    [InverseProperty(nameof(SR.PmRule))]
    public ICollection<SR>? Srs { get => _srs; set => SetProperty(ref _srs, value); }
    public PMRuleStatus? Status { get => _status; set => SetProperty(ref _status, value); }
    [InverseProperty(nameof(PMTask.Rule))]
    public ICollection<PMTask>? Tasks { get => _tasks; set => SetProperty(ref _tasks, value); }
    public DateTime? Updated { get => _updated; set => SetProperty(ref _updated, value); }
    public long? UpdatedById { get; set; }
    public User? UpdatedBy { get => _updatedBy; set => SetProperty(ref _updatedBy, value); }


    /// <summary>
    /// Implements IEntityTypeConfiguration&lt;PMRule&gt;. The new keyword hides the base Configure,
    /// which is called first.
    /// </summary>
    public new void Configure(EntityTypeBuilder<PMRule> entity)
    {
        base.Configure(entity);
        // HasConversion<string> stores enum names, not numbers. Renaming a member of
        // PMRuleAssociationType, PriorityEnum or PMRuleStatus leaves existing rows unreadable
        // until the data is updated, while reordering members does no harm.
        entity.Property(p => p.AssociationType).HasConversion<string>();
        entity.Property(p => p.DefaultPriority).HasConversion<string>();
        entity.Property(p => p.Status).HasConversion<string>();
        // OwnsOne puts Schedule's columns in the PMRule table by default, and Schedule.Configure
        // receives the owned builder to map them.
        Schedule.Configure(entity.OwnsOne(p => p.Schedule));
        // WithMany() with no argument means SRCategory, Contract and JobNumber carry no collection
        // of rules. The cascade on each still deletes every rule that references a deleted
        // category, contract or job number.
        entity.HasOne(p => p.Category).WithMany().HasForeignKey(p => p.CategoryId).OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.Contract).WithMany().HasForeignKey(p => p.ContractId).OnDelete(DeleteBehavior.Cascade);
        // SetNull keeps the rule when its creating or updating user is deleted and only clears
        // CreatedById or UpdatedById.
        entity.HasOne(p => p.CreatedBy).WithMany().HasForeignKey(p => p.CreatedById).OnDelete(DeleteBehavior.SetNull);
        entity.HasOne(p => p.JobNumber).WithMany().HasForeignKey(p => p.JobNumberId).OnDelete(DeleteBehavior.Cascade);
        // One-to-one with the foreign key on PMRule, so PMRuleUpdate is the principal and deleting
        // that update deletes this rule through the cascade. IsRequired(false) lets LastUpdateId
        // stay null.
        entity.HasOne(p => p.LastUpdate).WithOne().HasForeignKey<PMRule>(p => p.LastUpdateId).IsRequired(false).OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.UpdatedBy).WithMany().HasForeignKey(p => p.UpdatedById).OnDelete(DeleteBehavior.SetNull);
        // Non-unique index, so two rules may share a name while lookups by Name stay indexed.
        entity.HasIndex(p => p.Name);
    }
}
