/*
 * Defines an Entity Framework Core entity that holds its own table mapping in Configure and
 * exposes derived values for display and scheduling. Configure maps each reference navigation to
 * its foreign key. Deletes cascade from Category, Contract and Sr, while every other relation has
 * its key set to null. It also adds unique indexes on Uuid and Number and an owned ChargeSummary.
 * The helper methods only see navigations that are already loaded. GetSummaryInfo falls back from
 * Name to text chosen by category type, and for problems it uses GetSymptoms, which prefers
 * per-device symptoms over those on Sr.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class WT : EntityWithId, IHasUUID, INamed, INumbered, IDescribed, IColored, IHasLastModified, IHasContract, IEntityTypeConfiguration<WT>, IHasActivities
{
    /// <summary>
    /// Chooses which single date IsPastDue compares with the current time; passing no value makes
    /// IsPastDue use a fallback chain instead.
    /// </summary>
    public enum PastDueType
    {
        Due,
        Scheduled,
        CaseDueDate,
    }


    /// <summary>
    /// The shared base configuration runs first. Deleting a Category, Contract or Sr row then
    /// removes its rows here, while deleting any other related row only clears the matching key.
    /// </summary>
    public void Configure(EntityTypeBuilder<WT> entity)
    {
        Configure<WT>(entity);

        entity.HasOne(p => p.Category)
            .WithMany()
            .HasForeignKey(p => p.CategoryId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(p => p.Contract)
            .WithMany()
            .HasForeignKey(p => p.ContractId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(p => p.CreatedBy)
            .WithMany()
            .HasForeignKey(p => p.CreatedById)
            .OnDelete(DeleteBehavior.SetNull);

        // Both update links are one-to-one with the key held on this side, so HasForeignKey needs
        // the explicit generic argument; IsRequired(false) lets a row exist before any update
        // record does.
        entity.HasOne(p => p.LastStateUpdate)
            .WithOne()
            .HasForeignKey<WT>(p => p.LastStateUpdateId)
            .IsRequired(false)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.LastUpdate)
            .WithOne()
            .HasForeignKey<WT>(p => p.LastUpdateId)
            .IsRequired(false)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.Lead)
            .WithMany()
            .HasForeignKey(p => p.LeadId)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.Location)
            .WithMany()
            .HasForeignKey(p => p.LocationId)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.PmRule)
            .WithMany()
            .HasForeignKey(p => p.PmRuleId)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.Priority)
            .WithMany()
            .HasForeignKey(p => p.PriorityId)
            .OnDelete(DeleteBehavior.SetNull);

        // This is the only relation that names an inverse collection, so it and Sr.WorkTickets map
        // to one relationship rather than two.
        entity.HasOne(p => p.Sr)
            .WithMany(p => p.WorkTickets)
            .HasForeignKey(p => p.SrId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(p => p.State)
            .WithMany()
            .HasForeignKey(p => p.StateId)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.UpdatedBy)
            .WithMany()
            .HasForeignKey(p => p.UpdatedById)
            .OnDelete(DeleteBehavior.SetNull);

        // Inserting or updating a row to a Uuid or Number that already exists fails at the
        // database.
        entity.HasIndex(p => p.Uuid).IsUnique();
        entity.HasIndex(p => p.Number).IsUnique();

        // ChargeSummary is an owned type configured by ChargeSummary.Configure, so it has no
        // identity apart from this row.
        entity.OwnsOne(p => p.ChargeSummary, ChargeSummary.Configure);
    }


    /// <summary>Returns TRUE if the status is a "closed" status AND the category is both using T&amp;M billing AND enforcing funding.</summary>
    public bool IsClosedStatusTmAndEnforcedFunding => Category?.EnforceBudgetFunding == true && Category?.BillingType == SRCategoryBillingType.Tm && State.IsClosed;


    /// <summary>
    /// InverseProperty ties each child collection to the Wt navigation on the child type, which
    /// keeps EF from inferring a second relationship.
    /// </summary>
    [InverseProperty("Wt")]
    public ICollection<Activity> Activities { get; set => SetProperty(ref field, value); }

    [InverseProperty("Wt")]
    public ICollection<WTAssignee> Assigned { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Key ids use plain setters, so only changes to navigations pass through SetProperty; the id
    /// and its navigation can differ until EF fixes them up.
    /// </summary>
    public long? CategoryId { get; set; }
    public SRCategory Category { get; set => SetProperty(ref field, value); }

    public ChargeSummary ChargeSummary { get; set => SetProperty(ref field, value); }

    public DateTime? Closed { get; set => SetProperty(ref field, value); }

    public int? Color { get; set => SetProperty(ref field, value); }

    public long? ContractId { get; set; }
    public Contract Contract { get; set => SetProperty(ref field, value); }

    public DateTime? Created { get; set => SetProperty(ref field, value); }

    public long? CreatedById { get; set; }
    public User CreatedBy { get; set => SetProperty(ref field, value); }

    [MaxLength(8000)]
    public string Description { get; set => SetProperty(ref field, value); }

    [InverseProperty("Wt")]
    public ICollection<WTDeviceIssue> Devices { get; set => SetProperty(ref field, value); }

    public DateTime? Due { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// CalendarEndDate reads this as a duration in minutes.
    /// </summary>
    public int? Estimated { get; set => SetProperty(ref field, value); }
    
    public DateTime? EstimatedEndDate { get; set => SetProperty(ref field, value); }

    [InverseProperty("Wt")]
    public ICollection<WTFormTask> FormTasks { get; set => SetProperty(ref field, value); }

    public DateTime? LastModified { get; set => SetProperty(ref field, value); }

    public long? LastStateUpdateId { get; set; }
    public WTStateUpdateRecord LastStateUpdate { get; set => SetProperty(ref field, value); }

    public long? LastUpdateId { get; set; }
    public WTUpdate LastUpdate { get; set => SetProperty(ref field, value); }

    public long? LeadId { get; set; }
    public User Lead { get; set => SetProperty(ref field, value); }

    public long? LocationId { get; set; }
    public Location Location { get; set => SetProperty(ref field, value); }

    [MaxLength(1000)]
    public string Name { get; set => SetProperty(ref field, value); }

    public string Number { get; set => SetProperty(ref field, value); }

    public DateTime? OnScene { get; set => SetProperty(ref field, value); }

    public long? PmRuleId { get; set; }
    public PMRule PmRule { get; set => SetProperty(ref field, value); }

    public long? PriorityId { get; set; }
    public Priority Priority { get; set => SetProperty(ref field, value); }

    public string Requester { get; set => SetProperty(ref field, value); }

    public string RequesterContact { get; set => SetProperty(ref field, value); }

    public DateTime? Scheduled { get; set => SetProperty(ref field, value); }

    public long? SrId { get; set; }
    public SR Sr { get; set => SetProperty(ref field, value); }

    public long? StateId { get; set; }
    public WTState State { get; set => SetProperty(ref field, value); }

    [InverseProperty("Wt")]
    public ICollection<WTStateUpdateRecord> StateUpdateRecords { get; set => SetProperty(ref field, value); }

    [InverseProperty("Wt")]
    public ICollection<TaskWT> Tasks { get; set => SetProperty(ref field, value); }

    public int TotalActivityMinutes { get; set => SetProperty(ref field, value); }

    public int TotalBillableLaborMinutes { get; set => SetProperty(ref field, value); }

    public string UpdateNotes { get; set => SetProperty(ref field, value); }

    public DateTime? Updated { get; set => SetProperty(ref field, value); }

    public long? UpdatedById { get; set; }
    public User UpdatedBy { get; set => SetProperty(ref field, value); }

    [MaxLength(36)]
    public string Uuid { get; set => SetProperty(ref field, value); }

    public DateTime? Warn { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Each of these gates returns false when State is null or not loaded, instead of throwing.
    /// </summary>
    public bool AllowsConsumableActions => State?.AllowsConsumableActions == true;
    public bool AllowsBillableLaborActions => State?.AllowsBillableLaborActions == true;
    public bool AllowsMiscExpenseActions => State?.AllowsMiscExpenseActions == true;

    /// <summary>
    /// Falls back to 0 when Priority is null or has no Color.
    /// </summary>
    public int PriorityColor => Priority?.Color ?? 0;

    /// <summary>
    /// With a type, only that date is checked. With none, the first set value of Scheduled, Due and
    /// Sr.DueDate is used. A missing date never counts as past due. For example, with no type,
    /// Scheduled null and Due yesterday, Due is chosen and the result is true. The comparison is
    /// against local DateTime.Now.
    /// </summary>
    public bool IsPastDue(PastDueType? type = null)
    {
        var due = type switch
        {
            PastDueType.Due => Due,
            PastDueType.Scheduled => Scheduled,
            PastDueType.CaseDueDate => Sr?.DueDate,
            _ => Scheduled ?? (Due ?? Sr?.DueDate),
        };
        return due is not null && due < DateTime.Now;
    }

    /// <summary>
    /// Order matters here. A null Category returns NotSet even when Name is set, and a non-blank
    /// Name beats any category-specific text.
    /// </summary>
    public string GetSummaryInfo()
    {
        if (Category is null)
        {
            return AppResources.NotSet;
        }

        if (!string.IsNullOrWhiteSpace(Name))
        {
            return Name?.Trim();
        }

        // A category without a type yields NotSet, because the switch below needs a value.
        if (!Category.Type.HasValue)
        {
            return AppResources.NotSet;
        }

        switch (Category.Type.Value)
        {
            case MaintenanceCategoryType.Problem:
                // The check looks at Sr's symptoms, yet GetSymptoms prefers device-level ones, so
                // the list shown can come from the devices. With devices loaded but Sr null, the
                // result is IssuesNotSpecified.
                if (Devices?.Count > 0 && Sr is not null && Sr.Symptoms?.Any() == true)
                {
                    return string.Join(", ", GetSymptoms());
                }
                return AppResources.IssuesNotSpecified;

            case MaintenanceCategoryType.Pm:
                // PmRule must be loaded; a null PmRule or a null Name gives PmGroupNotSpecified.
                return PmRule?.Name ?? AppResources.PmGroupNotSpecified;

            case MaintenanceCategoryType.Configuration:
            case MaintenanceCategoryType.Install:
            case MaintenanceCategoryType.Uninstall:
            case MaintenanceCategoryType.Task:
                // A null Devices collection, for example when it was not included in the query, is
                // treated the same as an empty one.
                if (Devices is null || !Devices.Any())
                {
                    return AppResources.DevicesNotSpecified;
                }

                // Entries without a loaded device or with a blank device name are dropped.
                // Distinct works on the device objects, so a device reached through two issues is
                // listed once when both entries share one instance.
                return string.Join(", ", Devices
                    .Where(it => it.DeviceIssue?.Device is not null)
                    .Select(it => it.DeviceIssue.Device)
                    .Where(it => !string.IsNullOrWhiteSpace(it.Name))
                    .Distinct()
                    .OrderBy(it => it.Name)
                    .Select(it => it.Name));

            default:
                return AppResources.NotSet;
        }
    }

    /// <summary>
    /// Gathers symptoms from every device issue, dropping null and blank-named ones, removing
    /// repeats and sorting by name. Only when that yields nothing does it use Sr's symptoms, which
    /// are unsorted and not filtered for blank names.
    /// </summary>
    public IEnumerable<Symptom> GetSymptoms()
    {
        Symptom[] symptoms = null;

        if (Devices is not null && Devices.Count > 0)
        {
            symptoms = Devices
                .Where(it => it.DeviceIssue?.Symptoms is not null)
                .SelectMany(it => it.DeviceIssue.Symptoms)
                .Where(it => it.Symptom is not null && !string.IsNullOrWhiteSpace(it.Symptom.Name))
                .Select(it => it.Symptom)
                .Distinct()
                .OrderBy(it => it.Name)
                .ToArray();
        }

        // The is-pattern doubles as a null check: a null Sr or Symptoms makes the whole chain
        // null, which fails the pattern and yields an empty array.
        return symptoms is not null && symptoms.Length > 0
            ? symptoms
            : Sr?.Symptoms?.Where(it => it.Symptom is not null).Select(it => it.Symptom) is IEnumerable<Symptom> issuesList
                ? issuesList
                : Array.Empty<Symptom>();
    }

    /// <summary>
    /// Assigned must be non-null; entries whose User is not loaded are skipped.
    /// </summary>
    public IEnumerable<User> GetAssignees() => Assigned.Where(it => it.User is not null).Select(it => it.User);


    /// <summary>
    /// Starts at Scheduled, or now if it is unset, and adds Estimated minutes with a floor of 30.
    /// Estimated 45 adds 45; Estimated 10 or null adds 30, since null &gt; 30 is false.
    /// </summary>
    public DateTime CalendarEndDate()
    {
        var beginAt = Scheduled ?? DateTime.Now;
        var minutes = (Estimated > 30 ? Estimated : 30) ?? 30;

        return beginAt.AddMinutes(minutes);
    }
}
