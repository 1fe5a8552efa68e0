/*
 * Specializes the generic entity state for devices and derives its flags from attached logical
 * states. Each flag asks ContainsLogical for the string that GetEnumMemberAttributeValue gives for
 * one DeviceLogicalStateType member. The flags are read-only and evaluated on each read.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Data.Entities;

public class DeviceState : EntityState<DeviceStateReason, DeviceLogicalState>, IEntityTypeConfiguration<DeviceState>
{
    public void Configure(EntityTypeBuilder<DeviceState> entity)
    {
        Configure<DeviceState>(entity);
    }

    /// <summary>
    /// True when a device in this state is considered installed.
    /// </summary>
    public bool ConsiderInstalled => ContainsLogical(DeviceLogicalStateType.ConsiderInstalled.GetEnumMemberAttributeValue());

    /// <summary>
    /// DeviceMachineTransition reads this flag on both source and target to decide whether a
    /// transition involves an asset.
    /// </summary>
    public bool RequiresAssetInstalled => ContainsLogical(DeviceLogicalStateType.RequiresAssetInstalled.GetEnumMemberAttributeValue());

    public override bool AllowsReleaseDate => ContainsLogical(DeviceLogicalStateType.DeviceAllowReleaseDate.GetEnumMemberAttributeValue());

    public override bool RequiresReleaseDate => ContainsLogical(DeviceLogicalStateType.DeviceRequireReleaseDate.GetEnumMemberAttributeValue());
}
