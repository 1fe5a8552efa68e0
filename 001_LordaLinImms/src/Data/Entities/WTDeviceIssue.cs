/*
 * Links one WT to one DeviceIssue through two required foreign keys and carries its own Uuid.
 * Configure makes deleting either end cascade to the link. Unique indexes allow one link per pair
 * of WtId and DeviceIssueId, and one row per Uuid.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities;

public class WTDeviceIssue : EntityWithId, IHasUUID,
    IEntityTypeConfiguration<WTDeviceIssue>
{
    /// <summary>
    /// These fields start as default! (null) until EF or a caller assigns them; each setter passes
    /// through the inherited SetProperty.
    /// </summary>
    private DeviceIssue device_issue = default!;
    private string uuid = default!;
    private WT wt = default!;

    [Required]
    public long DeviceIssueId { get; set; }
    /// <summary>
    /// BackingField lets EF read and write device_issue directly instead of going through the
    /// setter.
    /// </summary>
    [BackingField(nameof(device_issue))]
    public DeviceIssue DeviceIssue
    {
        get => device_issue;
        set => SetProperty(ref device_issue, value);
    }
    /// <summary>
    /// 36 characters is the length of a hyphenated GUID string such as 8-4-4-4-12 hex digits plus
    /// four hyphens.
    /// </summary>
    [MaxLength(36)]
    public string Uuid
    {
        get => uuid;
        set => SetProperty(ref uuid, value);
    }
    [Required]
    public long WtId { get; set; }
    public WT Wt
    {
        get => wt;
        set => SetProperty(ref wt, value);
    }

    public void Configure(EntityTypeBuilder<WTDeviceIssue> entity)
    {
        // Applies EntityWithId's own mapping before the relations and indexes below are added.
        base.Configure(entity);
        entity.HasOne(p => p.DeviceIssue)
                        .WithMany(p => p.Wts)
                        .HasForeignKey(p => p.DeviceIssueId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.Wt)
                        .WithMany(p => p.Devices)
                        .HasForeignKey(p => p.WtId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasIndex(p => p.Uuid).IsUnique();
        // With this index, linking the same device issue to the same WT twice fails at save time.
        entity.HasIndex(p => new { p.WtId, p.DeviceIssueId }).IsUnique();
    }
}
