using System.ComponentModel.DataAnnotations.Schema;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// Rule deciding which devices, device types, locations and systems get tasks when an SR is
/// created. Each child collection links back through its SrTaskRule navigation.
/// </summary>
public class SRTaskRule : SRRule, IEntityTypeConfiguration<SRTaskRule>
{
    private SRRuleAssociationType? _associationType;
    private ICollection<SRTaskRuleDeviceType> _deviceTypes;
    private ICollection<SRTaskRuleDevice> _devices;
    private LocationType _groupingLocationType;
    private SRTaskRuleGroupingStrategy? _groupingStrategy;
    private ICollection<SRTaskRuleLocation> _locations;
    private ICollection<SRTaskRuleSystem> _systems;
    private SRTaskRuleTaskGeneration? _taskGeneration;

    // Indicates how the SRaffects the state of the equipment
    // If present, this overrides the setting in the AssociationType for this SR type
    public SRRuleAssociationType? AssociationType
    {
        get => _associationType;
        set => SetProperty(ref _associationType, value);
    }

    // DeviceType tasks to generate
    [InverseProperty("SrTaskRule")]
    public ICollection<SRTaskRuleDeviceType> DeviceTypes
    {
        get => _deviceTypes;
        set => SetProperty(ref _deviceTypes, value);
    }

    // Device tasks to generate
    [InverseProperty("SrTaskRule")]
    public ICollection<SRTaskRuleDevice> Devices
    {
        get => _devices;
        set => SetProperty(ref _devices, value);
    }

    // If "GroupingStrategy" is "SharedByLikeLocations", the type of location to use for grouping
    public long? GroupingLocationTypeId { get; set; }

    public LocationType GroupingLocationType
    {
        get => _groupingLocationType;
        set => SetProperty(ref _groupingLocationType, value);
    }

    // Indicates how to generate tasks for an SR that is associated with multiple assets (like direct loads)
    public SRTaskRuleGroupingStrategy? GroupingStrategy
    {
        get => _groupingStrategy;
        set => SetProperty(ref _groupingStrategy, value);
    }

    [InverseProperty("SrTaskRule")]
    public ICollection<SRTaskRuleLocation> Locations
    {
        get => _locations;
        set => SetProperty(ref _locations, value);
    }

    [InverseProperty("SrTaskRule")]
    public ICollection<SRTaskRuleSystem> Systems
    {
        get => _systems;
        set => SetProperty(ref _systems, value);
    }

    // When an SR is added, indicates how to generate tasks for the equipment inside the SR
    // If present, this overrides the setting in the TaskGeneration for this SR type
    public SRTaskRuleTaskGeneration? TaskGeneration
    {
        get => _taskGeneration;
        set => SetProperty(ref _taskGeneration, value);
    }

    /// <summary>
    /// The base configuration runs first so the settings inherited from SRRule are applied before
    /// these.
    /// </summary>
    public void Configure(EntityTypeBuilder<SRTaskRule> entity)
    {
        base.Configure(entity);
        // Enums are stored as their names, so renaming a member breaks rows already saved with the
        // old name, while reordering members is harmless.
        entity.Property(p => p.AssociationType) // Convert SRRuleAssociationType enum
            .HasConversion<string>();
        entity.Property(p => p.GroupingStrategy) // Convert SRTaskRuleGroupingStrategy enum
            .HasConversion<string>();
        entity.Property(p => p.TaskGeneration) // Convert SRTaskRuleTaskGeneration enum
            .HasConversion<string>();
        // Deleting the LocationType cascades to every rule that groups by it, not just clearing
        // the grouping.
        entity.HasOne(p => p.GroupingLocationType) // LocationType
            .WithMany()
            .HasForeignKey(p => p.GroupingLocationTypeId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
