/*
 * Raw case fields passed to CaseCompactCardFormatter.Create; all are init-only and any may be left
 * null or default.
 */
namespace LordaLin.Imms.Models;

public sealed class CaseCompactCardInput
{
    public string CategoryName { get; init; }

    public string IssueType { get; init; }

    public string Summary { get; init; }

    public bool IsOpen { get; init; }

    public DateTime? DueDate { get; init; }

    public DateTime? Created { get; init; }

    public DateTime? Updated { get; init; }

    public DateTime? Closed { get; init; }
}
