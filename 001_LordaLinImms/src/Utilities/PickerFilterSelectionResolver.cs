/*
 * Shows an item picker built from a PickerConfig and returns the ids the user chose. Every path
 * that yields no selection returns an empty set, never null: an empty item list (after a message
 * naming the Title), navigation returning no view model, or a null picker result.
 */
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Utilities;

public static class PickerFilterSelectionResolver
{
    public static async Task<HashSet<long>> GetFilterSelectionsAsync(this IViewModelNavigator navigator, PickerConfig config, CancellationToken ct = default)
    {
        if (config is null)
        {
            throw new ArgumentNullException(nameof(config));
        }
        if (config.Title is null)
        {
            throw new ArgumentNullException(nameof(config.Title));
        }
        if (config.Items is null)
        {
            throw new ArgumentNullException(nameof(config.Items));
        }

        // An empty Items list opens no picker; the user only sees the "no items" message.
        if (!config.Items.Any())
        {
            await navigator.NavigateMessage(AppResources.NoItemsFoundFor + " " + config.Title, ct: ct);
            return new HashSet<long>();
        }

        var parameter = new ItemPickerListViewModel.Parameter
        {
            Title = config.Title,
            SelectedIds = config.SelectedIds ?? new HashSet<long>(),
            DefaultIds = config.DefaultIds ?? new HashSet<long>(),
            Items = config.Items,
            IsSingleValue = config.IsSingleValue,
            CanClearValue = config.CanClearValue,
            SelectOnClose = config.SelectOnClose
        };

        var options = ViewPresenterOptionsProvider.GetOptions(accessibilityIdentifier: config.AccessibilityIdentifier);

        var vm = await navigator.Navigate<ItemPickerViewModel, ItemPickerListViewModel.Parameter>(parameter, options, ct);
        // A null view model means the picker was not shown.
        if (vm is null)
        {
            return new HashSet<long>();
        }

        // The await binds before the null-coalescing operator, so a null Result becomes an empty
        // set.
        return await vm.Result ?? new HashSet<long>();
    }
}
