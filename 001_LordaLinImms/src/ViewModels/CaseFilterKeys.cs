/*
 * Holds the case filter key strings plus the Open and Closed status values.
 */
namespace LordaLin.Imms.ViewModels;

public static class CaseFilterKeys
{
    public const string GroupingKey = "Grouping";
    public const string ContractKey = "Contract";
    public const string CategoryKey = "Category";
    public const string StatusKey = "Status";
    public const string PriorityKey = "Priority";
    /// <summary>
    /// Here the constant name differs from its string, "Issue". UpdatedOnKey and DueDateKey
    /// likewise map to the shorter "Updated" and "Due".
    /// </summary>
    public const string SymptomKey = "Issue";
    public const string SystemKey = "System";
    public const string LocationKey = "Location";
    public const string AssigneeKey = "Assignee";
    public const string CreatedKey = "Created";
    public const string UpdatedOnKey = "Updated";
    public const string DueDateKey = "Due";

    public const string Open = "Open";
    public const string Closed = "Closed";
}
