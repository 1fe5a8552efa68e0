/*
 * Represents a task tied to an Sr, with optional asset, device, location, follow-up Sr and linked
 * Wts, and configures those relationships. CanChangeStatus checks the Sr state against the task's
 * runtime type. IsReal tests the form's category names against a set of transition names.
 * IsPastDue depends on CalculateDueDate, which subclasses supply.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities;

public class ImmsTask : Task,
    IEntityTypeConfiguration<ImmsTask>
{
    private ICollection<Activity> activities;
    private Asset asset;
    private string comment;
    private Device device;
    /// <summary>
    /// Not nullable here, unlike the nullable DeviceBuildId on ImmsEntityUpdate.
    /// </summary>
    private int deviceBuildId;
    private SR followupSr;
    private Location location;
    private int? referencedModelVersion;
    private SR sr;
    private ICollection<TaskWT> wts;

    [InverseProperty("Task")]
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

    [MaxLength(4000)]
    public string Comment
    {
        get => comment;
        set => SetProperty(ref comment, value);
    }

    public long? DeviceId { get; set; }
    public Device Device
    {
        get => device;
        set => SetProperty(ref device, value);
    }

    public int DeviceBuildId
    {
        get => deviceBuildId;
        set => SetProperty(ref deviceBuildId, value);
    }

    public long? FollowupSrId { get; set; }
    public SR FollowupSr
    {
        get => followupSr;
        set => SetProperty(ref followupSr, value);
    }

    public long? LocationId { get; set; }
    public Location Location
    {
        get => location;
        set => SetProperty(ref location, value);
    }

    public int? ReferencedModelVersion
    {
        get => referencedModelVersion;
        set => SetProperty(ref referencedModelVersion, value);
    }

    /// <summary>
    /// Stored in the column ImmsTask_SrId rather than SrId, so queries or migrations that name the
    /// column must use that name.
    /// </summary>
    [Column("ImmsTask_SrId")]
    public long? SrId { get; set; }
    public SR Sr
    {
        get => sr;
        set => SetProperty(ref sr, value);
    }
    
    [InverseProperty("Task")]
    public ICollection<TaskWT> Wts
    {
        get => wts;
        set => SetProperty(ref wts, value);
    }
    
    public void Configure(EntityTypeBuilder<ImmsTask> entity)
    {
        Configure<ImmsTask>(entity);

        entity.HasOne(p => p.Asset)           
            .WithMany()
            .HasForeignKey(p => p.AssetId)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.FollowupSr)
            .WithMany()
            .HasForeignKey(p => p.FollowupSrId)
            .OnDelete(DeleteBehavior.SetNull);
        
        entity.HasOne(p => p.Location)           
            .WithMany()
            .HasForeignKey(p => p.LocationId)
            .OnDelete(DeleteBehavior.Cascade);

        // Deleting an Sr deletes its tasks, and the index below supports lookups by Sr.
        entity.HasOne(p => p.Sr)
            .WithMany(sr => sr.Tasks)
            .HasForeignKey(p => p.SrId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasIndex(p => p.SrId);
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so with no Sr state the result is true; otherwise a PMTask
    /// needs an open state or the task must be a DeviceTask, and the state must allow task status
    /// changes. Example: a PMTask on a closed Sr returns false.
    /// </summary>
    public bool CanChangeStatus => Sr?.State is null || (this is PMTask && !Sr.State.IsClosed || this is DeviceTask) && Sr.State.AllowsTaskStatusChanges;

    /// <summary>
    /// True when there is no form or no categories, or when no category name is in the set.
    /// Example: categories {"A"} with set {"B"} gives true, with set {"A"} gives false.
    /// </summary>
    public bool IsReal(ISet<string> transitionNames)
    {
        if(transitionNames is null)
            throw new ArgumentNullException(nameof(transitionNames));

        return Form?.Categories is null || !Form.Categories.Any() || !Form.Categories.Select(it => it.Category.Name).Any(transitionNames.Contains);
    }

    public bool IsReal(string transitionName)
    {
        if(transitionName is null)
            throw new ArgumentNullException(nameof(transitionName));

        // Wraps the single name in a one-element set so both overloads share one rule.
        return IsReal(ImmutableHashSet.Create(transitionName));
    }

    /// <summary>
    /// With the base CalculateDueDate returning null, the lifted comparison is false, so a task is
    /// past due only when a subclass supplies a date.
    /// </summary>
    public virtual bool IsPastDue()
        => !IsCompleted && CalculateDueDate() < DateTime.Now;

    public virtual DateTime? CalculateDueDate() => null;
}
