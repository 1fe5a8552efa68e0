/*
 * Maps the SR entity for Entity Framework Core and adds a few read-only helpers over its loaded
 * data. The class holds scalar fields, nullable foreign-key ids paired with navigation references,
 * and collections of dependent rows. Its Configure method sets delete behaviour, owned value types
 * and indexes for the relationships. The helpers derive permission flags from the linked State and
 * Category, filter the related collections into assignees, notified people, devices and symptoms,
 * and merge the typed attribute collections into one list of custom field values. Each property
 * with a backing field is written through SetProperty from the base class.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using LordaLin.Imms.Client;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// Implementing IEntityTypeConfiguration&lt;SR&gt; on the entity itself lets the model builder call
/// Configure below for this type. The other interfaces expose the id, name, number, timestamps,
/// contract, activities and custom field accessors that shared code works against.
/// </summary>
public class SR : EntityWithId, IHasUUID, INamed, INumbered, IHasLastModified, IHasContract, Microsoft.EntityFrameworkCore.IEntityTypeConfiguration<SR>, ICustomFieldValues, IHasActivities, ISearchableCustomFieldValues
{
    /// <summary>
    /// Backing fields start as default!, so every collection and reference is null until EF Core or
    /// a caller assigns it. GetAssignees, GetAssigneeIds, GetNotified, GetInvalidNotified and the
    /// custom field methods check for null. GetDevices and GetSymptoms need Devices (and, for the
    /// fallback, Symptoms) to be loaded first.
    /// </summary>
    private ICollection<Activity> activities = default!;
    /// <summary>
    /// InverseProperty("Sr") pairs this collection with the Sr navigation on Activity. The other
    /// "Sr" collections below pair with their dependent types in the same way.
    /// </summary>
    [InverseProperty("Sr")]
    public ICollection<Activity> Activities { get => activities; set => SetProperty(ref activities, value); }

    private DateTime? actualStart = default!;
    public DateTime? ActualStart { get => actualStart; set => SetProperty(ref actualStart, value); }

    private long? allTasks = default!;
    public long? AllTasks { get => allTasks; set => SetProperty(ref allTasks, value); }

    private ICollection<ImmsEntityUpdate> allUpdates = default!;
    [InverseProperty("Sr")]
    public ICollection<ImmsEntityUpdate> AllUpdates { get => allUpdates; set => SetProperty(ref allUpdates, value); }

    private ICollection<SRAssignee> assigned = default!;
    [InverseProperty("Sr")]
    public ICollection<SRAssignee> Assigned { get => assigned; set => SetProperty(ref assigned, value); }

    private ICollection<BenchmarkTime> benchmarkTimes = default!;
    [InverseProperty("Sr")]
    public ICollection<BenchmarkTime> BenchmarkTimes { get => benchmarkTimes; set => SetProperty(ref benchmarkTimes, value); }

    /// <summary>
    /// Foreign-key ids such as this one are plain auto-properties and do not go through
    /// SetProperty. Each is paired with its navigation in Configure, where its delete behaviour is
    /// set.
    /// </summary>
    public long? BudgetId { get; set; }

    private ServiceBudget budget = default!;
    public ServiceBudget Budget { get => budget; set => SetProperty(ref budget, value); }

    private BillOfMaterial billOfMaterial = default!;
    public BillOfMaterial BillOfMaterial { get => billOfMaterial; set => SetProperty(ref billOfMaterial, value); }

    public long? CategoryId { get; set; }

    private SRCategory category = default!;
    public SRCategory Category { get => category; set => SetProperty(ref category, value); }

    public long? CauseId { get; set; }

    private ProblemCause cause = default!;
    public ProblemCause Cause { get => cause; set => SetProperty(ref cause, value); }

    private ChargeSummary chargeSummary = default!;
    public ChargeSummary ChargeSummary { get => chargeSummary; set => SetProperty(ref chargeSummary, value); }

    private ICollection<SRAttributeChoice> choiceFields = default!;
    [InverseProperty("Sr")]
    public ICollection<SRAttributeChoice> ChoiceFields { get => choiceFields; set => SetProperty(ref choiceFields, value); }

    private DateTime? closed = default!;
    public DateTime? Closed { get => closed; set => SetProperty(ref closed, value); }

    private long? completedTasks = default!;
    public long? CompletedTasks { get => completedTasks; set => SetProperty(ref completedTasks, value); }

    private long? completedTasksPercent = default!;
    public long? CompletedTasksPercent { get => completedTasksPercent; set => SetProperty(ref completedTasksPercent, value); }

    private long? completedTimePercent = default!;
    public long? CompletedTimePercent { get => completedTimePercent; set => SetProperty(ref completedTimePercent, value); }

    public long? ContractId { get; set; }

    private Contract contract = default!;
    public Contract Contract { get => contract; set => SetProperty(ref contract, value); }

    private double? cpi = default!;
    public double? Cpi { get => cpi; set => SetProperty(ref cpi, value); }

    private DateTime? created = default!;
    public DateTime? Created { get => created; set => SetProperty(ref created, value); }

    public long? CreatedById { get; set; }

    private User createdBy = default!;
    public User CreatedBy { get => createdBy; set => SetProperty(ref createdBy, value); }

    public long? CreatedFromFieldId { get; set; }

    private WorkFormAttributeDefinition createdFromField = default!;
    public WorkFormAttributeDefinition CreatedFromField { get => createdFromField; set => SetProperty(ref createdFromField, value); }

    public long? CreatedFromTaskId { get; set; }

    private ImmsTask createdFromTask = default!;
    public ImmsTask CreatedFromTask { get => createdFromTask; set => SetProperty(ref createdFromTask, value); }

    private string description = default!;
    /// <summary>
    /// Caps the stored column length for the free-text description. Name and LastUpdateComment
    /// carry smaller caps of 1000 and 8000.
    /// </summary>
    [MaxLength(32000)]
    public string Description { get => description; set => SetProperty(ref description, value); }

    public long? DeviceId { get; set; }

    private Device device = default!;
    public Device Device { get => device; set => SetProperty(ref device, value); }

    private ICollection<DeviceIssue> devices = default!;
    [InverseProperty("Sr")]
    public ICollection<DeviceIssue> Devices { get => devices; set => SetProperty(ref devices, value); }

    private ICollection<SRAttributeDouble> doubleFields = default!;
    [InverseProperty("Sr")]
    public ICollection<SRAttributeDouble> DoubleFields { get => doubleFields; set => SetProperty(ref doubleFields, value); }

    public long? DrawingPinId { get; set; }

    private DrawingPin drawingPin = default!;
    public DrawingPin DrawingPin { get => drawingPin; set => SetProperty(ref drawingPin, value); }

    private DateTime? dueDate = default!;
    public DateTime? DueDate { get => dueDate; set => SetProperty(ref dueDate, value); }

    /// <summary>
    /// Non-nullable value fields such as this bool and the minute totals start at false or 0, not
    /// null.
    /// </summary>
    private bool dueDateAutoAssigned = default!;
    public bool DueDateAutoAssigned { get => dueDateAutoAssigned; set => SetProperty(ref dueDateAutoAssigned, value); }

    private int? earnedMinutes = default!;
    public int? EarnedMinutes { get => earnedMinutes; set => SetProperty(ref earnedMinutes, value); }

    public long? EstimateFileId { get; set; }

    private FileMetaData estimateFile = default!;
    public FileMetaData EstimateFile { get => estimateFile; set => SetProperty(ref estimateFile, value); }

    private Price estimatedCost = default!;
    public Price EstimatedCost { get => estimatedCost; set => SetProperty(ref estimatedCost, value); }

    private int? estimatedMinutes = default!;
    public int? EstimatedMinutes { get => estimatedMinutes; set => SetProperty(ref estimatedMinutes, value); }

    private string externalNumber = default!;
    public string ExternalNumber { get => externalNumber; set => SetProperty(ref externalNumber, value); }

    private ICollection<SRAttributeFile> fileFields = default!;
    [InverseProperty("Sr")]
    public ICollection<SRAttributeFile> FileFields { get => fileFields; set => SetProperty(ref fileFields, value); }

    private ICollection<SRFormTask> formTasks = default!;
    [InverseProperty("Sr")]
    public ICollection<SRFormTask> FormTasks { get => formTasks; set => SetProperty(ref formTasks, value); }

    private ICollection<SRLink> fromLinks = default!;
    /// <summary>
    /// SRLink has two navigations back to SR, From and To. Without these two InverseProperty
    /// attributes EF could not tell which collection belongs to which end of the link.
    /// </summary>
    [InverseProperty("From")]
    public ICollection<SRLink> FromLinks { get => fromLinks; set => SetProperty(ref fromLinks, value); }

    /// <summary>
    /// A non-nullable int, so it is 0 until set. SourceRuleGroupingEntityId below is a separate
    /// nullable long.
    /// </summary>
    private int groupingEntityBuildId = default!;
    public int GroupingEntityBuildId { get => groupingEntityBuildId; set => SetProperty(ref groupingEntityBuildId, value); }

    public long? InitialCauseId { get; set; }

    private ProblemCause initialCause = default!;
    public ProblemCause InitialCause { get => initialCause; set => SetProperty(ref initialCause, value); }

    private ICollection<InitialDeviceIssue> initialDeviceIssues = default!;
    [InverseProperty("Sr")]
    public ICollection<InitialDeviceIssue> InitialDeviceIssues { get => initialDeviceIssues; set => SetProperty(ref initialDeviceIssues, value); }

    /// <summary>
    /// Price values are owned types mapped in Configure. The current and initial estimates are kept
    /// side by side, so a changed estimate leaves the initial one untouched.
    /// </summary>
    private Price initialEstimatedCost = default!;
    public Price InitialEstimatedCost { get => initialEstimatedCost; set => SetProperty(ref initialEstimatedCost, value); }

    private ICollection<SRInitialSymptom> initialSymptoms = default!;
    [InverseProperty("Sr")]
    public ICollection<SRInitialSymptom> InitialSymptoms { get => initialSymptoms; set => SetProperty(ref initialSymptoms, value); }

    public long? JobNumberId { get; set; }

    private JobNumber jobNumber = default!;
    public JobNumber JobNumber { get => jobNumber; set => SetProperty(ref jobNumber, value); }

    private DateTime? lastModified = default!;
    public DateTime? LastModified { get => lastModified; set => SetProperty(ref lastModified, value); }

    private DateTime? lastStateChange = default!;
    public DateTime? LastStateChange { get => lastStateChange; set => SetProperty(ref lastStateChange, value); }

    public long? LastStateUpdateId { get; set; }

    private SRStateUpdateRecord lastStateUpdate = default!;
    public SRStateUpdateRecord LastStateUpdate { get => lastStateUpdate; set => SetProperty(ref lastStateUpdate, value); }

    private DateTime? lastTaskCompleted = default!;
    public DateTime? LastTaskCompleted { get => lastTaskCompleted; set => SetProperty(ref lastTaskCompleted, value); }

    public long? LastUpdateId { get; set; }

    private SRUpdate lastUpdate = default!;
    public SRUpdate LastUpdate { get => lastUpdate; set => SetProperty(ref lastUpdate, value); }

    private string lastUpdateComment = default!;
    [MaxLength(8000)]
    public string LastUpdateComment { get => lastUpdateComment; set => SetProperty(ref lastUpdateComment, value); }

    public long? LocationId { get; set; }

    private Location location = default!;
    public Location Location { get => location; set => SetProperty(ref location, value); }

    private ICollection<SRAttributeLong> longFields = default!;
    [InverseProperty("Sr")]
    public ICollection<SRAttributeLong> LongFields { get => longFields; set => SetProperty(ref longFields, value); }

    private string name = default!;
    [MaxLength(1000)]
    public string Name { get => name; set => SetProperty(ref name, value); }

    private string number = default!;
    public string Number { get => number; set => SetProperty(ref number, value); }

    private DateTime? occurrenceDate = default!;
    public DateTime? OccurrenceDate { get => occurrenceDate; set => SetProperty(ref occurrenceDate, value); }

    private Origin? origin = default!;
    /// <summary>
    /// Nullable enum, stored as its name text because of the HasConversion call in Configure.
    /// </summary>
    public Origin? Origin { get => origin; set => SetProperty(ref origin, value); }

    private bool overBudget = default!;
    public bool OverBudget { get => overBudget; set => SetProperty(ref overBudget, value); }

    private DateTime? plannedStart = default!;
    public DateTime? PlannedStart { get => plannedStart; set => SetProperty(ref plannedStart, value); }

    public long? PmRuleId { get; set; }

    private PMRule pmRule = default!;
    public PMRule PmRule { get => pmRule; set => SetProperty(ref pmRule, value); }

    public long? PriorityId { get; set; }

    private Priority priority = default!;
    public Priority Priority { get => priority; set => SetProperty(ref priority, value); }

    private int? remainingMinutes = default!;
    public int? RemainingMinutes { get => remainingMinutes; set => SetProperty(ref remainingMinutes, value); }

    private DateTime? reportedOn = default!;
    public DateTime? ReportedOn { get => reportedOn; set => SetProperty(ref reportedOn, value); }

    public long? ResolutionId { get; set; }

    private Resolution resolution = default!;
    public Resolution Resolution { get => resolution; set => SetProperty(ref resolution, value); }

    public long? SourceRuleId { get; set; }

    private SRTaskRule sourceRule = default!;
    public SRTaskRule SourceRule { get => sourceRule; set => SetProperty(ref sourceRule, value); }

    private long? sourceRuleGroupingEntityId = default!;
    public long? SourceRuleGroupingEntityId { get => sourceRuleGroupingEntityId; set => SetProperty(ref sourceRuleGroupingEntityId, value); }

    public long? SourceRuleLocationTypeId { get; set; }

    private LocationType sourceRuleLocationType = default!;
    public LocationType SourceRuleLocationType { get => sourceRuleLocationType; set => SetProperty(ref sourceRuleLocationType, value); }

    public long? StateId { get; set; }

    private SRState state = default!;
    public SRState State { get => state; set => SetProperty(ref state, value); }

    public long? StateReasonId { get; set; }

    private SRStateReason stateReason = default!;
    public SRStateReason StateReason { get => stateReason; set => SetProperty(ref stateReason, value); }

    private ICollection<SRStateUpdateRecord> stateUpdateRecords = default!;
    [InverseProperty("Sr")]
    public ICollection<SRStateUpdateRecord> StateUpdateRecords { get => stateUpdateRecords; set => SetProperty(ref stateUpdateRecords, value); }

    private ICollection<SRAttributeString> stringFields = default!;
    [InverseProperty("Sr")]
    public ICollection<SRAttributeString> StringFields { get => stringFields; set => SetProperty(ref stringFields, value); }

    private ICollection<SRSubscription> subscriptions = default!;
    [InverseProperty("Sr")]
    public ICollection<SRSubscription> Subscriptions { get => subscriptions; set => SetProperty(ref subscriptions, value); }

    private ICollection<SRSymptom> symptoms = default!;
    [InverseProperty("Sr")]
    public ICollection<SRSymptom> Symptoms { get => symptoms; set => SetProperty(ref symptoms, value); }

    private ICollection<ImmsTask> tasks = default!;
    [InverseProperty("Sr")]
    public ICollection<ImmsTask> Tasks { get => tasks; set => SetProperty(ref tasks, value); }

    private ICollection<SRAttributeDatetime> timeFields = default!;
    [InverseProperty("Sr")]
    public ICollection<SRAttributeDatetime> TimeFields { get => timeFields; set => SetProperty(ref timeFields, value); }

    private ICollection<SRLink> toLinks = default!;
    [InverseProperty("To")]
    public ICollection<SRLink> ToLinks { get => toLinks; set => SetProperty(ref toLinks, value); }

    private int totalActivityMinutes = default!;
    public int TotalActivityMinutes { get => totalActivityMinutes; set => SetProperty(ref totalActivityMinutes, value); }

    private int totalBillableLaborMinutes = default!;
    public int TotalBillableLaborMinutes { get => totalBillableLaborMinutes; set => SetProperty(ref totalBillableLaborMinutes, value); }

    public long? TransferredFromId { get; set; }

    private SR transferredFrom = default!;
    /// <summary>
    /// Self-reference. An SR points to the SR it was transferred from, and the TransferredTo
    /// collection lists the SRs that point back to it. Both are wired together in Configure.
    /// </summary>
    public SR TransferredFrom { get => transferredFrom; set => SetProperty(ref transferredFrom, value); }

    private ICollection<SR> transferredTo = default!;
    [InverseProperty("TransferredFrom")]
    public ICollection<SR> TransferredTo { get => transferredTo; set => SetProperty(ref transferredTo, value); }

    private DateTime? updated = default!;
    public DateTime? Updated { get => updated; set => SetProperty(ref updated, value); }

    public long? UpdatedById { get; set; }

    private User updatedBy = default!;
    public User UpdatedBy { get => updatedBy; set => SetProperty(ref updatedBy, value); }

    private string uuid = default!;
    /// <summary>
    /// 36 characters fits the hyphenated text form of a GUID. A unique index in Configure makes the
    /// database reject a duplicate value on save.
    /// </summary>
    [MaxLength(36)]
    public string Uuid { get => uuid; set => SetProperty(ref uuid, value); }

    private ICollection<WT> workTickets = default!;
    [InverseProperty("Sr")]
    public ICollection<WT> WorkTickets { get => workTickets; set => SetProperty(ref workTickets, value); }

    private ICollection<SRSubscriptionMobile> personNotificationSubscribers = default!;
    [InverseProperty("Sr")]
    public ICollection<SRSubscriptionMobile> PersonNotificationSubscribers { get => personNotificationSubscribers; set => SetProperty(ref personNotificationSubscribers, value); }

    private string notPermittedAttributesWithValues = default!;
    public string NotPermittedAttributesWithValues { get => notPermittedAttributesWithValues; set => SetProperty(ref notPermittedAttributesWithValues, value); }

    public void Configure(EntityTypeBuilder<SR> entity)
    {
        // The base configuration runs first, so anything it sets is applied before the SR-specific
        // mappings below can extend or override it.
        Configure<SR>(entity);

        // Stores Origin as text rather than its numeric value, so the column holds names like the
        // enum members and a null Origin stays null.
        entity.Property(p => p.Origin).HasConversion<string>();

        // Each OwnsOne maps the Price into columns of the SR table under its own navigation.
        // EstimatedCost and InitialEstimatedCost therefore get separate columns. Price.Configure
        // and ChargeSummary.Configure then shape the owned members.
        Price.Configure(entity.OwnsOne(p => p.EstimatedCost));
        Price.Configure(entity.OwnsOne(p => p.InitialEstimatedCost));
        ChargeSummary.Configure(entity.OwnsOne(p => p.ChargeSummary));

        // SetNull: deleting the referenced budget clears BudgetId on its SRs instead of deleting
        // them. Most optional references below follow this rule.
        entity.HasOne(p => p.Budget).WithMany().HasForeignKey(p => p.BudgetId)
            .OnDelete(DeleteBehavior.SetNull);

        // Cascade: deleting a category also deletes every SR in it. The same applies to Contract,
        // PmRule, Priority, SourceRule, SourceRuleLocationType and State, so deleting any of those
        // rows removes dependent SRs.
        entity.HasOne(p => p.Category).WithMany().HasForeignKey(p => p.CategoryId)
            .OnDelete(DeleteBehavior.Cascade);

        // WithMany(p => p.Srs) gives ProblemCause a back collection. PmRule, Resolution and
        // SourceRule also have one, while WithMany() elsewhere leaves the principal with no
        // navigation to SRs. InitialCause uses WithMany(), so it stays separate from the Srs
        // collection tied to Cause.
        entity.HasOne(p => p.Cause).WithMany(p => p.Srs).HasForeignKey(p => p.CauseId)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.Contract).WithMany().HasForeignKey(p => p.ContractId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(p => p.CreatedBy).WithMany().HasForeignKey(p => p.CreatedById)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.CreatedFromField).WithMany().HasForeignKey(p => p.CreatedFromFieldId)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.CreatedFromTask).WithMany().HasForeignKey(p => p.CreatedFromTaskId)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.Device).WithMany().HasForeignKey(p => p.DeviceId)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.DrawingPin).WithMany().HasForeignKey(p => p.DrawingPinId)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.EstimateFile).WithMany().HasForeignKey(p => p.EstimateFileId)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.InitialCause).WithMany().HasForeignKey(p => p.InitialCauseId)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.JobNumber).WithMany().HasForeignKey(p => p.JobNumberId)
            .OnDelete(DeleteBehavior.SetNull);

        // One-to-one with the key on the SR side. HasForeignKey<SR> names the dependent because EF
        // cannot infer it for a one-to-one. IsRequired(false) matches the nullable
        // LastStateUpdateId, and SetNull clears it if that record is deleted.
        entity.HasOne(p => p.LastStateUpdate).WithOne()
            .HasForeignKey<SR>(p => p.LastStateUpdateId).IsRequired(false).OnDelete(DeleteBehavior.SetNull);

        // Same pattern as LastStateUpdate: LastUpdateId points at a single SRUpdate and is cleared
        // when that update row is deleted.
        entity.HasOne(p => p.LastUpdate).WithOne()
            .HasForeignKey<SR>(p => p.LastUpdateId).IsRequired(false).OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.Location).WithMany().HasForeignKey(p => p.LocationId)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.PmRule).WithMany(p => p.Srs).HasForeignKey(p => p.PmRuleId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(p => p.Priority).WithMany().HasForeignKey(p => p.PriorityId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(p => p.Resolution).WithMany(p => p.Srs).HasForeignKey(p => p.ResolutionId)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.SourceRule).WithMany(p => p.Srs).HasForeignKey(p => p.SourceRuleId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(p => p.SourceRuleLocationType).WithMany().HasForeignKey(p => p.SourceRuleLocationTypeId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(p => p.State).WithMany().HasForeignKey(p => p.StateId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(p => p.StateReason).WithMany().HasForeignKey(p => p.StateReasonId)
            .OnDelete(DeleteBehavior.SetNull);

        // Deleting the source SR of a transfer only clears TransferredFromId on the SRs
        // transferred from it. The transferred SRs themselves remain.
        entity.HasOne(p => p.TransferredFrom).WithMany(p => p.TransferredTo).HasForeignKey(p => p.TransferredFromId)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.UpdatedBy).WithMany().HasForeignKey(p => p.UpdatedById)
            .OnDelete(DeleteBehavior.SetNull);

        // Uuid and Number are unique, so saving a second SR with the same value fails at the
        // database. Created and OccurrenceDate get plain indexes.
        entity.HasIndex(p => p.Uuid).IsUnique();
        entity.HasIndex(p => p.Number).IsUnique();
        entity.HasIndex(p => p.Created);
        entity.HasIndex(p => p.OccurrenceDate);
        // The composite index covers lookups by CreatedFromTaskId, optionally narrowed by
        // CreatedFromFieldId, in that column order.
        entity.HasIndex(p => new { p.CreatedFromTaskId, p.CreatedFromFieldId });
    }

    /// <summary>
    /// True only when all three hold: the category enforces budget funding, its billing type is Tm,
    /// and the state is closed. For example, a Tm category with enforcement on but an open state
    /// gives false. A missing Category or State gives false because of the null-conditional and ??
    /// false.
    /// </summary>
    public bool IsClosedStatusTmAndEnforcedFunding => ((Category?.EnforceBudgetFunding ?? false)) && Category?.BillingType == SRCategoryBillingType.Tm && (State?.IsClosed ?? false);

    /// <summary>
    /// These three flags copy the matching State permission and read false when State is not loaded
    /// or is null.
    /// </summary>
    public bool AllowsConsumableActions => (State?.AllowsConsumableActions ?? false);
    public bool AllowsBillableLaborActions => (State?.AllowsBillableLaborActions ?? false);
    public bool AllowsMiscExpenseActions => (State?.AllowsMiscExpenseActions ?? false);

    /// <summary>
    /// Falls back to 0 when no Priority is loaded, so callers always get a number.
    /// </summary>
    public int PriorityColor => this.Priority?.Color ?? 0;

    /// <summary>
    /// Skips device issues marked Disabled and returns each remaining issue's Device. The query is
    /// lazy and runs each time the result is enumerated.
    /// </summary>
    public IEnumerable<Device> GetDevices() => Devices.Where(it => !it.Disabled).Select(it => it.Device);

    /// <summary>
    /// Keeps only loaded users whose FullName is not blank. A null Assigned collection yields an
    /// empty sequence instead of throwing.
    /// </summary>
    public IEnumerable<User> GetAssignees() => Assigned?.Where(it => it.User != null).Select(it => it.User).Where(it => !string.IsNullOrWhiteSpace(it.FullName)) ?? Array.Empty<User>();

    /// <summary>
    /// Works from UserId alone, so users not loaded or with blank names are still counted, unlike
    /// GetAssignees. The set removes duplicates, so two assignments with UserId 5 give {5}. A null
    /// Assigned gives an empty set.
    /// </summary>
    public ISet<long> GetAssigneeIds() => Assigned?.Where(it => it.UserId.HasValue).Select(it => it.UserId!.Value).ToHashSet() ?? [];

    /// <summary>
    /// GetNotified and GetInvalidNotified split the loaded persons by whether FullName is blank.
    /// Together they cover every non-null Person exactly once.
    /// </summary>
    public IEnumerable<Person> GetNotified() => PersonNotificationSubscribers?.Where(it => it.Person != null).Select(it => it.Person).Where(it => !string.IsNullOrWhiteSpace(it.FullName)) ?? Array.Empty<Person>();

    public IEnumerable<Person> GetInvalidNotified() => PersonNotificationSubscribers?.Where(it => it.Person != null).Select(it => it.Person).Where(it => string.IsNullOrWhiteSpace(it.FullName)) ?? Array.Empty<Person>();

    /// <summary>
    /// Collects symptoms from enabled device issues into an array so its Length can be tested. If
    /// at least one is found, those are returned. Otherwise it falls back to SR-level symptoms that
    /// have no DeviceIssueId. For example, if every device issue is disabled, only the standalone
    /// symptoms come back.
    /// </summary>
    public IEnumerable<Symptom> GetSymptoms() => Devices.Where(it => !it.Disabled).SelectMany(it => it.Symptoms).Select(it => it.Symptom).ToArray() is var deviceSymptoms && deviceSymptoms.Length > 0 ? deviceSymptoms : Symptoms.Where(it => !it.DeviceIssueId.HasValue).Select(it => it.Symptom);

    /// <summary>
    /// Compares against local DateTime.Now, so the result assumes DueDate is stored in local time.
    /// A null DueDate is never past due.
    /// </summary>
    public bool IsPastDue() => DueDate.HasValue && DueDate.Value < DateTime.Now;

    /// <summary>
    /// Passes the state flags, the closed time and the due date to DueDateTypeHelper.Calculate. A
    /// null State passes false for both canceled and closed.
    /// </summary>
    public DueDateType GetDueDateType() => DueDateTypeHelper.Calculate(State?.IsCanceled ?? false, State?.IsClosed ?? false, this.Closed, this.DueDate);

    /// <summary>
    /// Activity creation depends only on the state's flag and is false when there is no State.
    /// </summary>
    public bool AllowsActivity() => (State?.AllowsActivityCreate ?? false);

    /// <summary>
    /// Returns null when Name is null, not an empty string.
    /// </summary>
    public string SummaryTrimmed() => Name?.Trim();

    /// <summary>
    /// Spreads the six typed attribute collections into one new list in a fixed order: choice,
    /// double, file, long, string, then date-time. A null collection adds nothing.
    /// </summary>
    public ICollection<IEavValue> GetCustomFieldValues() => [
        .. ChoiceFields ?? Array.Empty<SRAttributeChoice>(),
        .. DoubleFields ?? Array.Empty<SRAttributeDouble>(),
        .. FileFields ?? Array.Empty<SRAttributeFile>(),
        .. LongFields ?? Array.Empty<SRAttributeLong>(),
        .. StringFields ?? Array.Empty<SRAttributeString>(),
        .. TimeFields ?? Array.Empty<SRAttributeDatetime>()
        ];

    /// <summary>
    /// Same merge, but without choice and date-time values. Only double, file, long and string
    /// values are offered for search.
    /// </summary>
    public IEnumerable<IEavValue> GetSearchableCustomFieldValues() => [
        .. DoubleFields ?? Array.Empty<SRAttributeDouble>(),
        .. FileFields ?? Array.Empty<SRAttributeFile>(),
        .. LongFields ?? Array.Empty<SRAttributeLong>(),
        .. StringFields ?? Array.Empty<SRAttributeString>()
        ];
}
