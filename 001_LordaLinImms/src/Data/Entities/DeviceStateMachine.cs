/*
 * Extends the generic state machine entity for devices with navigation collections for its state
 * dependencies, its state links and the device types that use it. DeviceStateDependency points to
 * DeviceStateMachine twice, as parent and as child, so the InverseProperty attributes tell EF Core
 * which collection pairs with which navigation. Configure only applies the common configuration,
 * because the relationships are mapped from the dependent entities.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities;

public class DeviceStateMachine : EntityStateMachine<DeviceState, DeviceMachineTransition>, IEntityTypeConfiguration<DeviceStateMachine>
{
    /// <summary>
    /// The collections start as null! and stay null until EF Core loads them or a caller assigns
    /// one.
    /// </summary>
    private ICollection<DeviceStateDependency> childDeviceStateDependencies = null!;
    [InverseProperty(nameof(DeviceStateDependency.ChildLifeCycle))]
    public ICollection<DeviceStateDependency> ChildDeviceStateDependencies { get => childDeviceStateDependencies; set => SetProperty(ref childDeviceStateDependencies, value); }
    private bool enforceStateDependency = false;
    public bool EnforceStateDependency { get => enforceStateDependency; set => SetProperty(ref enforceStateDependency, value); }
    private ICollection<DeviceStateDeviceStateMachineLink> links = null!;
    [InverseProperty(nameof(DeviceStateDeviceStateMachineLink.LifeCycle))]
    public ICollection<DeviceStateDeviceStateMachineLink> Links { get => links; set => SetProperty(ref links, value); }
    private ICollection<DeviceStateDependency> parentDeviceStateDependencies = null!;
    [InverseProperty(nameof(DeviceStateDependency.ParentLifeCycle))]
    public ICollection<DeviceStateDependency> ParentDeviceStateDependencies { get => parentDeviceStateDependencies; set => SetProperty(ref parentDeviceStateDependencies, value); }
    private ICollection<DeviceType> types = null!;
    [InverseProperty(nameof(Entities.DeviceType.Machine))]
    public ICollection<DeviceType> Types { get => types; set => SetProperty(ref types, value); }

    public void Configure(EntityTypeBuilder<DeviceStateMachine> entity)
    {
        this.Configure<DeviceStateMachine>(entity);
    }
}
