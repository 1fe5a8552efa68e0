using System.ComponentModel.DataAnnotations.Schema;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// Gets and/or sets a symptom (reason for service) that's associated with tikets.
/// </summary>
public class Symptom : HierarchicalObject<Symptom>, IHasLastModified, IEntityTypeConfiguration<Symptom>
{
    private DateTime? approved;
    private User? approvedBy;
    /// <summary>
    /// Filled from Parent through the inverse property; it is null until the collection is loaded
    /// or assigned.
    /// </summary>
    private ICollection<Symptom>? children;
    private DateTime? created;
    private User? createdBy;
    /// <summary>
    /// Listed in the tree as a heading for its children.
    /// </summary>
    private bool groupLabel = false;
    private DateTime? lastModified;
    private int? minutes;
    private ICollection<SymptomOccurrences>? occurrences;
    private int? order;
    private Symptom? parent;
    private SymptomSeverity? severity;
    private ICollection<SRSymptom>? srSymptoms;
    private DateTime? updated;
    private User? updatedBy;

    /// <summary>
    /// Gets and/or sets the date and time when this symptom was approved.
    /// </summary>
    public DateTime? Approved
    {
        get => approved;
        set => SetProperty(ref approved, value);
    }

    /// <summary>
    /// Gets and/or sets that identifier of the user who represents the person that approved this symptom.
    /// </summary>
    public long? ApprovedById { get; set; }

    /// <summary>
    /// Gets and/or sets the user who represents the person that approved this symptom.
    /// </summary>
    public User? ApprovedBy
    {
        get => approvedBy;
        set => SetProperty(ref approvedBy, value);
    }

    /// <summary>
    /// Pairs with Parent so EF Core maps one self-referencing relationship instead of two.
    /// </summary>
    [InverseProperty(nameof(Parent))]
    public override ICollection<Symptom>? Children
    {
        get => children;
        set => SetProperty(ref children, value);
    }

    /// <summary>
    /// Gets and/or sets the date and time when this symptom was created.
    /// </summary>
    public DateTime? Created
    {
        get => created;
        set => SetProperty(ref created, value);
    }

    /// <summary>
    /// Gets and/or sets that identifier of the user who represents the person that created this symptom.
    /// </summary>
    public long? CreatedById { get; set; }

    /// <summary>
    /// Gets and/or sets the user who represents the person that created this symptom.
    /// </summary>
    public User? CreatedBy
    {
        get => createdBy;
        set => SetProperty(ref createdBy, value);
    }

    public bool GroupLabel
    {
        get => groupLabel;
        set => SetProperty(ref groupLabel, value);
    }

    /// <summary>
    /// Gets and/or sets the date and time the sync entity was last modified.
    /// </summary>
    public DateTime? LastModified
    {
        get => lastModified;
        set => SetProperty(ref lastModified, value);
    }

    /// <summary>
    /// Gets and/or sets the number of minutes spent addressing this symptom.
    /// </summary>
    public int? Minutes
    {
        get => minutes;
        set => SetProperty(ref minutes, value);
    }

    /// <summary>
    /// Usage counts per contract and device type; they are deleted along with the symptom.
    /// </summary>
    [InverseProperty(nameof(SymptomOccurrences.Symptom))]
    public ICollection<SymptomOccurrences>? Occurrences
    {
        get => occurrences;
        set => SetProperty(ref occurrences, value);
    }

    /// <summary>
    /// Gets and/or sets the order this symptom should be listed.
    /// </summary>
    public int? Order
    {
        get => order;
        set => SetProperty(ref order, value);
    }

    public long? ParentId { get; set; }

    /// <summary>
    /// Gets and/or sets the parent this symptom is under.
    /// </summary>
    public override Symptom? Parent
    {
        get => parent;
        set => SetProperty(ref parent, value);
    }

    /// <summary>
    /// Gets and/or sets the severity of this symptom.
    /// </summary>
    public SymptomSeverity? Severity
    {
        get => severity;
        set => SetProperty(ref severity, value);
    }

    [InverseProperty(nameof(SRSymptom.Symptom))]
    public ICollection<SRSymptom>? SrSymptoms
    {
        get => srSymptoms;
        set => SetProperty(ref srSymptoms, value);
    }

    /// <summary>
    /// Gets and/or sets the date and time when this symptom was updated.
    /// </summary>
    public DateTime? Updated
    {
        get => updated;
        set => SetProperty(ref updated, value);
    }

    /// <summary>
    /// Gets and/or sets that identifier of the user who represents the person that updated this symptom.
    /// </summary>
    public long? UpdatedById { get; set; }

    /// <summary>
    /// Gets and/or sets the user who represents the person that updated this symptom.
    /// </summary>
    public User? UpdatedBy
    {
        get => updatedBy;
        set => SetProperty(ref updatedBy, value);
    }

    public void Configure(EntityTypeBuilder<Symptom> entity)
    {
        Configure<Symptom>(entity);
        // Severity is stored as the enum member name, so renaming a member invalidates stored
        // values.
        _ = entity.Property(p => p.Severity).HasConversion<string>();
        _ = entity.HasOne(p => p.ApprovedBy)
            .WithMany()
            .HasForeignKey(p => p.ApprovedById)
            .OnDelete(DeleteBehavior.SetNull);
        _ = entity.HasOne(p => p.CreatedBy)
            .WithMany()
            .HasForeignKey(p => p.CreatedById)
            .OnDelete(DeleteBehavior.SetNull);
        // Deleting a parent does not delete its children; their ParentId becomes null, which turns
        // each one into a root. Their materialized paths still need to be rebuilt separately.
        _ = entity.HasOne(p => p.Parent)
            .WithMany(p => p.Children)
            .HasForeignKey(p => p.ParentId)
            .OnDelete(DeleteBehavior.SetNull);
        _ = entity.HasOne(p => p.UpdatedBy)
            .WithMany()
            .HasForeignKey(p => p.UpdatedById)
            .OnDelete(DeleteBehavior.SetNull);
        // Uuid is unique, so it can identify a symptom across systems where the numeric Id
        // differs.
        _ = entity.HasIndex(p => p.Uuid).IsUnique();
        // The path is an owned value stored in this table's columns; its uniqueness means no two
        // symptoms can have the same position in the tree, so moving a node must update its path
        // and the paths under it.
        _ = entity.OwnsOne(p => p.MaterializedPath).HasIndex(p => p.Path).IsUnique();
    }
}
