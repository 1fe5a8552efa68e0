/*
 * Stores one snapshot of an asset's state, reusing the AssetBase shape and adding a link to the
 * live asset, a link to the previous snapshot, and typed value collections for custom fields. Each
 * value collection pairs with a History navigation on its value class through InverseProperty,
 * matching the WithMany calls in those classes' Configure methods. Configure embeds the owned
 * parts in the snapshot, leaves out the tree collections, and defines what happens to snapshots
 * when the rows they point at are deleted.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities;

public class AssetHistory : AssetBase, IEntityTypeConfiguration<AssetHistory>
{
    #region properties
    private Asset asset;
    /// <summary>
    /// The choice, double, file, long, string and time collections each hold the custom-field
    /// values captured for this snapshot, split by value type.
    /// </summary>
    private ICollection<AssetHistoryChoice> choiceFields;
    /// <summary>
    /// Plain flag with no logic in this class; it is set by callers.
    /// </summary>
    private bool customFieldsMissing;
    private ICollection<AssetHistoryDouble> doubleFields;
    private ICollection<AssetHistoryFile> fileFields;
    private Journal journal;
    private ICollection<AssetHistoryLong> longFields;
    /// <summary>
    /// Earlier snapshot, forming a backward chain of snapshots of the same asset.
    /// </summary>
    private AssetHistory previous;
    private ICollection<AssetHistoryString> stringFields;
    private ICollection<AssetHistoryDatetime> timeFields;

    public long? AssetId { get; set; }


    public Asset Asset
    {
        get 
        {
            return this.asset;
        }
        set
        {
            this.SetProperty(ref this.asset, value);
        }
    }

    /// <summary>
    /// Names the History property on the value class as the other end, so EF builds one
    /// relationship rather than two.
    /// </summary>
    [InverseProperty("History")]
    public ICollection<AssetHistoryChoice> ChoiceFields
    {
        get 
        {
            return this.choiceFields;
        }
        set
        {
            this.SetProperty(ref this.choiceFields, value);
        }
    }

    public bool CustomFieldsMissing
    {
        get 
        {
            return this.customFieldsMissing;
        }
        set
        {
            this.SetProperty(ref this.customFieldsMissing, value);
        }
    }

    [InverseProperty("History")]
    public ICollection<AssetHistoryDouble> DoubleFields
    {
        get 
        {
            return this.doubleFields;
        }
        set
        {
            this.SetProperty(ref this.doubleFields, value);
        }
    }

    [InverseProperty("History")]
    public ICollection<AssetHistoryFile> FileFields
    {
        get 
        {
            return this.fileFields;
        }
        set
        {
            this.SetProperty(ref this.fileFields, value);
        }
    }

    public Journal Journal
    {
        get 
        {
            return this.journal;
        }
        set
        {
            this.SetProperty(ref this.journal, value);
        }
    }

    [InverseProperty("History")]
    public ICollection<AssetHistoryLong> LongFields
    {
        get 
        {
            return this.longFields;
        }
        set
        {
            this.SetProperty(ref this.longFields, value);
        }
    }

    public long? PreviousId { get; set; }


    public AssetHistory Previous
    {
        get 
        {
            return this.previous;
        }
        set
        {
            this.SetProperty(ref this.previous, value);
        }
    }

    [InverseProperty("History")]
    public ICollection<AssetHistoryString> StringFields
    {
        get 
        {
            return this.stringFields;
        }
        set
        {
            this.SetProperty(ref this.stringFields, value);
        }
    }

    [InverseProperty("History")]
    public ICollection<AssetHistoryDatetime> TimeFields
    {
        get 
        {
            return this.timeFields;
        }
        set
        {
            this.SetProperty(ref this.timeFields, value);
        }
    }
    #endregion properties

    public void Configure(EntityTypeBuilder<AssetHistory> entity)
    {
        // The inherited setup runs first, then the owned parts are mapped.
        base.Configure(entity);
        // Journal is owned
        Journal.Configure(entity.OwnsOne(p => p.Journal), DeleteBehavior.SetNull);
        // Lease is owned
        Lease.Configure(entity.OwnsOne(p => p.Lease), DeleteBehavior.Cascade);
        // Purchase is owned
        Purchase.Configure(entity.OwnsOne(p => p.Purchase), DeleteBehavior.Cascade);
        // Warranty is owned
        Warranty.Configure(entity.OwnsOne(p => p.Warranty), DeleteBehavior.Cascade);
        // Children and Devices are left unmapped on snapshots, so no relationship is created for
        // them.
        entity.Ignore(p => p.Children);
        entity.Ignore(p => p.Devices);
        // WithMany() without an argument keeps snapshots out of the asset's collections, and
        // deleting the asset deletes all its snapshots.
        entity.HasOne(p => p.Asset)
            .WithMany()
            .HasForeignKey(p => p.AssetId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.ConditionCode)
            .WithMany()
            .HasForeignKey(p => p.ConditionCodeId)
            .OnDelete(DeleteBehavior.Cascade);
        // Location is the only link here that uses SetNull: deleting a location keeps its
        // snapshots with LocationId cleared, while the other links delete the snapshot.
        entity.HasOne(p => p.Location)
            .WithMany()
            .HasForeignKey(p => p.LocationId)
            .OnDelete(DeleteBehavior.SetNull);
        entity.HasOne(p => p.Model)
            .WithMany()
            .HasForeignKey(p => p.ModelId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.Parent)
            .WithMany()
            .HasForeignKey(p => p.ParentId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.Owner)
            .WithMany()
            .HasForeignKey(p => p.OwnerId)
            .OnDelete(DeleteBehavior.Cascade);
        // Cascades along the chain: if C points back to B and B to A, deleting A deletes B, and
        // deleting B then deletes C.
        entity.HasOne(p => p.Previous)
            .WithMany()
            .HasForeignKey(p => p.PreviousId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.State)
            .WithMany()
            .HasForeignKey(p => p.StateId)
            .OnDelete(DeleteBehavior.Cascade);
        // MaterializedPath is stored inside the snapshot, with an index on Path for path lookups.
        entity.OwnsOne(p => p.MaterializedPath)
            .HasIndex(p => p.Path);
    }
}
