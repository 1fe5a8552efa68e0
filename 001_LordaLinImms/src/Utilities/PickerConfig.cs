/*
 * Holds the settings for an item-picker request; the Resolver reads it to build the picker
 * parameter, and the two Ids sets may be null.
 */
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Utilities;

public class PickerConfig
{
    public required string Title { get; init; }
    /// <summary>
    /// A null value here reaches the picker as an empty set.
    /// </summary>
    public HashSet<long>? SelectedIds { get; init; }
    public HashSet<long>? DefaultIds { get; init; }
    public required List<ItemPickerListViewModel.PickerItem> Items { get; init; }
    public string? AccessibilityIdentifier { get; init; }
    public bool IsSingleValue { get; init; }
    public bool CanClearValue { get; init; } = true;
    public bool SelectOnClose { get; init; } = true;
}
