/*
 * Flattens a work ticket's related case, contract and PM rule into read-only display fields, all
 * set once in the constructor.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models;

public sealed class WorkTicketAdditionalDetailsModel : BaseShouldReloadModel
{
    public long CaseId { get; }
    public long? CaseSyncId { get; }
    public string? CaseNumber { get; }
    public string? CompositeJobNumber { get; }
    public string? ContractName { get; }
    public string? PmRuleName { get; }
    public string? EstimatedCost { get; }
    public string? Description { get; }

    public WorkTicketAdditionalDetailsModel(WT workTicket)
    {
        var workCase = workTicket.Sr;

        // The case may be absent; then CaseId is 0 and the other case fields, including the job
        // number, stay null.
        CaseId = workCase?.Id ?? 0;
        CaseSyncId = workCase?.SyncId;
        CaseNumber = workCase?.Number;
        CompositeJobNumber = workCase?.JobNumber?.CompositeJobNumber;
        ContractName = workTicket.Contract?.Name;
        PmRuleName = workTicket.PmRule?.Name;
        EstimatedCost = workCase?.EstimatedCost?.ToString(false);
        Description = workTicket.Description;
    }
}
