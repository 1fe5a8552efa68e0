/*
 * Describes one state an SR can be in, as a set of logical flags inherited from EntityState plus
 * lists of required task and work-ticket states. Every Boolean property except IsOpen answers one
 * question by passing ContainsLogical the string that GetEnumMemberAttributeValue yields for one
 * SRLogicalStateType member, so a new capability needs both an enum member and a matching
 * property. IsOpen and NotOpenStateLogicalSet encode the same three closing flags, one per
 * instance and one as a shared set. Required PM task states are held as a single
 * semicolon-separated string, while required work-ticket state ids are a string collection that EF
 * Core converts for storage.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace LordaLin.Imms.Data.Entities;

public class SRState : EntityState<SRStateReason, SRLogicalState>,
    IEntityTypeConfiguration<SRState>
{
    #region property: RequiredPmTaskStates

    #region member data: RequiredPmTaskStates

    /// <summary>
    /// Semicolon-separated task-status strings read by IsPmTaskStateRequired; entries are compared
    /// exactly, with no trimming.
    /// </summary>
    private String requiredPmTaskStates;

    #endregion

    #region property definition: RequiredPmTaskStates

    public String RequiredPmTaskStates
    {
        get => this.requiredPmTaskStates;
        set => this.SetProperty(ref this.requiredPmTaskStates, value);
    }

    #endregion

    #endregion
    #region property: RequiredWtStateIds 

    #region member data: RequiredWtStateIds

    /// <summary>
    /// Each entry is a work-ticket state id kept as text; RequiredWorkTicketStateIds parses them
    /// back to Int64.
    /// </summary>
    private ICollection<String> requiredWtStateIds;

    #endregion

    #region property definition: RequiredWtStateIds

    public ICollection<String> RequiredWtStateIds
    {
        get => this.requiredWtStateIds;
        set => this.SetProperty(ref this.requiredWtStateIds, value);
    }

    #endregion

    #endregion
    #region method: Configure

    #region method definition: Configure

    public void Configure(EntityTypeBuilder<SRState> entity)
    {
        // A collection is not a scalar column, so it needs a converter; the comparer lets EF
        // Core's change tracking notice entries added to or removed from the same collection
        // instance, which a reference comparison alone would miss.
        entity.Property(p => p.RequiredWtStateIds).HasConversion<RequiredWtStateIdsValueConverter, RequiredWtStateIdsValueComparer>();
    }
    #endregion

    #endregion

    #region property: IsCanceled

    public Boolean IsCanceled
    {
        // ContainsLogical receives the member's attribute string rather than its name or number;
        // the flag properties below all repeat this pattern.
        get => this.ContainsLogical(SRLogicalStateType.SrCanceled.GetEnumMemberAttributeValue());
    }

    #endregion
    #region property: IsClosed

    public Boolean IsClosed
    {
        get => this.ContainsLogical(SRLogicalStateType.SrClosed.GetEnumMemberAttributeValue());
    }

    #endregion
    #region property: IsCommitted

    public Boolean IsCommitted
    {
        get => this.ContainsLogical(SRLogicalStateType.SrCommitted.GetEnumMemberAttributeValue());
    }

    #endregion
    #region property: IsSuspended

    public Boolean IsSuspended
    {
        get => this.ContainsLogical(SRLogicalStateType.SrSuspended.GetEnumMemberAttributeValue());
    }

    #endregion
    #region property: IsOpen

    /// <summary>
    /// Open means none of canceled, closed or suspended is set, so committed and
    /// pending-maintenance states still count as open; a state with only SrCommitted is open, one
    /// with SrCommitted and SrSuspended is not.
    /// </summary>
    public Boolean IsOpen
        => !this.IsCanceled && !this.IsClosed && !this.IsSuspended;

    #endregion
    #region property: IsPendingMaintenance

    public Boolean IsPendingMaintenance
    {
        get => this.ContainsLogical(SRLogicalStateType.SrPendingMaintenance.GetEnumMemberAttributeValue());
    }

    #endregion
    #region property: AllowsWorkTicketCreation

    public Boolean AllowsWorkTicketCreation
    {
        get => this.ContainsLogical(SRLogicalStateType.SrAllowWtCreate.GetEnumMemberAttributeValue());
    }

    #endregion
    #region property: AllowsTaskStatusChanges

    public Boolean AllowsTaskStatusChanges
    {
        get => this.ContainsLogical(SRLogicalStateType.SrAllowTaskStatusChanges.GetEnumMemberAttributeValue());
    }

    #endregion
    #region property: RequiresTaskStatus

    public Boolean RequiresTaskStatus
    {
        get => this.ContainsLogical(SRLogicalStateType.SrRequireTaskStatus.GetEnumMemberAttributeValue());
    }

    #endregion
    #region property: AllowsActivityCreate

    public Boolean AllowsActivityCreate
    {
        get => this.ContainsLogical(SRLogicalStateType.SrAllowActivityCreate.GetEnumMemberAttributeValue());
    }

    #endregion
    #region property: AllowsActivityEdit

    public Boolean AllowsActivityEdit
    {
        get => this.ContainsLogical(SRLogicalStateType.SrAllowActivityEdit.GetEnumMemberAttributeValue());
    }

    #endregion
    #region property: AllowsScopeEdit

    public Boolean AllowsScopeEdit
    {
        get => this.ContainsLogical(SRLogicalStateType.SrAllowScopeEdit.GetEnumMemberAttributeValue());
    }

    #endregion
    #region property: RequiresWorkTicketStatus

    public Boolean RequiresWorkTicketStatus
    {
        get => this.ContainsLogical(SRLogicalStateType.SrRequireWtStatus.GetEnumMemberAttributeValue());
    }

    #endregion
    #region property: RequiredWorkTicketStateIds

    /// <summary>
    /// Parsing is lazy and repeats on each enumeration; a null collection yields an empty sequence,
    /// "12" yields 12, and a non-numeric or out-of-range entry throws FormatException or
    /// OverflowException when it is reached, not when the property is read.
    /// </summary>
    public IEnumerable<Int64> RequiredWorkTicketStateIds
        => this.RequiredWtStateIds?.Select(Int64.Parse) ?? Array.Empty<Int64>();

    #endregion
    #region property: AllowsConsumableActions

    public Boolean AllowsConsumableActions
    {
        get => this.ContainsLogical(SRLogicalStateType.SrAllowConsumableActions.GetEnumMemberAttributeValue());
    }

    #endregion
    #region property: AllowsBillableLaborActions

    public Boolean AllowsBillableLaborActions
    {
        get => this.ContainsLogical(SRLogicalStateType.SrAllowBillableLaborActions.GetEnumMemberAttributeValue());
    }

    #endregion
    #region property: AllowsMiscExpenseActions

    public Boolean AllowsMiscExpenseActions
    {
        get => this.ContainsLogical(SRLogicalStateType.SrAllowMiscExpenseActions.GetEnumMemberAttributeValue());
    }

    #endregion
    #region property: RequiresDevice

    public Boolean RequiresDevice
    {
        get => this.ContainsLogical(SRLogicalStateType.SrRequireDevice.GetEnumMemberAttributeValue());
    }

    #endregion
    #region property: RequiresLocation

    public Boolean RequiresLocation
    {
        get => this.ContainsLogical(SRLogicalStateType.SrRequireLocation.GetEnumMemberAttributeValue());
    }

    #endregion
    #region property: RequiresCompleteDiagnosis

    public Boolean RequiresCompleteDiagnosis
    {
        get => this.ContainsLogical(SRLogicalStateType.SrRequireCompleteDiagnosis.GetEnumMemberAttributeValue());
    }

    #endregion

    #region property: AllowsReleaseDate

    /// <summary>
    /// Overrides the base member, so code that holds this state as its base type also gets the
    /// SR-specific answer; the same holds for RequiresReleaseDate.
    /// </summary>
    public override Boolean AllowsReleaseDate
    {
        get => this.ContainsLogical(SRLogicalStateType.SrAllowReleaseDate.GetEnumMemberAttributeValue());
    }

    #endregion
    #region property: RequiresReleaseDate

    public override Boolean RequiresReleaseDate
    {
        get => this.ContainsLogical(SRLogicalStateType.SrRequireReleaseDate.GetEnumMemberAttributeValue());
    }

    #endregion

    #region property: ShouldTransitionWhenTaskProgresses

    public Boolean ShouldTransitionWhenTaskProgresses
    {
        get => this.ContainsLogical(SRLogicalStateType.SrTransitionWhenTaskProgresses.GetEnumMemberAttributeValue());
    }

    #endregion

    #region property: AllowsDeviceActions

    public Boolean AllowsDeviceActions
    {
        get => this.ContainsLogical(SRLogicalStateType.SrAllowDeviceActions.GetEnumMemberAttributeValue());
    }

    #endregion

    #region method: IsPmTaskStateRequired

    /// <summary>
    /// False for a null status or an empty list; otherwise splits on ';' and seeks an exact match
    /// of the status's attribute string. With "A;B" a status whose string is "B" matches, but with
    /// "A; B" the entry is " B" and the same status does not.
    /// </summary>
    public Boolean IsPmTaskStateRequired(TaskStatus? taskStatus)
        => taskStatus is not null && !String.IsNullOrEmpty(this.RequiredPmTaskStates)
            && this.RequiredPmTaskStates.Split(';').Contains(((Enum)taskStatus).GetEnumMemberAttributeValue());

    #endregion

    #region static: NotOpenStateLogicalSet

    /// <summary>
    /// Holds the same three flags that IsOpen rejects, as one shared immutable set for checking
    /// many values at once; change it together with IsOpen so the two definitions of open stay in
    /// step.
    /// </summary>
    public static readonly ImmutableHashSet<String> NotOpenStateLogicalSet = ImmutableHashSet.Create(
        [
            SRLogicalStateType.SrCanceled.GetEnumMemberAttributeValue(),
            SRLogicalStateType.SrClosed.GetEnumMemberAttributeValue(),
            SRLogicalStateType.SrSuspended.GetEnumMemberAttributeValue()
        ]);

    #endregion

    #region constructor for EF Core: SRState()

    /// <summary>
    /// Public parameterless constructor that EF Core uses when it loads states.
    /// </summary>
    public SRState() { }

    #endregion
}
