/*
 * Shared device state: hierarchy links to parent and children, audit stamps and users,
 * criticality, latest state and update records, lead-time settings, location, template and type.
 * Navigations and values go through SetProperty, while each foreign-key Id is a plain
 * auto-property. Concrete subclasses call the protected generic Configure from their own
 * configuration, so every derived entity gets the same relations and delete rules.
 */
using System;
using System.Collections.Generic;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public abstract class DeviceBase : HierarchicalObject<Device>, IHasLastModified
{
    public long? AssetId { get; set; }
    public Asset Asset
    {
        get => asset;
        set => SetProperty(ref asset, value);
    }

    public int BuildId
    {
        get => buildId;
        set => SetProperty(ref buildId, value);
    }
    
    /// <summary>
    /// Overrides the hierarchy base's collection so it is backed by the local children field.
    /// </summary>
    public override ICollection<Device> Children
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

    public Criticality? Criticality
    {
        get => criticality;
        set => SetProperty(ref criticality, value);
    }

    public int? CriticalityNum
    {
        get => criticalityNum;
        set => SetProperty(ref criticalityNum, value);
    }
    
    public string DisplayName
    {
        get => displayName;
        set => SetProperty(ref displayName, value);
    }

    public DateTime? LastModified
    {
        get => lastModified;
        set => SetProperty(ref lastModified, value);
    }
    
    /// <summary>
    /// LastStateUpdateId and LastUpdateId carry the optional one-to-one relations set up in
    /// Configure.
    /// </summary>
    public long? LastStateUpdateId { get; set; }
    public DeviceStateUpdateRecord LastStateUpdate
    {
        get => lastStateUpdate;
        set => SetProperty(ref lastStateUpdate, value);
    }

    public long? LastUpdateId { get; set; }
    public DeviceUpdate LastUpdate
    {
        get => lastUpdate;
        set => SetProperty(ref lastUpdate, value);
    }

    public long? LeadTimeProfileId { get; set; }
    public DefaultLeadTimeProfile LeadTimeProfile
    {
        get => leadTimeProfile;
        set => SetProperty(ref leadTimeProfile, value);
    }
    
    public long? LeadTimeProfileContractId { get; set; }
    public Contract LeadTimeProfileContract
    {
        get => leadTimeProfileContract;
        set => SetProperty(ref leadTimeProfileContract, value);
    }

    public long? LocationId { get; set; }
    public Location Location
    {
        get => location;
        set => SetProperty(ref location, value);
    }

    public long? ParentId { get; set; }
    /// <summary>
    /// Overrides the hierarchy base's parent; ParentId is its key.
    /// </summary>
    public override Device Parent
    {
        get => parent;
        set => SetProperty(ref parent, value);
    }

    public long? StateId { get; set; }
    public DeviceState State
    {
        get => state;
        set => SetProperty(ref state, value);
    }

    public string Tag
    {
        get => tag;
        set => SetProperty(ref tag, value);
    }
    
    public long? TemplateId { get; set; }
    public AssemblyTemplateElement Template
    {
        get => template;
        set => SetProperty(ref template, value);
    }

    public long? TypeId { get; set; }
    public DeviceType Type
    {
        get => type;
        set => SetProperty(ref type, value);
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
    
    /// <summary>
    /// Generic so each subclass passes its own builder. The constraint lets the lambdas reach
    /// DeviceBase members, and HasForeignKey&lt;T&gt; puts the one-to-one keys on the derived
    /// entity.
    /// </summary>
    protected void Configure<T>(EntityTypeBuilder<T> entity)
        where T : DeviceBase
    {
        // The hierarchy base mapping runs first, and the relations below are added to it.
        base.Configure(entity);
        
        // Criticality is stored as a string column instead of a number; a null stays null.
        entity.Property(p => p.Criticality).HasConversion<string>();

        // SetNull means deleting the user clears CreatedById rather than deleting the device.
        entity.HasOne(p => p.CreatedBy)
            .WithMany()
            .HasForeignKey(p => p.CreatedById)
            .OnDelete(DeleteBehavior.SetNull);

        // One-to-one with the key on the device side. EF Core treats such a key as unique, so two
        // devices cannot point at the same record. Deleting the record only nulls the key.
        entity.HasOne(p => p.LastStateUpdate)
            .WithOne()
            .HasForeignKey<T>(p => p.LastStateUpdateId)
            .IsRequired(false)
            .OnDelete(DeleteBehavior.SetNull);

        // Same optional one-to-one pattern for the most recent update record.
        entity.HasOne(p => p.LastUpdate)
            .WithOne()
            .HasForeignKey<T>(p => p.LastUpdateId)
            .IsRequired(false)
            .OnDelete(DeleteBehavior.SetNull);

        // The contract, template and updater links all null out on delete, so removing one of them
        // leaves the device in place.
        entity.HasOne(p => p.LeadTimeProfileContract)
            .WithMany()
            .HasForeignKey(p => p.LeadTimeProfileContractId)
            .OnDelete(DeleteBehavior.SetNull);

        entity.HasOne(p => p.Template)
            .WithMany()
            .HasForeignKey(p => p.TemplateId)
            .OnDelete(DeleteBehavior.SetNull);
        
        entity.HasOne(p => p.UpdatedBy)
            .WithMany()
            .HasForeignKey(p => p.UpdatedById)
            .OnDelete(DeleteBehavior.SetNull);
    }

    private Asset asset;
    /// <summary>
    /// Zero matches the int default; the initializer only makes it explicit.
    /// </summary>
    private int buildId = 0;
    
    private System.Collections.Generic.ICollection<Device> children;

    private DateTime? created;
    private User createdBy;
    
    private Criticality? criticality;
    private int? criticalityNum;

    private string displayName;
    private DateTime? lastModified;

    private DeviceStateUpdateRecord lastStateUpdate;
    private DeviceUpdate lastUpdate;
    
    private DefaultLeadTimeProfile leadTimeProfile;
    private Contract leadTimeProfileContract;
    private Location location;

    private Device parent;

    private DeviceState state;

    private string tag;

    private AssemblyTemplateElement template;
    
    private DeviceType type;
    private DateTime? updated;
    private User updatedBy;
}
