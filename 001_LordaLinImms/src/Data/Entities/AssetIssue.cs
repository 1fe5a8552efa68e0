/*
 * Defines the persisted record of an issue raised against an asset, and the Entity Framework Core
 * mapping for it, in one type. Most linked records appear as a group of members: a nullable
 * foreign key id, a navigation property, a purged-date column and a 36-character UUID column.
 * Configure runs the shared generic configuration first. It then stores the resolution type as
 * text, wires each navigation to its key so that deleting the target nulls the key, and makes Uuid
 * unique.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;
using System;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// Implementing IEntityTypeConfiguration on the entity itself lets the model builder find the
/// mapping with the type, so the class and its schema rules change together.
/// </summary>
public class AssetIssue : EntityWithId, IHasUUID, IDescribed, IEntityTypeConfiguration<AssetIssue>
{
	/// <summary>
	/// Foreign key ids are plain auto-properties, so setting an id alone does not go through
	/// SetProperty. Only the navigation and value members below route their writes through it.
	/// </summary>
	public long? AssetId { get; set; }
	/// <summary>
	/// Uses the compiler-provided backing field via the field keyword and hands every assignment to
	/// the base type's SetProperty.
	/// </summary>
	public Asset? Asset { get => field; set => SetProperty(ref field, value); }
	public long? AssetModelId { get; set; }
	public AssetModel? AssetModel { get => field; set => SetProperty(ref field, value); }
	public long? AssetModelManufacturerId { get; set; }
	public Organization? AssetModelManufacturer { get => field; set => SetProperty(ref field, value); }
	/// <summary>
	/// Purged-date and UUID members are ordinary columns with no relation configured in Configure.
	/// The SetNull delete rule clears only the matching id, not these values.
	/// </summary>
	public DateTime? AssetModelManufacturerPurgedDate { get => field; set => SetProperty(ref field, value); }
	/// <summary>
	/// A limit of 36 matches the length of a hyphenated GUID string, and EF Core uses it as the
	/// column length when generating the schema.
	/// </summary>
	[System.ComponentModel.DataAnnotations.MaxLength(36)]
	public string? AssetModelManufacturerUUID { get => field; set => SetProperty(ref field, value); }
	public DateTime? AssetModelPurgedDate { get => field; set => SetProperty(ref field, value); }
	[System.ComponentModel.DataAnnotations.MaxLength(36)]
	public string? AssetModelUUID { get => field; set => SetProperty(ref field, value); }
	public long? AssetOwnerId { get; set; }
	public Organization? AssetOwner { get => field; set => SetProperty(ref field, value); }
	public DateTime? AssetOwnerPurgedDate { get => field; set => SetProperty(ref field, value); }
	[System.ComponentModel.DataAnnotations.MaxLength(36)]
	public string? AssetOwnerUUID { get => field; set => SetProperty(ref field, value); }
	public DateTime? AssetPurgedDate { get => field; set => SetProperty(ref field, value); }
	public long? AssetTypeId { get; set; }
	public AssetType? AssetType { get => field; set => SetProperty(ref field, value); }
	public DateTime? AssetTypePurgedDate { get => field; set => SetProperty(ref field, value); }
	[System.ComponentModel.DataAnnotations.MaxLength(36)]
	public string? AssetTypeUUID { get => field; set => SetProperty(ref field, value); }
	public string? AssetUUID { get => field; set => SetProperty(ref field, value); }
	public DateTime? Created { get => field; set => SetProperty(ref field, value); }
	public long? CreatedById { get; set; }
	public User? CreatedBy { get => field; set => SetProperty(ref field, value); }
	public DateTime? Deployed { get => field; set => SetProperty(ref field, value); }
	/// <summary>
	/// Description allows 8192 characters, while Name below allows 4096. Longer values fail at the
	/// database when the column is sized from these limits.
	/// </summary>
	[System.ComponentModel.DataAnnotations.MaxLength(8192)]
	public string? Description { get => field; set => SetProperty(ref field, value); }
	public long? DeviceId { get; set; }
	/// <summary>
	/// Optionally associated physical device.
	/// </summary>
	public Device? Device { get => field; set => SetProperty(ref field, value); }
	public long? DeviceIssueId { get; set; }
	public DeviceIssue? DeviceIssue { get => field; set => SetProperty(ref field, value); }
	public DateTime? DeviceIssuePurgedDate { get => field; set => SetProperty(ref field, value); }
	[System.ComponentModel.DataAnnotations.MaxLength(36)]
	public string? DeviceIssueUUID { get => field; set => SetProperty(ref field, value); }
	public DateTime? DevicePurgedDate { get => field; set => SetProperty(ref field, value); }
	public long? DeviceTypeId { get; set; }
	/// <summary>
	/// Optionally associated device type.
	/// </summary>
	public DeviceType? DeviceType { get => field; set => SetProperty(ref field, value); }
	public DateTime? DeviceTypePurgedDate { get => field; set => SetProperty(ref field, value); }
	[System.ComponentModel.DataAnnotations.MaxLength(36)]
	public string? DeviceTypeUUID { get => field; set => SetProperty(ref field, value); }
	/// <summary>
	/// UUID of the physical device this issue is associated with.
	/// </summary>
	[System.ComponentModel.DataAnnotations.MaxLength(36)]
	public string? DeviceUUID { get => field; set => SetProperty(ref field, value); }
	public DateTime? DowntimeEnd { get => field; set => SetProperty(ref field, value); }
	/// <summary>
	/// Non-nullable, so an issue that never sets it is saved with 0 minutes rather than NULL,
	/// unlike the nullable DowntimeStart and DowntimeEnd timestamps around it.
	/// </summary>
	public long DowntimeMinutes { get => field; set => SetProperty(ref field, value); }
	public DateTime? DowntimeStart { get => field; set => SetProperty(ref field, value); }
	public DateTime? IssueTimeOccurred { get => field; set => SetProperty(ref field, value); }
	public DateTime? IssueTimeRestored { get => field; set => SetProperty(ref field, value); }
	public long? LocationId { get; set; }
	public Location? Location { get => field; set => SetProperty(ref field, value); }
	public DateTime? LocationPurgedDate { get => field; set => SetProperty(ref field, value); }
	[System.ComponentModel.DataAnnotations.MaxLength(36)]
	public string? LocationUUID { get => field; set => SetProperty(ref field, value); }
	public long? LogId { get; set; }
	public AssetIssueJobLog? Log { get => field; set => SetProperty(ref field, value); }
	public DateTime? LogPurgedDate { get => field; set => SetProperty(ref field, value); }
	[System.ComponentModel.DataAnnotations.MaxLength(36)]
	public string? LogUUID { get => field; set => SetProperty(ref field, value); }
	[System.ComponentModel.DataAnnotations.MaxLength(4096)]
	public string? Name { get => field; set => SetProperty(ref field, value); }
	public long? ProblemCauseId { get; set; }
	public ProblemCause? ProblemCause { get => field; set => SetProperty(ref field, value); }
	public DateTime? ProblemCausePurgedDate { get => field; set => SetProperty(ref field, value); }
	[System.ComponentModel.DataAnnotations.MaxLength(36)]
	public string? ProblemCauseUUID { get => field; set => SetProperty(ref field, value); }
	public DateTime? Removed { get => field; set => SetProperty(ref field, value); }
	public long? ResolutionId { get; set; }
	public Resolution? Resolution { get => field; set => SetProperty(ref field, value); }
	public DateTime? ResolutionPurgedDate { get => field; set => SetProperty(ref field, value); }
	/// <summary>
	/// Resolution action store as string
	/// </summary>
	public AssetIssueResolutionType? ResolutionType { get => field; set => SetProperty(ref field, value); }
	/// <summary>
	/// Capped at 36 characters, like the other linked-record UUID columns.
	/// </summary>
	[System.ComponentModel.DataAnnotations.MaxLength(36)]
	public string? ResolutionUUID { get => field; set => SetProperty(ref field, value); }
	public string? SerialNum { get => field; set => SetProperty(ref field, value); }
	/// <summary>
	/// Also non-nullable, so an unset value is stored as 0.
	/// </summary>
	public long ServiceTimeMinutes { get => field; set => SetProperty(ref field, value); }
	/// <summary>
	/// Associated support request (SR) record.
	/// </summary>
	public long? SrId { get; set; }
	/// <summary>
	/// Mapped in Configure to SrId with SetNull, so removing the support request leaves this issue
	/// with a null SrId.
	/// </summary>
	public SR? Sr { get => field; set => SetProperty(ref field, value); }
	public DateTime? SrClosed { get => field; set => SetProperty(ref field, value); }
	public long? SrContractId { get; set; }
	public Contract? SrContract { get => field; set => SetProperty(ref field, value); }
	public DateTime? SrContractPurgedDate { get => field; set => SetProperty(ref field, value); }
	[System.ComponentModel.DataAnnotations.MaxLength(36)]
	public string? SrContractUUID { get => field; set => SetProperty(ref field, value); }
	public DateTime? SrPurgedDate { get => field; set => SetProperty(ref field, value); }
	public DateTime? SrReportedOn { get => field; set => SetProperty(ref field, value); }
	[System.ComponentModel.DataAnnotations.MaxLength(36)]
	public string? SrUUID { get => field; set => SetProperty(ref field, value); }
	/// <summary>
	/// Not configured in Configure, so EF Core's conventions decide how this collection is related
	/// and loaded.
	/// </summary>
	public System.Collections.Generic.ICollection<AssetIssueSymptom>? Symptoms { get => field; set => SetProperty(ref field, value); }
	public string? Tag { get => field; set => SetProperty(ref field, value); }
	/// <summary>
	/// Covered by the unique index in Configure, so saving a second issue with the same Uuid value
	/// fails at the database.
	/// </summary>
	[System.ComponentModel.DataAnnotations.MaxLength(36)]
	public string? Uuid { get => field; set => SetProperty(ref field, value); }
	public long? WtId { get; set; }
	/// <summary>
	/// Mapped in Configure to WtId with the same SetNull rule as the other links.
	/// </summary>
	public WT? Wt { get => field; set => SetProperty(ref field, value); }
	public DateTime? WtClosed { get => field; set => SetProperty(ref field, value); }
	public DateTime? WtPurgedDate { get => field; set => SetProperty(ref field, value); }
	[System.ComponentModel.DataAnnotations.MaxLength(36)]
	public string? WtUUID { get => field; set => SetProperty(ref field, value); }

    /// <summary>
    /// Receives the builder for this entity from the model builder. It layers the entity-specific
    /// rules on top of the generic configuration.
    /// </summary>
    public void Configure(EntityTypeBuilder<AssetIssue> entity)
    {
        // Called before the specific rules so that, where both set the same property, the calls
        // below are applied last and win.
        this.Configure<AssetIssue>(entity);

        // Stores the enum by its member name rather than its number, so renaming an enum member
        // stops existing rows from reading back.
        entity.Property(p => p.ResolutionType).HasConversion<string>();
        // WithMany() with no argument means the related type has no collection pointing back here.
        // SetNull means deleting an Asset nulls AssetId on its issues instead of deleting them,
        // which works because every key here is a nullable long.
        entity.HasOne(p => p.Asset).WithMany().HasForeignKey(p => p.AssetId).OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);
        entity.HasOne(p => p.AssetModel).WithMany().HasForeignKey(p => p.AssetModelId).OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);
        entity.HasOne(p => p.AssetModelManufacturer).WithMany().HasForeignKey(p => p.AssetModelManufacturerId).OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);
        // AssetModelManufacturer and AssetOwner both point at Organization through separate keys,
        // so one organization can fill both roles on the same issue.
        entity.HasOne(p => p.AssetOwner).WithMany().HasForeignKey(p => p.AssetOwnerId).OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);
        entity.HasOne(p => p.AssetType).WithMany().HasForeignKey(p => p.AssetTypeId).OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);
        // Removing the creating user clears CreatedById but keeps the issue row.
        entity.HasOne(p => p.CreatedBy).WithMany().HasForeignKey(p => p.CreatedById).OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);
        entity.HasOne(p => p.Device).WithMany().HasForeignKey(p => p.DeviceId).OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);
        entity.HasOne(p => p.DeviceIssue).WithMany().HasForeignKey(p => p.DeviceIssueId).OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);
        entity.HasOne(p => p.DeviceType).WithMany().HasForeignKey(p => p.DeviceTypeId).OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);
        entity.HasOne(p => p.Location).WithMany().HasForeignKey(p => p.LocationId).OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);
        // Log points at an AssetIssueJobLog row, and deleting that row clears LogId here.
        entity.HasOne(p => p.Log).WithMany().HasForeignKey(p => p.LogId).OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);
        entity.HasOne(p => p.ProblemCause).WithMany().HasForeignKey(p => p.ProblemCauseId).OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);
        entity.HasOne(p => p.Resolution).WithMany().HasForeignKey(p => p.ResolutionId).OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);
        entity.HasOne(p => p.SrContract).WithMany().HasForeignKey(p => p.SrContractId).OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);
        // The Sr and SrContract links are separate relations, so deleting the contract does not
        // clear SrId.
        entity.HasOne(p => p.Sr).WithMany().HasForeignKey(p => p.SrId).OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);
        entity.HasOne(p => p.Wt).WithMany().HasForeignKey(p => p.WtId).OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);
        // Unique index on Uuid, which enforces the one-record-per-UUID rule at the database rather
        // than in this class.
        entity.HasIndex(p => p.Uuid).IsUnique();
    }
}
