using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class ProductionCellCaseWorkTicketConfig{[JsonPropertyName("contractIds")]public System.Collections.Generic.ISet<long> ContractIds{get;set;}
/// <summary>
/// Additional tasks that, even if they are filtered out of the puller method by other filters, should be added to the whole response.
/// This is relevant when the client has the data locally, and then the work-ticket rendering engine updates one of these tasks to be newly
/// hidden.
/// </summary>
[JsonPropertyName("currentDeviceTaskIds")]
public System.Collections.Generic.ISet<long> CurrentDeviceTaskIds{get;set;}
/// <summary>
/// Additional SRs that, even if they are filtered out of the puller method by other filters, should be added to the whole response.
/// This is relevant when the client has the data locally, and then the work-ticket rendering engine updates one of these SRs to be newly
/// hidden.
/// </summary>
[JsonPropertyName("currentSRIds")]
public System.Collections.Generic.ISet<long> CurrentSRIds{get;set;}
/// <summary>
/// When false, closed SRs are left out of the response; numberOfDaysBackToResolveClosedSRs then has
/// no SRs to bound.
/// </summary>
[JsonPropertyName("includeClosedSRs")]
public bool IncludeClosedSRs{get;set;}
/// <summary>
/// Restricts the pulled cases and tickets to those of the calling user.
/// </summary>
[JsonPropertyName("limitToCurrentUser")]
public bool LimitToCurrentUser{get;set;}
/// <summary>
/// Plain int, so an unset value is sent as zero rather than omitted.
/// </summary>
[JsonPropertyName("numberOfDaysBackToResolveClosedSRs")]
public int NumberOfDaysBackToResolveClosedSRs{get;set;}
/// <summary>
/// Nullable, unlike the closed-SR window, so leaving it unset sends null instead of zero.
/// </summary>
[JsonPropertyName("numberOfDaysBackToResolveCompletedTasks")]
public System.Nullable<int> NumberOfDaysBackToResolveCompletedTasks{get;set;}
/// <summary>
/// Production cells whose cases and work tickets are pulled; duplicates collapse in the set.
/// </summary>
[JsonPropertyName("productionCellIds")]
public System.Collections.Generic.ISet<long> ProductionCellIds{get;set;}
/// <summary>
/// Pulls every open SR regardless of the other filters that narrow SRs.
/// </summary>
[JsonPropertyName("pullAllOpenSRs")]
public bool PullAllOpenSRs{get;set;}
/// <summary>
/// Also pulls SRs created by the calling user.
/// </summary>
[JsonPropertyName("pullCreatedByUserSRs")]
public bool PullCreatedByUserSRs{get;set;}
/// <summary>
/// Whether SR updates are resolved into the returned cases.
/// </summary>
[JsonPropertyName("shouldResolveSRUpdates")]
public bool ShouldResolveSRUpdates{get;set;}
/// <summary>
/// Limits the pull to these system element types.
/// </summary>
[JsonPropertyName("systemElementTypeIds")]
public System.Collections.Generic.ISet<long> SystemElementTypeIds{get;set;}
/// <summary>
/// A long, not a DateTime, so the cutoff goes over the wire as a number; null means no lower bound.
/// </summary>
[JsonPropertyName("updatedAfter")]
public System.Nullable<long> UpdatedAfter{get;set;}}}
