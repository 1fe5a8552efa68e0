using LordaLin.Imms.Data;

namespace LordaLin.Imms.Models.QueryModels;

/// <summary>
/// Like SrDevices, the assignees, the place address and the custom fields are settable: the
/// export fills them from the rows' cases after the query.
/// </summary>
public class CaseListExportableQueryModel : CaseListQueryModel
{
    public List<string> Assignees { get; set; }

    // Full contract path: "{contractDisplay} — {customerName}" when Contract is set; null otherwise.
    public string ContractName { get; init; }

    // Customer-only label from the linked contract; null when no contract is linked.
    public string ContractCustomerName { get; init; }

    /// <summary>
    /// Totals are whole minutes, e.g. 90 means an hour and a half.
    /// </summary>
    public int SrTotalActivityMinutes { get; init; }
    public int SrTotalBillableLaborMinutes { get; init; }

    public string LocationFullPathName { get; init; }
    public string LocationPlaceAddress { get; set; }
    public string PriorityName { get; init; }

    /// <summary>
    /// Values hold custom-field entries for export columns.
    /// </summary>
    public ICollection<IEavValue> CustomFields { get; set; }

}
