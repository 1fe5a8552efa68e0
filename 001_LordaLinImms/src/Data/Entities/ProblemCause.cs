/*
 * Maps a problem cause as a tree node for Entity Framework Core: each cause has an optional parent
 * and a collection of children, plus creation, update and approval audit fields that each point to
 * a user. Device issues and SR rows refer to causes through their Cause navigation. Configure
 * links the tree and audit users with SetNull deletes, keeps Uuid, Name and the owned materialized
 * path unique, and stores the category enum as text.
 */
using LordaLin.Imms.Client;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities;

public class ProblemCause : HierarchicalObject<ProblemCause>, IHasLastModified, IEntityTypeConfiguration<ProblemCause>
{
    private DateTime? approved;

    private User approvedBy;

    private ProblemCauseCategory? category;

    private ICollection<ProblemCause> children;

    private DateTime? created;

    private User createdBy;

    private ICollection<DeviceIssue> deviceIssues;

    private DateTime? lastModified;

    private int? order;

    private ProblemCause parent;

    private ICollection<SR> srs;

    private DateTime? updated;

    private User updatedBy;

    public DateTime? Approved
    {
        get => approved;
        set => SetProperty(ref approved, value);
    }

    public long? ApprovedById { get; set; }

    public User ApprovedBy
    {
        get => approvedBy;

        set => SetProperty(ref approvedBy, value);
    }

    public ProblemCauseCategory? Category
    {
        get => category;
        set => SetProperty(ref category, value);
    }

    /// <summary>
    /// InverseProperty pairs this collection with Parent, and Configure declares the same pair
    /// fluently, so both name one relationship.
    /// </summary>
    [InverseProperty("Parent")]
    public override ICollection<ProblemCause> Children
    {
        get => children;
        set => SetProperty(ref children, value);
    }

    public DateTime? Created
    {
        get => created;
        set => SetProperty(ref created, value);
    }

    public long? CreatedById { get; set; }

    public User CreatedBy
    {
        get => createdBy;

        set => SetProperty(ref createdBy, value);
    }

    /// <summary>
    /// Pairs with a Cause navigation on DeviceIssue. No delete behavior is set for that
    /// relationship here, so EF Core's default for it applies.
    /// </summary>
    [InverseProperty("Cause")]
    public ICollection<DeviceIssue> DeviceIssues
    {
        get => deviceIssues;
        set => SetProperty(ref deviceIssues, value);
    }

    public DateTime? LastModified
    {
        get => lastModified;
        set => SetProperty(ref lastModified, value);
    }

    public int? Order
    {
        get => order;
        set => SetProperty(ref order, value);
    }

    public long? ParentId { get; set; }

    public override ProblemCause Parent
    {
        get => parent;

        set => SetProperty(ref parent, value);
    }

    [InverseProperty("Cause")]
    public ICollection<SR> Srs
    {
        get => srs;
        set => SetProperty(ref srs, value);
    }

    public DateTime? Updated
    {
        get => updated;
        set => SetProperty(ref updated, value);
    }

    public long? UpdatedById { get; set; }

    public User UpdatedBy
    {
        get => updatedBy;

        set => SetProperty(ref updatedBy, value);
    }

    public void Configure(EntityTypeBuilder<ProblemCause> entity)
    {
        // The inherited hierarchical mapping is applied before the relationships below.
        base.Configure(entity);

        // relationships
        entity.HasOne(p => p.ApprovedBy)
            .WithMany()
            .HasForeignKey(p => p.ApprovedById)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.CreatedBy)
            .WithMany()
            .HasForeignKey(p => p.CreatedById)
            .OnDelete(DeleteBehavior.SetNull);

        // Deleting a parent nulls ParentId on its children, so they become roots instead of being
        // deleted with it.
        entity.HasOne(p => p.Parent)
            .WithMany(p => p.Children)
            .HasForeignKey(p => p.ParentId)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.UpdatedBy)
            .WithMany()
            .HasForeignKey(p => p.UpdatedById)
            .OnDelete(DeleteBehavior.SetNull);

        // indices
        entity.HasIndex(p => p.Uuid)
            .IsUnique();
        // Name is unique across all causes, not only among siblings, so two branches cannot reuse
        // a label.
        entity.HasIndex(p => p.Name)
            .IsUnique();
        // MaterializedPath is an owned type stored with its cause, and its unique Path means no
        // two causes can share a path.
        entity.OwnsOne(p => p.MaterializedPath, b =>
        {
            b.HasIndex(p => p.Path)
            .IsUnique();
        });

        // The category is stored by member name, as with the enum in Priority.
        entity.Property(p => p.Category)
            .HasConversion<string>();
    }
}
