/*
 * Immutable compact case card view data from CaseCompactCardFormatter.Create; its computed flags
 * pick which timing and activity parts show.
 */
namespace LordaLin.Imms.Models;

public sealed class CaseCompactCardDisplayModel
{
    /// <summary>
    /// Built at type initialization from an empty, closed input. It has no timing, a 0m closed
    /// text, the not-applicable title and the not-set summary.
    /// </summary>
    public static readonly CaseCompactCardDisplayModel Empty = CaseCompactCardFormatter.Create(new());

    public string Title { get; init; }

    public string Summary { get; init; }

    public string TimingText { get; init; }

    public CaseCompactCardTimingKind TimingKind { get; init; }

    public string ActivityText { get; init; }

    public bool HasTimingText => !string.IsNullOrWhiteSpace(TimingText);

    public bool HasActivityText => !string.IsNullOrWhiteSpace(ActivityText);

    public bool ShowMetadataSeparator => HasTimingText && HasActivityText;

    public bool HasTimingChip => TimingKind is CaseCompactCardTimingKind.Unscheduled;

    public bool IsPastDue => TimingKind is CaseCompactCardTimingKind.PastDue;

    public bool IsUnscheduled => TimingKind is CaseCompactCardTimingKind.Unscheduled;
}
