/*
 * Defines the stored record of one work form's data: when it was created, completed and modified,
 * who created it, and which revision, device, task, Sr and Wt rows it belongs to. Each navigation
 * has a nullable id column beside it, and setters go through SetProperty on the base entity.
 * Configure maps this type and its derived types into one table, told apart by a discriminator
 * column. The generic subclass narrows Revision to one specific revision type.
 */
using System.ComponentModel.DataAnnotations;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class WorkFormData : EntityWithId, IHasUUID, IHasLastModified, IEntityTypeConfiguration<WorkFormData> {
    DateTime? created;
    public DateTime? Created { get => created; set => SetProperty(ref created, value); }
    public long? CreatedById { get; set; }
    User? createdBy;
    public User? CreatedBy { get => createdBy; set => SetProperty(ref createdBy, value); }
    DateTime? dateCompleted;
    public DateTime? DateCompleted { get => dateCompleted; set => SetProperty(ref dateCompleted, value); }
    public long? DeviceId { get; set; }
    Device? device;
    public Device? Device { get => device; set => SetProperty(ref device, value); }
    DateTime? lastModified;
    public DateTime? LastModified { get => lastModified; set => SetProperty(ref lastModified, value); }
    public long? RevisionId { get; set; }
    WorkFormRevision? revision;
    public WorkFormRevision? Revision { get => revision; set => SetProperty(ref revision, value); }
    public long? SrId { get; set; }
    SR? sr;
    public SR? Sr { get => sr; set => SetProperty(ref sr, value); }
    public long? TaskId { get; set; }
    Task? task;
    public Task? Task { get => task; set => SetProperty(ref task, value); }
    DateTime? updated;
    public DateTime? Updated { get => updated; set => SetProperty(ref updated, value); }
    string? uuid;
    [MaxLength(36)]
    public string? Uuid { get => uuid; set => SetProperty(ref uuid, value); }
    public long? WtId { get; set; }
    WT? wt;
    public WT? Wt { get => wt; set => SetProperty(ref wt, value); }

    public void Configure(EntityTypeBuilder<WorkFormData> entity) {
        Configure<WorkFormData>(entity);
        // A string discriminator lets derived types share this table, and the index supports
        // queries filtered to one derived type.
        entity.HasDiscriminator<string>(DiscriminatorColumn);
        entity.HasIndex(DiscriminatorColumn);
        // Deleting the creator, device, Sr or Wt row only nulls that link and keeps this record,
        // while deleting its revision or task deletes this record too.
        entity.HasOne(p => p.CreatedBy).WithMany().HasForeignKey(p => p.CreatedById).OnDelete(DeleteBehavior.SetNull);
        entity.HasOne(p => p.Device).WithMany().HasForeignKey(p => p.DeviceId).OnDelete(DeleteBehavior.SetNull);
        entity.HasOne(p => p.Revision).WithMany().HasForeignKey(p => p.RevisionId).OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.Sr).WithMany().HasForeignKey(p => p.SrId).OnDelete(DeleteBehavior.SetNull);
        entity.HasOne(p => p.Task).WithMany().HasForeignKey(p => p.TaskId).OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.Wt).WithMany().HasForeignKey(p => p.WtId).OnDelete(DeleteBehavior.SetNull);
        // Each non-null Uuid may appear on only one record, and MaxLength(36) fits the
        // 36-character text form of a GUID.
        entity.HasIndex(p => p.Uuid).IsUnique();
    }
}

/// <summary>
/// For example, a WorkFormData&lt;SomeRevision&gt; exposes Revision typed as SomeRevision while
/// storing it through the base property.
/// </summary>
public abstract class WorkFormData<TWorkFormRevision>: WorkFormData
where TWorkFormRevision: WorkFormRevision {
    /// <summary>
    /// The getter casts, so a stored revision of another type throws InvalidCastException; a null
    /// revision comes back as null despite the non-nullable type.
    /// </summary>
    public new TWorkFormRevision Revision { get => (TWorkFormRevision)base.Revision!; set => base.Revision = (WorkFormRevision?)value; }
}
