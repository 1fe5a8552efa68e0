/*
 * Specializes LogicalState for WTState and publishes the logical-state strings that count as
 * closed. Those strings are the EnumMember values of WtCanceled and WtClosed.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Collections.Immutable;

namespace LordaLin.Imms.Data.Entities;

public class WTLogicalState : LogicalState<WTState>,
    IEntityTypeConfiguration<WTLogicalState>
{
    /// <summary>
    /// Holds strings rather than enum values, so callers compare against stored logical-state text;
    /// the set is built once when the type loads.
    /// </summary>
    public static readonly ImmutableHashSet<string> ClosedWtLogicalStateTypes =
        ImmutableHashSet.Create<string>(
          [ WTLogicalStateType.WtCanceled.GetEnumMemberAttributeValue(),
            WTLogicalStateType.WtClosed.GetEnumMemberAttributeValue() ]
        );

    public void Configure(EntityTypeBuilder<WTLogicalState> entity)
    {
        base.Configure(entity);
    }
}
