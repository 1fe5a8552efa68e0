/*
 * Maps an asset condition code to its database shape. The class holds a name, title, description,
 * disabled flag, compliance and usability values, audit users and times, and optional links to a
 * supply condition code and a disposal condition code. Every navigation and value property stores
 * into a backing field through SetProperty, while the foreign key ids are plain auto-properties.
 * Configure runs when the model is built: it stores the two enums as text, makes each link
 * nullable on delete, and adds the indexes that keep codes unique.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities;

public class AssetConditionCode : EntityWithId, INamed, IDescribed, ITitled, ICanBeDisabled, IHasLastModified, IEntityTypeConfiguration<AssetConditionCode>
{
    #region properties
    private AssetConditionCompliance? compliance;
    private System.DateTime? created;
    /// <summary>
    /// Audit user, paired with CreatedById; the pair is wired as one relationship in Configure.
    /// </summary>
    private User createdBy;
    private string description;
    private bool disabled;
    private DisposalConditionCode disposalConditionCode;
    private System.DateTime? lastModified;
    private string name;
    private SupplyConditionCode supplyConditionCode;
    private string title;
    private System.DateTime? updated;
    private User updatedBy;
    private AssetConditionUsability? usability;

    public AssetConditionCompliance? Compliance
    {
        get 
        {
            return this.compliance;
        }
        set
        {
            this.SetProperty(ref this.compliance, value);
        }
    }

    public System.DateTime? Created
    {
        get 
        {
            return this.created;
        }
        set
        {
            this.SetProperty(ref this.created, value);
        }
    }

    /// <summary>
    /// Nullable so that deleting the referenced User can null it out under the SetNull rule set in
    /// Configure.
    /// </summary>
    public long? CreatedById { get; set; }


    public User CreatedBy
    {
        get 
        {
            return this.createdBy;
        }
        set
        {
            this.SetProperty(ref this.createdBy, value);
        }
    }

    [MaxLength(4096)]
    public string Description
    {
        get 
        {
            return this.description;
        }
        set
        {
            this.SetProperty(ref this.description, value);
        }
    }

    public bool Disabled
    {
        get 
        {
            return this.disabled;
        }
        set
        {
            this.SetProperty(ref this.disabled, value);
        }
    }

    /// <summary>
    /// Nullable for the same reason as CreatedById, and also part of the unique index with
    /// SupplyConditionCodeId and Compliance.
    /// </summary>
    public long? DisposalConditionCodeId { get; set; }


    public DisposalConditionCode DisposalConditionCode
    {
        get 
        {
            return this.disposalConditionCode;
        }
        set
        {
            this.SetProperty(ref this.disposalConditionCode, value);
        }
    }

    public System.DateTime? LastModified
    {
        get 
        {
            return this.lastModified;
        }
        set
        {
            this.SetProperty(ref this.lastModified, value);
        }
    }

    public string Name
    {
        get 
        {
            return this.name;
        }
        set
        {
            this.SetProperty(ref this.name, value);
        }
    }

    public long? SupplyConditionCodeId { get; set; }


    public SupplyConditionCode SupplyConditionCode
    {
        get 
        {
            return this.supplyConditionCode;
        }
        set
        {
            this.SetProperty(ref this.supplyConditionCode, value);
        }
    }

    public string Title
    {
        get 
        {
            return this.title;
        }
        set
        {
            this.SetProperty(ref this.title, value);
        }
    }

    public System.DateTime? Updated
    {
        get 
        {
            return this.updated;
        }
        set
        {
            this.SetProperty(ref this.updated, value);
        }
    }

    public long? UpdatedById { get; set; }


    public User UpdatedBy
    {
        get 
        {
            return this.updatedBy;
        }
        set
        {
            this.SetProperty(ref this.updatedBy, value);
        }
    }

    public AssetConditionUsability? Usability
    {
        get 
        {
            return this.usability;
        }
        set
        {
            this.SetProperty(ref this.usability, value);
        }
    }
    #endregion properties

    public void Configure(EntityTypeBuilder<AssetConditionCode> entity)
    {
        // The inherited setup runs first; the lines below add to it.
        base.Configure(entity);
        // Stores the enum member name as text rather than its number, so renaming a member changes
        // the stored value and existing rows no longer match it.
        entity.Property(p => p.Compliance)
            .HasConversion<string>();
        entity.Property(p => p.Usability)
            .HasConversion<string>();
        // Deleting a User sets this key to null instead of deleting the condition code; the same
        // holds for the three relationships below.
        entity.HasOne(p => p.CreatedBy)
            .WithMany()
            .HasForeignKey(p => p.CreatedById)
            .OnDelete(DeleteBehavior.SetNull);
        entity.HasOne(p => p.DisposalConditionCode)
            .WithMany()
            .HasForeignKey(p => p.DisposalConditionCodeId)
            .OnDelete(DeleteBehavior.SetNull);
        entity.HasOne(p => p.SupplyConditionCode)
            .WithMany()
            .HasForeignKey(p => p.SupplyConditionCodeId)
            .OnDelete(DeleteBehavior.SetNull);
        entity.HasOne(p => p.UpdatedBy)
            .WithMany()
            .HasForeignKey(p => p.UpdatedById)
            .OnDelete(DeleteBehavior.SetNull);
        // Non-unique index for lookups by usability.
        entity.HasIndex(p => p.Usability);
        // A name may repeat only with a different compliance value: two rows named alike, both
        // with the same compliance, are rejected by the database.
        entity.HasIndex(p => new
        {
            p.Name,
            p.Compliance,
        }).IsUnique();
        // Each supply/disposal/compliance combination may appear once; for example, supply 3 with
        // disposal 5 can exist once per compliance value.
        entity.HasIndex(p => new
        {
            p.SupplyConditionCodeId,
            p.DisposalConditionCodeId,
            p.Compliance,
        }).IsUnique();
    }
}
