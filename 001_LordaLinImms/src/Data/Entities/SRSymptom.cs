/*
 * Maps a symptom recorded for an SR, optionally tied to a device issue, through three optional
 * links. It carries a unique Uuid of up to 36 characters and allows one row for each SR, issue and
 * symptom triple. Each link has a collection on the other side. The composite key is built from
 * the loaded navigations, which IncludeCompositeKey loads.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities;

public class SRSymptom : EntityWithId, IEntityTypeConfiguration<SRSymptom>, IHasCompositeKey, IHasUUID
{
    private DeviceIssue? deviceIssue;
    private SR? sr;
    private Symptom? symptom;
    private String? uuid;

    public long? DeviceIssueId { get; set; }
    public DeviceIssue? DeviceIssue { get => deviceIssue; set => SetProperty(ref deviceIssue, value); }

    public long? SrId { get; set; }
    public SR? Sr { get => sr; set => SetProperty(ref sr, value); }

    public long? SymptomId { get; set; }
    public Symptom? Symptom { get => symptom; set => SetProperty(ref symptom, value); }

    [MaxLength(36)] public String? Uuid { get => uuid; set => SetProperty(ref uuid, value); }

    public void Configure(EntityTypeBuilder<SRSymptom> entity)
    {
        base.Configure(entity);

        entity.HasOne(p => p.DeviceIssue).WithMany(p => p.Symptoms).HasForeignKey(p => p.DeviceIssueId).OnDelete(DeleteBehavior.ClientNoAction);
        entity.HasOne(p => p.Sr).WithMany(p => p.Symptoms).HasForeignKey(p => p.SrId).OnDelete(DeleteBehavior.ClientNoAction);
        entity.HasOne(p => p.Symptom).WithMany(p => p.SrSymptoms).HasForeignKey(p => p.SymptomId).OnDelete(DeleteBehavior.ClientNoAction);
        entity.HasIndex(p => p.Uuid).IsUnique();
        entity.HasIndex(p => new { p.SrId, p.DeviceIssueId, p.SymptomId }).IsUnique();
    }

    /// <summary>
    /// The key exists only when all three navigations are loaded with an Id above zero. For
    /// example, Sr.Id 5 with DeviceIssue null makes the test false, so the key is null. Otherwise
    /// it nests (Sr, DeviceIssue) and then adds Symptom, in the same order as the triple index.
    /// </summary>
    [NotMapped]
    public object? CompositeKey => (Sr?.Id > 0 && DeviceIssue?.Id > 0 && Symptom?.Id > 0)
        ? UniqueKey.CompositeOf(UniqueKey.CompositeOf(UniqueKey.Of(Sr), UniqueKey.Of(DeviceIssue)), UniqueKey.Of(Symptom))
        : null;

    public IQueryable<DataEntity> IncludeCompositeKey(IQueryable<DataEntity> q)
    {
        return q.Cast<SRSymptom>().Include(it => it.Sr).Include(it => it.DeviceIssue).Include(it => it.Symptom);
    }
}
