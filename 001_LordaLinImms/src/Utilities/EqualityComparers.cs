using LordaLin.Imms.Client;
using LordaLin.Imms.Data;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Comparers the change monitor uses to decide whether an edited value differs from the value
/// the form was opened with.
/// </summary>
public static class EqualityComparers
{
    /// <summary>Entities are equal when both are null or both have the same id.</summary>
    public static readonly IEqualityComparer<DataEntity?> IdComparer = new DelegateComparer<DataEntity?>(
        (x, y) => x is null ? y is null : y is not null && x.Id == y.Id,
        x => x?.Id.GetHashCode() ?? 0);

    /// <summary>Items are equal when both are null or both have the same uuid.</summary>
    public static readonly IEqualityComparer<IHasUUID?> UuidComparer = new DelegateComparer<IHasUUID?>(
        (x, y) => x is null ? y is null : y is not null && x.Uuid == y.Uuid,
        x => x?.Uuid?.GetHashCode() ?? 0);

    /// <summary>A null string equals an empty one.</summary>
    public static readonly IEqualityComparer<string?> StringNullEqualsEmpty = new DelegateComparer<string?>(
        (x, y) => string.Equals(x ?? string.Empty, y ?? string.Empty, StringComparison.Ordinal),
        x => (x ?? string.Empty).GetHashCode());

    /// <summary>A null or empty string equals the "not selected" placeholder.</summary>
    public static readonly IEqualityComparer<string?> StringNotSetEqualsNotSelected = new DelegateComparer<string?>(
        (x, y) => string.Equals(NotSetAsNotSelected(x), NotSetAsNotSelected(y), StringComparison.Ordinal),
        x => NotSetAsNotSelected(x).GetHashCode());

    /// <summary>Dates are equal when they fall in the same minute.</summary>
    public static readonly IEqualityComparer<DateTime> DateTimeExceptSeconds = new DelegateComparer<DateTime>(
        (x, y) => TruncateSeconds(x) == TruncateSeconds(y),
        x => TruncateSeconds(x).GetHashCode());

    /// <summary>Dates are equal when both are null or they fall in the same minute.</summary>
    public static readonly IEqualityComparer<DateTime?> DateTimeExceptSecondsNullable = new DelegateComparer<DateTime?>(
        (x, y) => x is null ? y is null : y is not null && TruncateSeconds(x.Value) == TruncateSeconds(y.Value),
        x => x is null ? 0 : TruncateSeconds(x.Value).GetHashCode());

    public static readonly IEqualityComparer<TimeSpan?> TimeSpanNullable = EqualityComparer<TimeSpan?>.Default;

    public static readonly IEqualityComparer<int> IntEqualityComparer = EqualityComparer<int>.Default;

    public static readonly IEqualityComparer<int?> OptionalIntEqualityComparer = EqualityComparer<int?>.Default;

    /// <summary>Device rows are equal when they stand for the same device and the same issue.</summary>
    public static readonly IEqualityComparer<BaseUpdateModel.DeviceModel?> VisibleDeviceModelComparer = new DelegateComparer<BaseUpdateModel.DeviceModel?>(
        (x, y) => x is null ? y is null : y is not null && x.Id == y.Id && x.DeviceIssueId == y.DeviceIssueId,
        x => x is null ? 0 : HashCode.Combine(x.Id, x.DeviceIssueId));

    static string NotSetAsNotSelected(string? value) => string.IsNullOrEmpty(value) ? AppResources.NotSelected : value;

    static DateTime TruncateSeconds(DateTime value) => new(value.Ticks - value.Ticks % TimeSpan.TicksPerMinute, value.Kind);

    /// <summary>
    /// Lists are equal when they hold the same items, counted with the item comparer, in any order.
    /// </summary>
    public sealed class UnorderedCollectionComparer<T>(IEqualityComparer<T>? itemComparer = null) : IEqualityComparer<List<T>>
    {
        readonly IEqualityComparer<T> itemComparer = itemComparer ?? EqualityComparer<T>.Default;

        public bool Equals(List<T>? x, List<T>? y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x is null || y is null || x.Count != y.Count) return false;
            var unmatched = new List<T>(y);
            foreach (var item in x)
            {
                var index = unmatched.FindIndex(other => itemComparer.Equals(item, other));
                if (index < 0) return false;
                unmatched.RemoveAt(index);
            }
            return true;
        }

        // Order-independent: the sum of the item hashes.
        public int GetHashCode(List<T> obj) => obj.Aggregate(0, (hash, item) => unchecked(hash + (item is null ? 0 : itemComparer.GetHashCode(item))));
    }

    sealed class DelegateComparer<T>(Func<T, T, bool> equals, Func<T, int> hash) : IEqualityComparer<T>
    {
        public bool Equals(T? x, T? y) => equals(x!, y!);
        public int GetHashCode(T obj) => hash(obj);
    }
}
