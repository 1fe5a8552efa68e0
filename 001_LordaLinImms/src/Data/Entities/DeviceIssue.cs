/*
 * Maps a device issue, which ties one Device to one SR record, for Entity Framework Core, with
 * optional links to an asset, location, target state, cause and resolution. DeviceIssueBase holds
 * the fields and relationships a subclass shares, and DeviceIssue adds the cause, resolution,
 * disable flag and child collections. EF Core calls DeviceIssue.Configure, which runs the base
 * mapping first and then adds its own. Every navigation setter stores its value through
 * SetProperty, passing the property's name.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities;

public class DeviceIssue : DeviceIssueBase, ICanBeDisabled, IEntityTypeConfiguration<DeviceIssue>
{
    private ProblemCause? _cause;
    private ICollection<DeviceUpdate>? _deviceUpdates;
    private bool _disabled;
    private Resolution? _resolution;
    private ICollection<SRSymptom>? _symptoms;
    private ICollection<WTDeviceIssue>? _wts;

    public long? CauseId { get; set; }
    public ProblemCause? Cause { get => _cause; set { this.SetProperty(ref _cause, value, nameof(Cause)); } }

    [InverseProperty(nameof(DeviceUpdate.DeviceIssue))]
    public ICollection<DeviceUpdate>? DeviceUpdates { get => _deviceUpdates; set { this.SetProperty(ref _deviceUpdates, value, nameof(DeviceUpdates)); } }

    public bool Disabled { get => _disabled; set { this.SetProperty(ref _disabled, value, nameof(Disabled)); } }

    public long? ResolutionId { get; set; }
    public Resolution? Resolution { get => _resolution; set { this.SetProperty(ref _resolution, value, nameof(Resolution)); } }

    [InverseProperty(nameof(SRSymptom.DeviceIssue))]
    public ICollection<SRSymptom>? Symptoms { get => _symptoms; set { this.SetProperty(ref _symptoms, value, nameof(Symptoms)); } }

    [InverseProperty(nameof(WTDeviceIssue.DeviceIssue))]
    public ICollection<WTDeviceIssue>? Wts { get => _wts; set { this.SetProperty(ref _wts, value, nameof(Wts)); } }

    public void Configure(EntityTypeBuilder<DeviceIssue> entity)
    {
        // Resolves to DeviceIssueBase.Configure<T> and runs first, so the shared indexes and base
        // relationships are in place before the cause and resolution links below are added.
        Configure<DeviceIssue>(entity);

        // Deleting a ProblemCause nulls CauseId in its issues rather than deleting them;
        // ProblemCause.DeviceIssues is the inverse collection.
        entity.HasOne(p => p.Cause)
            .WithMany(p => p.DeviceIssues)
            .HasForeignKey(p => p.CauseId)
            .OnDelete(DeleteBehavior.SetNull);

        // Note that a problem cause history record would be better here, but to keep it simple for the user we're just making it FK
        entity.HasOne(p => p.Resolution)
            .WithMany(p => p.DeviceIssues)
            .HasForeignKey(p => p.ResolutionId)
            .OnDelete(DeleteBehavior.SetNull);
    }
}

/// <summary>
/// Abstract, so it is never created on its own; subclasses call its Configure&lt;T&gt; from their
/// own Configure to pick up these shared mappings.
/// </summary>
public abstract class DeviceIssueBase : EntityWithId, IHasUUID
{
    private Asset? _asset;
    private Device? _device;
    private Location? _location;
    private DeviceState? _resolveBefore;
    private SR? _sr;
    private DateTime? _timeOccurred;
    private DateTime? _timeRestored;
    private string? _uuid;

    public long? AssetId { get; set; }
    public Asset? Asset { get => _asset; set { this.SetProperty(ref _asset, value, nameof(Asset)); } }

    /// <summary>
    /// DeviceId and SrId are plain non-nullable keys; together they form the unique index below, so
    /// a device has at most one issue per SR.
    /// </summary>
    [Required]
    public long DeviceId { get; set; }
    public Device? Device { get => _device; set { this.SetProperty(ref _device, value, nameof(Device)); } }

    public long? LocationId { get; set; }
    public Location? Location { get => _location; set { this.SetProperty(ref _location, value, nameof(Location)); } }

    public long? ResolveBeforeId { get; set; }
    public DeviceState? ResolveBefore { get => _resolveBefore; set { this.SetProperty(ref _resolveBefore, value, nameof(ResolveBefore)); } }

    [Required]
    public long SrId { get; set; }
    public SR? Sr { get => _sr; set { this.SetProperty(ref _sr, value, nameof(Sr)); } }

    public DateTime? TimeOccurred { get => _timeOccurred; set { this.SetProperty(ref _timeOccurred, value, nameof(TimeOccurred)); } }

    public DateTime? TimeRestored { get => _timeRestored; set { this.SetProperty(ref _timeRestored, value, nameof(TimeRestored)); } }

    /// <summary>
    /// 36 characters is the length of a GUID in hyphenated text form; the unique index below
    /// rejects two issues with the same value.
    /// </summary>
    [MaxLength(36)]
    public string? Uuid { get => _uuid; set { this.SetProperty(ref _uuid, value, nameof(Uuid)); } }

    protected new void Configure<T>(EntityTypeBuilder<T> entity) where T : DeviceIssueBase
    {
        // Runs the inherited configuration first; the new modifier hides that method rather than
        // overriding it, so this call is how it still runs.
        base.Configure<T>(entity);

        entity.HasOne(p => p.Asset)
            .WithMany()
            .HasForeignKey(p => p.AssetId)
            .OnDelete(DeleteBehavior.SetNull);

        // Unlike the other optional links, Location cascades, so deleting a Location deletes its
        // device issues as well.
        entity.HasOne(p => p.Location)
            .WithMany()
            .HasForeignKey(p => p.LocationId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(p => p.ResolveBefore)
            .WithMany()
            .HasForeignKey(p => p.ResolveBeforeId)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasIndex(p => p.Uuid).IsUnique();
        entity.HasIndex(p => new { p.SrId, p.DeviceId }).IsUnique();
    }
}
