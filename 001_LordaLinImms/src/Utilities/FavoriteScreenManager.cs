/*
 * Keeps a stored list of favorite screen parameters on top of BaseScreenManager's ScreenList,
 * whose storage path property returns "FavoriteScreens". Saving marks a screen as favorite and
 * adds its Clone() to the list, but only after the user session has synchronized. Removing clears
 * the mark and drops the entry whose Uuid matches. Each change ends with SaveChanges so the stored
 * list follows the in-memory one. When a data sync finishes, fails or is cancelled, main-thread
 * handlers re-check accessibility, drop device details screens that are no longer accessible and
 * clear local filters on the rest.
 */
using DynamicData;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

public class FavoriteScreenManager(
    IHasUserSession hasUserSession,
    IEventBus eventBus,
    IDataActionExecutor dataActionExecutor)
    : BaseScreenManager(hasUserSession, eventBus, dataActionExecutor), IFavoriteScreenManager
{
    protected override string RecentScreensFilePath => "FavoriteScreens";

    public void Save(IEnumerable<BaseScreenParameter> screens)
    {
        ArgumentNullException.ThrowIfNull(screens);

        // The input is turned into a list once, so it is enumerated only one time and can be
        // counted.
        var list = screens.ToList();
        if (list.Count == 0)
        {
            // An empty input clears every favorite, and that cleared state is still saved below.
            ScreenList.Set(ArraySegment<BaseScreenParameter>.Empty);
        }
        else
        {
            ScreenList.Set(list);
        }

        SaveChanges();
    }

    public void Remove(BaseScreenParameter screen)
    {
        ArgumentNullException.ThrowIfNull(screen);

        // The match is by Uuid, not by reference, because Save stores the result of Clone() rather
        // than the caller's object.
        var favorite = ScreenList.Items.FirstOrDefault(it => it.Uuid == screen.Uuid);
        if (favorite == null)
        {
            Logging.GetLogger<FavoriteScreenManager>()
                .LogError("Couldn't find favorite screen {Name} of type {Type}", screen.Name, screen.GetType());
            return;
        }

        // The mark is removed from the object passed in, not from the stored entry.
        screen.RemoveFavoriteMark();

        var result = ScreenList.Remove(favorite);
        if (result)
        {
            SaveChanges();
        }
    }

    /// <summary>
    /// HasScreens is checked first, so no Uuid is found when the manager reports no screens.
    /// </summary>
    public bool HasScreen(Guid uuid) =>
        HasScreens && Screens.Items.Any(it => it.Uuid == uuid);

    public TParameter? GetSimilar<TParameter>(TParameter screen)
        where TParameter : BaseScreenParameter
    {
        ArgumentNullException.ThrowIfNull(screen);

        // Returns the first stored favorite of the same parameter type that IsEqual accepts with
        // both flags set, or null when none does.
        return ScreenList.Items.OfType<TParameter>()
            .FirstOrDefault(it => it.IsEqual(screen, true, true));
    }

    public override void Save(BaseScreenParameter screen, bool shouldInsert = true)
    {
        ArgumentNullException.ThrowIfNull(screen);

        var userSession = HasUserSession.UserSession;
        // A null session or one that has not synchronized makes the save a silent no-op.
        if (userSession is not { HasSynchronized: true })
        {
            return;
        }

        // An unmarked screen is marked and always added. An already marked screen is added only
        // when no stored entry has its Uuid, which keeps duplicates out.
        if (!screen.IsFavorite())
        {
            screen.AddFavoriteMark();
        }
        else if (ScreenList.Items.Any(it => it.Uuid == screen.Uuid))
        {
            return;
        }

        ScreenList.Add(screen.Clone());

        SaveChanges();
    }

    protected override void Refresh() =>
        ScreenList.Set(ScreenList.Items);

    private async Task RefreshAsync(CancellationToken ct = default) =>
        await DataActionExecutor.Run(async (dc, ct) =>
        {
            // Accessibility is updated first so the IsAccessible checks below see current data.
            await UpdateAccessibility(dc, ct);

            // Removes device details screens that are not accessible anymore
            var notAccessibleList = ScreenList.Items
                .Where(it => it is DeviceDetailsContainerViewModel.ScreenParameter && !it.IsAccessible)
                .ToList();
            if (notAccessibleList.Count != 0)
            {
                ScreenList.RemoveMany(notAccessibleList);
            }

            // Clears the local filters of the accessible screens
            ScreenList.Items
                .Where(it => it.IsAccessible)
                .ForAll(it => it.LocalFilters.Clear());

            SaveChanges();
        }, ct);

    /// <summary>
    /// Success and failure or cancellation both run the same refresh without awaiting it.
    /// </summary>
    [Subscribe(EventHandlerType.MainThread)]
    private void OnDataSynchronized(DataSynchronizedEvent @event) =>
        RefreshAsync().RunAndForget();

    [Subscribe(EventHandlerType.MainThread)]
    private void OnDataSyncFailed(DataSyncFailedOrCancelledEvent @event) =>
        RefreshAsync().RunAndForget();
}
