using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// A permitted move between two device states inside a device state machine.
/// </summary>
public class DeviceMachineTransition : MachineTransition<DeviceState, DeviceStateMachine>, IEntityTypeConfiguration<DeviceMachineTransition>
{
    /// <summary>
    /// Left empty, so no mapping rules are added for this entity here.
    /// </summary>
    public void Configure(EntityTypeBuilder<DeviceMachineTransition> entity)
    {
    }

    /// <summary>
    /// A transition where the source and target are the same state.
    /// </summary>
    public bool IsReplacementTransition => Source == Target;

    /// <summary>
    /// True when either side of the transition requires an asset to be installed.
    /// </summary>
    public bool HasAssetCapabilities =>
        (Source?.RequiresAssetInstalled ?? false) || (Target?.RequiresAssetInstalled ?? false);

    /// <summary>
    /// True when the transition ends in a state that requires an asset to be installed.
    /// </summary>
    public bool TargetRequiresAsset => Target?.RequiresAssetInstalled ?? false;

    /// <summary>
    /// True when the transition has asset capabilities and <paramref name="device"/> supports assets.
    /// Use this to filter transitions offered against a particular device.
    /// </summary>
    public bool HasAssetCapabilitiesFor(Device? device) => device?.Type?.SupportsAssets == true && HasAssetCapabilities;

    /// <summary>
    /// True when the transition ends in a state that requires an asset and
    /// <paramref name="device"/> supports assets. Use this to filter transitions offered against a particular device.
    /// </summary>
    public bool TargetRequiresAssetFor(Device? device) => device?.Type?.SupportsAssets == true && TargetRequiresAsset;
}
