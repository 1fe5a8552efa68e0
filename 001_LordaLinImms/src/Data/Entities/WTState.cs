/*
 * Describes one WT state whose flags come from its attached logical states. Each property asks the
 * inherited ContainsLogical whether the EnumMember string of one WTLogicalStateType is present.
 * IsOpen is derived as neither closed nor canceled. The two release-date flags override base
 * members. A static set lists the closed and canceled strings for use in queries.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Collections.Immutable;

namespace LordaLin.Imms.Data.Entities;

public class WTState : EntityState<WTStateReason, WTLogicalState>,
    IEntityTypeConfiguration<WTState>
{
    /// <summary>
    /// Holds the same two strings as WTLogicalState.ClosedWtLogicalStateTypes in the other order,
    /// which makes no difference in a hash set.
    /// </summary>
    public static readonly ImmutableHashSet<string> NotOpenStateLogicalSet =
        ImmutableHashSet.Create<string>(
          [ WTLogicalStateType.WtClosed.GetEnumMemberAttributeValue(),
            WTLogicalStateType.WtCanceled.GetEnumMemberAttributeValue() ]
        );

    public void Configure(EntityTypeBuilder<WTState> entity) { }

    public bool IsClosed { get => ContainsLogical(WTLogicalStateType.WtClosed.GetEnumMemberAttributeValue()); }
    public bool IsCanceled { get => ContainsLogical(WTLogicalStateType.WtCanceled.GetEnumMemberAttributeValue()); }
    /// <summary>
    /// If ContainsLogical reports false for both WtClosed and WtCanceled, the state is open, even
    /// when it holds no other logical states. A state holding either one is not open.
    /// </summary>
    public bool IsOpen { get => !IsClosed && !IsCanceled; }
    public bool IsPendingMaintenance { get => ContainsLogical(WTLogicalStateType.WtPendingMaintenance.GetEnumMemberAttributeValue()); }
    public bool AllowsConsumableActions { get => ContainsLogical(WTLogicalStateType.WtAllowConsumableActions.GetEnumMemberAttributeValue()); }
    public bool AllowsBillableLaborActions { get => ContainsLogical(WTLogicalStateType.WtAllowBillableLaborActions.GetEnumMemberAttributeValue()); }
    public bool AllowsMiscExpenseActions { get => ContainsLogical(WTLogicalStateType.WtAllowMiscExpenseActions.GetEnumMemberAttributeValue()); }
    /// <summary>
    /// These overrides let base-class release-date checks follow the WT-specific logical states.
    /// </summary>
    public override bool AllowsReleaseDate { get => ContainsLogical(WTLogicalStateType.WtAllowReleaseDate.GetEnumMemberAttributeValue()); }
    public override bool RequiresReleaseDate { get => ContainsLogical(WTLogicalStateType.WtRequireReleaseDate.GetEnumMemberAttributeValue()); }
}
