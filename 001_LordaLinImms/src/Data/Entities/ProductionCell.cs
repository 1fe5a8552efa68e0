/*
 * Maps a production cell: a named, optionally disabled record with a description of up to 8000
 * characters, creation and update audit fields that point to users, and an optional production
 * line. Configure links the audit users with SetNull and the line with Cascade.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using System;
using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities;

public class ProductionCell : EntityWithId, IEntityTypeConfiguration<ProductionCell>
{
    private DateTime? created;

    private User createdBy;

    private string description;

    private bool disabled;

    private string name;

    private ProductionLine productionLine;

    private DateTime? updated;

    private User updatedBy;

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

    [MaxLength(8000)]
    public string Description
    {
        get => description;
        set => SetProperty(ref description, value);
    }

    public bool Disabled
    {
        get => disabled;
        set => SetProperty(ref disabled, value);
    }

    public string Name
    {
        get => name;
        set => SetProperty(ref name, value);
    }

    public long? ProductionLineId { get; set; }

    public ProductionLine ProductionLine
    {
        get => productionLine;

        set => SetProperty(ref productionLine, value);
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

    public void Configure(EntityTypeBuilder<ProductionCell> entity)
    {
        // The inherited mapping is applied first. The user links below use SetNull, so deleting a
        // user keeps the cell and clears CreatedById or UpdatedById.
        base.Configure(entity);

        // relationships
        entity.HasOne(p => p.CreatedBy)
            .WithMany()
            .HasForeignKey(p => p.CreatedById)
            .OnDelete(DeleteBehavior.SetNull);

        // WithMany() has no inverse navigation, so ProductionLine exposes no collection of cells.
        // Deleting a line deletes its cells, while the nullable ProductionLineId still allows a
        // cell with no line.
        entity.HasOne(p => p.ProductionLine)
            .WithMany()
            .HasForeignKey(p => p.ProductionLineId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(p => p.UpdatedBy)
            .WithMany()
            .HasForeignKey(p => p.UpdatedById)
            .OnDelete(DeleteBehavior.SetNull);
    }
}
