/*
 * Stores one update record with optional links to an asset, device, invoice, location, Sr, Wt,
 * task and other records, and maps those links with EF Core in Configure. CanEdit decides whether
 * a user may change the update. It combines the contract's grace period, who created the update,
 * whether other users added updates after it, the Sr state and the user's permissions.
 * GetLaterUpdatesByOtherUsers finds the sibling updates for that check by reaching the owning Sr's
 * AllUpdates collection, whose relationship Configure sets up.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Extensions.Permissions;
using EntityUpdateType = LordaLin.Imms.Client.EntityUpdateType;

namespace LordaLin.Imms.Data.Entities;

public class ImmsEntityUpdate : EntityUpdateWithState,
    IEntityTypeConfiguration<ImmsEntityUpdate>
{
    /// <summary>
    /// Backing fields for the properties below; every setter routes through the inherited
    /// SetProperty, while the matching foreign-key ids are plain auto-properties that bypass it.
    /// </summary>
    private ICollection<Activity> activities;
    private Asset asset;
    private AutoProcessor autoProcessor;
    private ICollection<BillableLabor> billableLaborEntries;
    private Device device;
    private int? deviceBuildId;
    private WorkFormData formData;
    private Invoice invoice;
    private Location location;
    private ICollection<MaterialUsage> materialUsages;
    private ICollection<MiscellaneousUsage> miscellaneousUsages;
    private Priority priority;
    private SR sr;
    private ImmsTask task;
    private EntityUpdate triggerUpdate;
    private EntityUpdateType? type;
    private WT wt;

    [InverseProperty("Update")]
    public ICollection<Activity> Activities
    {
        get => activities;
        set => SetProperty(ref activities, value);
    }

    public long? AssetId { get; set; }
    public Asset Asset
    {
        get => asset;
        set => SetProperty(ref asset, value);
    }

    public long? AutoProcessorId { get; set; }
    public AutoProcessor AutoProcessor
    {
        get => autoProcessor;
        set => SetProperty(ref autoProcessor, value);
    }

    [InverseProperty("Update")]
    public ICollection<BillableLabor> BillableLaborEntries
    {
        get => billableLaborEntries;
        set => SetProperty(ref billableLaborEntries, value);
    }

    public long? DeviceId { get; set; }
    public Device Device
    {
        get => device;
        set => SetProperty(ref device, value);
    }

    /// <summary>
    /// Configure sets no relationship for this, so it stays a plain nullable value.
    /// </summary>
    public int? DeviceBuildId
    {
        get => deviceBuildId;
        set => SetProperty(ref deviceBuildId, value);
    }

    public long? FormDataId { get; set; }
    public WorkFormData FormData
    {
        get => formData;
        set => SetProperty(ref formData, value);
    }

    public long? InvoiceId { get; set; }
    public Invoice Invoice
    {
        get => invoice;
        set => SetProperty(ref invoice, value);
    }

    public long? LocationId { get; set; }
    public Location Location
    {
        get => location;
        set => SetProperty(ref location, value);
    }

    [InverseProperty("Update")]
    public ICollection<MaterialUsage> MaterialUsages
    {
        get => materialUsages;
        set => SetProperty(ref materialUsages, value);
    }

    [InverseProperty("Update")]
    public ICollection<MiscellaneousUsage> MiscellaneousUsages
    {
        get => miscellaneousUsages;
        set => SetProperty(ref miscellaneousUsages, value);
    }

    public long? PriorityId { get; set; }
    public Priority Priority
    {
        get => priority;
        set => SetProperty(ref priority, value);
    }

    public long? SrId { get; set; }
    public SR Sr
    {
        get => sr;
        set => SetProperty(ref sr, value);
    }

    public long? TaskId { get; set; }
    public ImmsTask Task
    {
        get => task;
        set => SetProperty(ref task, value);
    }

    public long? TriggerUpdateId { get; set; }
    public EntityUpdate TriggerUpdate
    {
        get => triggerUpdate;
        set => SetProperty(ref triggerUpdate, value);
    }

    /// <summary>
    /// Stored as text because of the conversion in Configure.
    /// </summary>
    public EntityUpdateType? Type
    {
        get => type;
        set => SetProperty(ref type, value);
    }

    public long? WtId { get; set; }
    public WT Wt
    {
        get => wt;
        set => SetProperty(ref wt, value);
    }

    public void Configure(EntityTypeBuilder<ImmsEntityUpdate> entity)
    {
        // Applies the inherited configuration before the relationships of this type are added.
        Configure<ImmsEntityUpdate>(entity);

        // The enum member's name is stored instead of its number, so renaming a member would leave
        // existing rows holding a name that no longer matches.
        entity.Property(p => p.Type)
            .HasConversion<string>();

        // Deleting the asset deletes its updates; the same cascade applies to Device, Invoice and
        // Location, while the other links are set to null so the update survives.
        entity.HasOne(p => p.Asset)
            .WithMany()
            .HasForeignKey(p => p.AssetId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(p => p.AutoProcessor)
            .WithMany()
            .HasForeignKey(p => p.AutoProcessorId)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.Device)
            .WithMany()
            .HasForeignKey(p => p.DeviceId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(p => p.FormData)           
            .WithMany()
            .HasForeignKey(p => p.FormDataId)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.Invoice)
            .WithMany()
            .HasForeignKey(p => p.InvoiceId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(p => p.Location)
            .WithMany()
            .HasForeignKey(p => p.LocationId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(p => p.Priority)
            .WithMany()
            .HasForeignKey(p => p.PriorityId)
            .OnDelete(DeleteBehavior.SetNull);

        // AllUpdates is the collection that GetLaterUpdatesByOtherUsers reads to find sibling
        // updates.
        entity.HasOne(p => p.Sr)
            .WithMany(sr => sr.AllUpdates)
            .HasForeignKey(p => p.SrId)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.Task)
            .WithMany()
            .HasForeignKey(p => p.TaskId)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.TriggerUpdate)
            .WithMany()
            .HasForeignKey(p => p.TriggerUpdateId)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.Wt)
            .WithMany()
            .HasForeignKey(p => p.WtId)
            .OnDelete(DeleteBehavior.SetNull);
    }

    /// <summary>
    /// Returns true through one of two paths, the creator within the grace period or an Sr state
    /// that allows scope edits; throws for a null user.
    /// </summary>
    public bool CanEdit(User currentUser)
    {
        if(currentUser is null)
            throw new ArgumentNullException(nameof(currentUser));

        // The Sr's contract wins over the Wt's; with no contract or no grace period both paths are
        // refused, even for an open Sr.
        Contract contract = Sr?.Contract ?? Wt?.Contract;
        if(contract?.EditingGracePeriod is null)
            return false;

        if(Created is null)
            return false;

        bool createdByUser = currentUser.Id == CreatedById;
        bool hasLaterUpdates = GetLaterUpdatesByOtherUsers(currentUser.Id).Any();
        // Example: created at 10:00 with a grace period of 3 days, the creator can edit until
        // 10:00 three days later, compared against local time, provided no other user has added a
        // later update.
        bool canEditIfClosed = createdByUser && !hasLaterUpdates && DateTime.Now <= Created.Value.AddDays(contract.EditingGracePeriod.Value);
        // Only tried when the grace-period path fails; it needs an Sr state, so an update linked
        // only through a Wt never qualifies, and the permission checked depends on whether the
        // user created the update.
        bool canEditBecauseOpen = !canEditIfClosed && Sr?.State is not null && Sr.State.AllowsScopeEdit && ((createdByUser && currentUser.CanProgressOwnUpdates()) || (!createdByUser && currentUser.CanProgressOtherUpdates()));
        return canEditIfClosed || canEditBecauseOpen;
    }

    /// <summary>
    /// Returns a lazy sequence, so the Any() in CanEdit stops at the first match.
    /// </summary>
    private IEnumerable<ImmsEntityUpdate> GetLaterUpdatesByOtherUsers(long currentUserId)
    {
        if(Created is null)
            return Enumerable.Empty<ImmsEntityUpdate>();

        // Arms are tested in order; the task arm also checks the runtime type of Task, and any
        // other type, or a broken Sr chain, yields an empty list, so no later updates are found.
        ICollection<ImmsEntityUpdate> allUpdates = this switch
        {
            SRUpdate   => Sr?.AllUpdates                   ?? Enumerable.Empty<ImmsEntityUpdate>().ToList(),
            WTUpdate   => Wt?.Sr?.AllUpdates               ?? Enumerable.Empty<ImmsEntityUpdate>().ToList(),
            PMTaskUpdate { Task: PMTask } or TaskUpdate { Task: DeviceTask } => Task?.Sr?.AllUpdates ?? Enumerable.Empty<ImmsEntityUpdate>().ToList(),
            _          => Enumerable.Empty<ImmsEntityUpdate>().ToList()
        };

        // The strict comparison excludes this update itself, and a sibling with a null Created
        // compares as false and is skipped.
        return allUpdates.Where(it => it.Created > Created && it.CreatedById != currentUserId);
    }
}
