/*
 * Computes whole-hour differences between the device's local time zone and named zones, formats
 * them as signed labels, and opens a view that shows a date in a contract's time zone. Offsets are
 * kept in a static dictionary shared by all instances and filled on the first request for each
 * zone id. ShowTimeZoneOffsetAsync reuses GetOffset to shift the date.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using TimeZoneConverter;

namespace LordaLin.Imms.Utilities;

public sealed class TimeZoneOffsetProvider : ITimeZoneOffsetProvider
{
    private static readonly ConcurrentDictionary<string, int> TimeZoneOffsets = new();

    private readonly IViewModelNavigator navigator;

    public TimeZoneOffsetProvider(IViewModelNavigator navigator) =>
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));

    public int GetOffset(string timeZoneId)
    {
        if (string.IsNullOrWhiteSpace(timeZoneId))
        {
            return 0;
        }

        // When the display is turned off, every zone reads as 0 and nothing is cached, so enabling
        // it later still computes real offsets.
        if (!BranchBehaviors.IsTimeZoneOffsetDisplayEnabled)
        {
            return 0;
        }

        return TimeZoneOffsets.GetOrAdd(timeZoneId, static it =>
        {
            try
            {
                var otherTimeZone = TZConvert.GetTimeZoneInfo(it);
                // Base offsets ignore daylight saving, and the cast drops fractions: local +1
                // against -5 gives 6, and local 0 against +5:30 gives -5. A failed lookup is
                // cached as 0.
                var difference = TimeZoneInfo.Local.BaseUtcOffset - otherTimeZone.BaseUtcOffset;
                return (int)difference.TotalHours;
            }
            catch
            {
                return 0;
            }
        });
    }

    public string? GetOffsetString(string timeZoneId)
    {
        if (string.IsNullOrWhiteSpace(timeZoneId))
        {
            return null;
        }

        var offset = GetOffset(timeZoneId);
        return offset != 0 ? offset > 0 ? $"+{offset}" : $"{offset}" : null;
    }

    public async Task ShowTimeZoneOffsetAsync(TimeZoneOffsetDisplayModel model, CancellationToken ct = default)
    {
        if (model is null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        var parameter = new TimeZoneOffsetViewModel.Parameter
        {
            Model = new TimeZoneOffsetModel
            {
                Date = model.Date,
                ContractDate = GetDateInTimeZone(model.Date, model.TimeZoneId),
                ContractTimeZone = GetTimeZoneName(model.TimeZoneId),
            },
            BackStack = navigator.GetBackStack(false, () => ImmutableStack<ViewModelBackStackEntry>.Empty)
        };
        var options = ViewPresenterOptionsProvider.GetOptions(accessibilityIdentifier: model.AccessibilityIdentifier);

        await navigator.Navigate<TimeZoneOffsetViewModel, TimeZoneOffsetViewModel.Parameter>(parameter, options, ct);
    }

    private DateTime GetDateInTimeZone(DateTime date, string timeZoneId)
    {
        var offset = GetOffset(timeZoneId);
        // With local +1 and the zone at -5 the offset is 6, so 10:00 local becomes 04:00 in the
        // contract zone.
        return date.AddHours(-offset);
    }

    private static string? GetTimeZoneName(string timeZoneId)
    {
        try
        {
            var timeZone = TZConvert.GetTimeZoneInfo(timeZoneId);
            return timeZone.DisplayName;
        }

        catch
        {
            return AppResources.NotAvailable;
        }
    }
}
