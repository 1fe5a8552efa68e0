/*
 * Describes which calendar entries to show: an assignee mode, a set of assignee ids, and four
 * flags, one for each kind of entry. Get reads the model from the user session store under keys
 * that start with "CalendarFilters.", and Save writes it back under the same keys. Every change
 * goes through a Clone method, which builds a new model. Equality treats the assignee ids as a
 * set, so the order and any duplicates of the ids do not matter.
 */
using System.Runtime.Serialization;

namespace LordaLin.Imms.Models;

/// <summary>
/// What the calendar shows: whose entries and which kinds. Immutable; each change makes a new
/// model, and two models with the same choices (assignee ids in any order) are equal.
/// </summary>
[DataContract]
public sealed class CalendarFiltersModel : IEquatable<CalendarFiltersModel>
{
    /// <summary>
    /// Prefix for every store key; with nameof it forms keys such as "CalendarFilters.Type".
    /// </summary>
    const string StoreKey = "CalendarFilters.";

    public enum AssigneeType
    {
        All,
        My,
        Selected,
    }

    /// <summary>
    /// The default shows the user's own entries, with no ids selected and every kind shown.
    /// </summary>
    public static CalendarFiltersModel DefaultFilter { get; } = new(AssigneeType.My, null, true, true, true, true);

    [DataMember] public AssigneeType Type { get; private set; }
    /// <summary>
    /// Marked DataMember, so the assignee ids are serialized with the other choices.
    /// </summary>
    [DataMember] public ICollection<long> SelectedAssigneeIds { get; private set; }
    [DataMember] public bool ShowActivities { get; private set; }
    [DataMember] public bool ShowCases { get; private set; }
    [DataMember] public bool ShowWorkTickets { get; private set; }
    [DataMember] public bool ShowUnavailableBlocks { get; private set; }

    public CalendarFiltersModel(AssigneeType type, IEnumerable<long>? selectedAssigneeIds, bool showActivities, bool showCases, bool showWorkTickets, bool showUnavailableBlocks)
    {
        Type = type;
        // Copies the ids into a fresh HashSet, so clones never share one collection, and a null
        // input becomes an empty set. Duplicates collapse, so ids 3, 3, 7 are kept as {3, 7}.
        SelectedAssigneeIds = new HashSet<long>(selectedAssigneeIds ?? []);
        ShowActivities = showActivities;
        ShowCases = showCases;
        ShowWorkTickets = showWorkTickets;
        ShowUnavailableBlocks = showUnavailableBlocks;
    }

    /// <summary>The filters the user saved last, or <see cref="DefaultFilter"/>.</summary>
    public static CalendarFiltersModel Get(IHasUserSession hasUserSession)
    {
        ArgumentNullException.ThrowIfNull(hasUserSession);
        var store = hasUserSession.UserSession.Store;
        // The Type key decides whether anything was saved; without it the other keys are not read.
        if (!store.ContainsKey(StoreKey + nameof(Type)))
            return DefaultFilter;
        // The ids are stored comma-joined; "3,7" becomes 3 and 7, and an empty string gives no ids
        // because empty entries are removed.
        var ids = store.Get(StoreKey + nameof(SelectedAssigneeIds), string.Empty)!
            .Split(',', StringSplitOptions.RemoveEmptyEntries).Select(long.Parse);
        // Type is stored as a long and cast back to the enum; any missing flag defaults to true.
        return new CalendarFiltersModel((AssigneeType)store.Get(StoreKey + nameof(Type), 0L), ids,
            store.Get(StoreKey + nameof(ShowActivities), true), store.Get(StoreKey + nameof(ShowCases), true),
            store.Get(StoreKey + nameof(ShowWorkTickets), true), store.Get(StoreKey + nameof(ShowUnavailableBlocks), true));
    }

    public void Save(IHasUserSession hasUserSession)
    {
        ArgumentNullException.ThrowIfNull(hasUserSession);
        var store = hasUserSession.UserSession.Store;
        // Saved as a long so Get can read it with a long default.
        store.Set(StoreKey + nameof(Type), (long)Type);
        // Written as, for example, "3,7", which Get splits again.
        store.Set(StoreKey + nameof(SelectedAssigneeIds), string.Join(',', SelectedAssigneeIds));
        store.Set(StoreKey + nameof(ShowActivities), ShowActivities);
        store.Set(StoreKey + nameof(ShowCases), ShowCases);
        store.Set(StoreKey + nameof(ShowWorkTickets), ShowWorkTickets);
        store.Set(StoreKey + nameof(ShowUnavailableBlocks), ShowUnavailableBlocks);
    }

    public CalendarFiltersModel Clone(AssigneeType type) =>
        new(type, SelectedAssigneeIds, ShowActivities, ShowCases, ShowWorkTickets, ShowUnavailableBlocks);

    public CalendarFiltersModel Clone(IEnumerable<long> selectedAssigneeIds) =>
        new(Type, selectedAssigneeIds, ShowActivities, ShowCases, ShowWorkTickets, ShowUnavailableBlocks);

    public CalendarFiltersModel CloneWithActivitiesToggle() =>
        new(Type, SelectedAssigneeIds, !ShowActivities, ShowCases, ShowWorkTickets, ShowUnavailableBlocks);

    public CalendarFiltersModel CloneWithCasesToggle() =>
        new(Type, SelectedAssigneeIds, ShowActivities, !ShowCases, ShowWorkTickets, ShowUnavailableBlocks);

    public CalendarFiltersModel CloneWithWorkTicketsToggle() =>
        new(Type, SelectedAssigneeIds, ShowActivities, ShowCases, !ShowWorkTickets, ShowUnavailableBlocks);

    public CalendarFiltersModel CloneWithUnavailableBlocksToggle() =>
        new(Type, SelectedAssigneeIds, ShowActivities, ShowCases, ShowWorkTickets, !ShowUnavailableBlocks);

    /// <summary>
    /// ToHashSet makes the comparison a set comparison even when SelectedAssigneeIds is not a
    /// HashSet, for example after deserialization.
    /// </summary>
    public bool Equals(CalendarFiltersModel? other) =>
        other is not null
        && Type == other.Type
        && SelectedAssigneeIds.ToHashSet().SetEquals(other.SelectedAssigneeIds)
        && ShowActivities == other.ShowActivities
        && ShowCases == other.ShowCases
        && ShowWorkTickets == other.ShowWorkTickets
        && ShowUnavailableBlocks == other.ShowUnavailableBlocks;

    public override bool Equals(object? obj) => Equals(obj as CalendarFiltersModel);

    /// <summary>
    /// Uses only the id count, not the ids, so models that are equal as sets always get the same
    /// hash.
    /// </summary>
    public override int GetHashCode() =>
        HashCode.Combine(Type, SelectedAssigneeIds.Count, ShowActivities, ShowCases, ShowWorkTickets, ShowUnavailableBlocks);
}
