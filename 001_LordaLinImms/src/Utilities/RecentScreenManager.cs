/*
 * Keeps the list of recently visited screens, as screen parameter objects held in the inherited
 * ScreenList and persisted by the base class under the key "RecentScreens". The GetOrNew overloads
 * hand back a stored parameter that matches the request, or a fresh one that is not yet in the
 * list. A fresh parameter only enters the list when Save is called with it. GetLast, UpdateOrder
 * and ClearExpired read, reorder or prune that same list. Sync success or failure events re-run
 * the inherited UpdateAccessibility, whose results GetLast<T> reads through IsAccessible.
 */
using DynamicData;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Default implementation of the interface, `IRecentScreenManager`.
/// </summary>
public class RecentScreenManager(
    IHasUserSession hasUserSession,
    IEventBus eventBus,
    IDataActionExecutor dataActionExecutor) : BaseScreenManager(hasUserSession, eventBus, dataActionExecutor), IRecentScreenManager
{
    protected override string RecentScreensFilePath => "RecentScreens";


    /// <summary>
    /// The requested parameter type decides how the container is normalised before the lookup. For
    /// most types the drawing is stripped, so one screen per system is found whichever drawing was
    /// open. Only DrawingViewModel.Parameter keeps the drawing part.
    /// </summary>
    public T GetOrNew<T>(DeviceContainer deviceContainer, bool resetToDefault = false) where T : BaseScreenParameter, new()
    {
        switch (typeof(T))
        {
            case var parameter when parameter == typeof(DrawingDeviceListViewModel.Parameter):
                // The drawing-list screen is tied to a system, so a container without a valid
                // system is rejected before it is cloned.
                if (!deviceContainer.IsValidSystem) throw new ArgumentException("SystemId");
                deviceContainer = deviceContainer.CloneWithoutDrawing();
                break;

            case var parameter when parameter == typeof(DrawingViewModel.Parameter):
                break;

            default:
                deviceContainer = deviceContainer.CloneWithoutDrawing();
                break;
        }

        // reuse previously created screen if it exists
        T? screenParameter = ScreenList.Items.OfType<T>().FirstOrDefault(it => it.DeviceContainer == deviceContainer);
        if (screenParameter is null)
        {

            // The new parameter is returned without being inserted, so GetOrNew on its own never
            // changes or persists the list.
            var newScreenParameter = new T
            {
                DeviceContainer = deviceContainer
            };
            return newScreenParameter;
        }

        if (resetToDefault) screenParameter.ResetToDefault();
        // Only a reused parameter gets its visit time refreshed here, which moves it up the next
        // time UpdateOrder sorts by LastVisit.
        screenParameter.LastVisit = DateTime.Now;

        return screenParameter;
    }


    /// <summary>
    /// Drawing screens are keyed by the full container including its drawing, so a drawing sync id
    /// is required. Unlike the generic overload, this one leaves LastVisit unchanged on reuse.
    /// </summary>
    public DrawingViewModel.Parameter GetOrNew(DeviceContainer deviceContainer, bool resetToDefault = false)
    {
        // no drawing sync id assigned yet
        if (!deviceContainer.IsValidDrawing) throw new ArgumentException(nameof(deviceContainer.DrawingSyncId));

        // reuse previously created screen if it exists
        DrawingViewModel.Parameter? screenParameter = ScreenList.Items.OfType<DrawingViewModel.Parameter>().FirstOrDefault(it => it.DeviceContainer == deviceContainer);
        if (screenParameter is null)
        {
            var newScreenParameter = new DrawingViewModel.Parameter
            {
                DeviceContainer = deviceContainer
            };
            return newScreenParameter;
        }

        if (resetToDefault) screenParameter.ResetToDefault();

        return screenParameter;
    }


    public SearchResultsViewModel.Parameter GetOrNew(DeviceContainer deviceContainer, string searchQuery, bool resetToDefault = false)
    {
        if (!deviceContainer.IsValidSystem) throw new ArgumentException("SystemId");
        if (string.IsNullOrEmpty(searchQuery)) throw new ArgumentException(nameof(searchQuery));

        //reuse previously created screen if it exists
        SearchResultsViewModel.Parameter? screenParameter = ScreenList.Items.OfType<SearchResultsViewModel.Parameter>().FirstOrDefault(it => it.SearchQuery == searchQuery);
        if (screenParameter is null)
        {
            var newScreenParameter = new SearchResultsViewModel.Parameter
            {
                SearchQuery = searchQuery,
                DeviceContainer = deviceContainer
            };
            return newScreenParameter;
        }

        if (resetToDefault) screenParameter.ResetToDefault();

        return screenParameter;
    }


    /// <summary>
    /// Takes the first accessible parameter of type T in list order, which is newest-first after
    /// inserts at index 0 or after UpdateOrder. It returns that parameter only when it belongs to
    /// the same context. For example, with a request for system 5, a first accessible match from
    /// system 3 gives null even if a later entry is from system 5.
    /// </summary>
    public T? GetLast<T>(DeviceContainer deviceContainer) where T : BaseScreenParameter
    {
        T? lastScreenParameter = ScreenList.Items.OfType<T>().FirstOrDefault(it => it.IsAccessible);
        switch (deviceContainer)
        {
            case { IsDefault: true }:
                return lastScreenParameter is { DeviceContainer.IsDefault: true } ? lastScreenParameter : null;

            default:
                return lastScreenParameter?.DeviceContainer.SystemSyncId == deviceContainer.SystemSyncId ? lastScreenParameter : null;
        }
    }


    public BaseScreenParameter? GetLast()
    {
        // Picks by LastVisit rather than by list position, and gives null when the list is empty.
        return ScreenList.Items.MaxBy(it => it.LastVisit);
    }


    public override void Save(BaseScreenParameter screen, bool shouldInsert = true)
    {
        ArgumentNullException.ThrowIfNull(screen);

        // do not save screen that does not contain necessary information to
        // restore and display recent screens
        if (screen is HomeScreenViewModel.Parameter || screen.IsTransientScreenParameter || HasUserSession.UserSession?.HasSynchronized != true) return;

        // Matching uses IsEqual, not reference equality, so a new parameter object can replace an
        // equivalent stored one.
        BaseScreenParameter? storedScreen = ScreenList.Items.FirstOrDefault(it => it.IsEqual(screen));
        if (storedScreen is null)
        {
            if (shouldInsert) ScreenList.Insert(0, screen);
            else return; // not found and no inserting flag
        }
        else if (shouldInsert)
        {
            // replace the stored screen with the latest one, the screen parameter itself is not observed by add/remove/clear actions
            var screenUpdated = false;
            try
            {
                ScreenList.Edit(delegate(IExtendedList<BaseScreenParameter> list)
                {
                    var index = list.IndexOf(storedScreen);
                    // The stored item may have been removed between the lookup and this edit, so
                    // an index of -1 inserts the screen at the front instead.
                    if (index >= 0) list[index] = screen;
                    else list.Insert(0, screen);
                    screenUpdated = true;
                });
            }
            catch (ArgumentException e)
            {
                e.OnIgnoredException();
                e.TrackError(new Dictionary<string, string>
                {
                    { "ScreenType", storedScreen.GetType().ToString() },
                    { nameof(storedScreen.DeviceContainer.SystemSyncId), storedScreen.DeviceContainer.SystemSyncId.ToString() },
                    { nameof(storedScreen.DeviceContainer.SystemName), storedScreen.DeviceContainer.SystemName },
                    { nameof(storedScreen.DeviceContainer.DrawingSyncId), storedScreen.DeviceContainer.DrawingSyncId.ToString() },
                    { nameof(storedScreen.DeviceContainer.DrawingName), storedScreen.DeviceContainer.DrawingName },

                });
                return;
            }

            if (!screenUpdated) return;
        }

        SaveChanges();
    }


    public void ClearAll()
    {
        ScreenList.Clear();
        SaveChanges();
    }


    public void UpdateOrder()
    {
        // Replaces the contents with a newest-first ordering, which is the order GetLast<T>
        // depends on.
        ScreenList.Set(ScreenList.Items.OrderByDescending(it => it.LastVisit));
    }


    /// <summary>
    /// Show only non-expired screens. Any screen last visited more than one week ago is considered expired.
    /// </summary>
    public void ClearExpired()
    {
        // it is not a good idea to use I(Read-Only)ObservableList<T>.Count property
        // see the comment for the Count property in the DynamicData project
        // therefore, LINQ's Any() extension is used instead
        if (!ScreenList.Items.Any()) return;

        // With a setting of 7, a screen last visited exactly seven days ago is removed, because
        // the comparison below is inclusive.
        DateTime purgeDate = DateTime.Now.AddDays(-AppConstants.KeepRecentScreens);
        IEnumerable<BaseScreenParameter> staleScreens = ScreenList.Items.Where(it => it.LastVisit <= purgeDate);
        ScreenList.RemoveMany(staleScreens);

        SaveChanges();
    }


    /// <summary>
    /// Both sync outcomes re-run UpdateAccessibility on the data action executor without awaiting
    /// it, so the caller's event thread is not blocked.
    /// </summary>
    [Subscribe(EventHandlerType.MainThread)]
    private void OnDataSynchronized(DataSynchronizedEvent @event)
    {
        DataActionExecutor.Run(UpdateAccessibility).RunAndForget();
    }


    [Subscribe(EventHandlerType.MainThread)]
    private void OnDataSyncFailed(DataSyncFailedOrCancelledEvent @event)
    {
        DataActionExecutor.Run(UpdateAccessibility).RunAndForget();
    }
}
