using System.Text.Json;

using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities.DataLoader;
using LordaLin.Imms.ViewModels;

using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
public static class HasUserSessionExtensions
{
	/// <summary>
	/// Tries to determine if the application has run the data loader type upgrade.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static bool ApplicationHasRunDataLoaderTypeUpgrade(this IHasUserSession hasUserSession)
	{
		// Only the presence of the key is checked. Once the setter has been called with any value,
		// including false, this returns true until the key is removed.
		return hasUserSession.UserSession.Store.ContainsKey("Upgrade354803HasBeenRun");
	}

	/// <summary>
	/// Sets boolean if upgrade has been run.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="hasRunUpgrade"></param>
	public static void SetApplicationHasRunDataLoaderTypeUpgrade(this IHasUserSession hasUserSession, bool hasRunUpgrade)
	{
		hasUserSession.UserSession.Store.Set("Upgrade354803HasBeenRun", hasRunUpgrade);
	}

	/// <summary>
	/// Gets the last <c>Id</c> of user-selected system from the storage.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static long GetSelectedSystemId(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.Get("SelectedSystemId", 0L);
	}

	/// <summary>
	/// Gets the last <c>Id</c> of user-selected drawing from the storage.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static long GetSelectedDrawingId(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.Get("SelectedDrawingId", 0L);
	}

	/// <summary>
	/// Removes all session and preferences data for the currently selected system.
	/// </summary>
	/// <param name="hasUserSession"></param>
	public static void ClearSystemStoreData(this IHasUserSession hasUserSession)
	{
		// Only the selection keys are removed. Other system-related values, such as contract sync
		// ids, remain in the store.
		var keys = new List<string>
		{
			"SelectedSystemId",
			"SelectedDrawingId",
			"SelectedSystemHasDrawings"
		};

		hasUserSession.UserSession.Store.Remove(keys);
	}

	/// <summary>
	/// Sets system or sustainment system data.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="systemId">Selected system <c>Id</c> to store.</param>
	/// <param name="drawingId">Selected drawing <c>Id</c> to store.</param>
	/// <exception cref="ArgumentNullException"><paramref name="hasUserSession"/> is <see langword="null"/>.</exception>
	public static void SetSystemStoreData(this IHasUserSession hasUserSession, long systemId, long drawingId = 0L)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		hasUserSession.UserSession.Store.Set("SelectedSystemId", systemId);
		// The drawing id defaults to zero, so selecting a system alone overwrites any previously
		// stored drawing. The drawings flag is left unchanged.
		hasUserSession.UserSession.Store.Set("SelectedDrawingId", drawingId);
	}

	/// <summary>
	/// Sets system or sustainment system data.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="deviceContainer">Selected <c>DeviceContainer</c> to store.</param>
	/// <exception cref="ArgumentNullException"><paramref name="hasUserSession"/> is <see langword="null"/>.</exception>
	public static void SetDeviceContainerData(this IHasUserSession hasUserSession, DeviceContainer deviceContainer)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		// All three keys are written together so the system, its drawing flag and the drawing id
		// stay consistent. The deviceContainer argument is not checked for null.
		hasUserSession.UserSession.Store.Set("SelectedSystemId", deviceContainer.SystemId);
		hasUserSession.UserSession.Store.Set("SelectedSystemHasDrawings", deviceContainer.HasDrawings);
		hasUserSession.UserSession.Store.Set("SelectedDrawingId", deviceContainer.DrawingId);
	}

	/// <summary>
	/// Identifies the user preference to colorize the current device statuses by the device last
	/// completed task status
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns>
	/// <see langword="true"/> if the user preference is enabled, defaults to <see langword="true"/>.
	/// </returns>
	public static bool IsDeviceStatusLastCompletedTaskEnabled(this IHasUserSession hasUserSession)
	{
		// The default is true, so colouring by the last completed task is on until the user turns
		// it off.
		return hasUserSession.UserSession.Store.Get("IsDeviceStatusLastCompletedTaskEnabled", true);
	}

	/// <summary>
	/// Sets user preference for if the current device statuses should be colored by the device last
	/// completed task status
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="colorByLastCompletedTask">
	/// <see langword="true"/> if the user preference is enabled, otherwise <see langword="false"/>.
	/// </param>
	public static void SetDeviceStatusLastCompletedTaskEnabled(this IHasUserSession hasUserSession, bool colorByLastCompletedTask)
	{
		hasUserSession.UserSession.Store.Set("IsDeviceStatusLastCompletedTaskEnabled", colorByLastCompletedTask);
	}

	/// <summary>
	/// Gets the user selected localization from Localization Screen.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static string GetCurrentApplicationLocalization(this IHasUserSession hasUserSession)
	{
		// The default is "en" until a localization is chosen.
		return hasUserSession.UserSession.Store.Get("CurrentApplicationLocalization", "en");
	}

	/// <summary>
	/// Sets user selected localization from Localization Screen.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="localization"></param>
	public static void SetCurrentApplicationLocalization(this IHasUserSession hasUserSession, string localization)
	{
		hasUserSession.UserSession.Store.Set("CurrentApplicationLocalization", localization);
	}

	/// <summary>
	/// Checks if the last navigation point is set in the store.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns>
	/// <see langword="true"/> if the last navigation point is set in the store, <see langword="false"/> otherwise.
	/// </returns>
	public static bool IsNavigationPointSet(this IHasUserSession hasUserSession)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		return hasUserSession.UserSession.Store.ContainsKey("LastNavigationPoint");
	}

	/// <summary>
	/// Gets the last navigation point from the store.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns>
	/// The last navigation point from the store; <see cref="NavigationPoint.None"/> if the
	/// navigation point is out of range or not set.
	/// </returns>
	public static NavigationPoint GetNavigationPoint(this IHasUserSession hasUserSession)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		// The enum is stored as an int. Missing values read as None.
		var index = hasUserSession.UserSession.Store.Get("LastNavigationPoint", (int)NavigationPoint.None);

		// Stored values at or above the number of enum members map to None. With five members, a
		// stored 7 reads as None, while 0 through 4 cast directly.
		if (index >= NavigationPointCount)
		{
			return NavigationPoint.None;
		}

		// Only the upper bound is checked. The cast assumes the enum members run from zero upward
		// without gaps.
		return (NavigationPoint)index;
	}

	/// <summary>
	/// Saves the last navigation point so that we can restore it to memory if the application still exists.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="navigationPoint"></param>
	public static void SetNavigationPoint(this IHasUserSession hasUserSession, NavigationPoint navigationPoint)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		hasUserSession.UserSession.Store.Set("LastNavigationPoint", (int)navigationPoint);
	}

	/// <summary>
	/// Saves to the store that no navigation point is currently set.
	/// </summary>
	/// <param name="hasUserSession"></param>
	public static void ResetNavigationPoint(this IHasUserSession hasUserSession)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		hasUserSession.UserSession.Store.Set("LastNavigationPoint", (int)NavigationPoint.None);
	}

	/// <summary>
	/// Sets the value of <c>NavigationMenuExpandedKey</c> in the store which is whether or not the
	/// Nav Drawer should be expanded, or collapsed.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="expanded"></param>
	public static void SetNavDrawerExpanded(this IHasUserSession hasUserSession, bool expanded)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		hasUserSession.UserSession.Store.Set("NavigationMenuExpandedKey", expanded);
	}

	/// <summary>
	/// Gets the value of <c>NavigationMenuExpandedKey</c> from the store which is whether or not the
	/// Nav Drawer should be expanded, or collapsed. If this has never been set it will return <see langword="false" />.
	/// </summary>
	/// <param name="hasUserSession"></param>
	public static bool IsNavDrawerExpanded(this IHasUserSession hasUserSession)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		return hasUserSession.UserSession.Store.Get("NavigationMenuExpandedKey", false);
	}

	/// <summary>
	/// Identifies the user preference to allow users to manually set the effective time for
	/// operations instead of using the current time.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns>
	/// <see langword="true"/> if the user preference is enabled, otherwise <see langword="false"/>.
	/// </returns>
	public static bool IsBackdatingEnabled(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.Get("IsBackdatingEnabled", false);
	}

	/// <summary>
	/// Sets user preference to allow users to manually set the effective time for
	/// operations instead of using the current time.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="backdatingEnabled">
	/// <see langword="true"/> if the user preference is enabled, otherwise <see langword="false"/>.
	/// </param>
	public static void SetBackdatingEnabled(this IHasUserSession hasUserSession, bool backdatingEnabled)
	{
		hasUserSession.UserSession.Store.Set("IsBackdatingEnabled", backdatingEnabled);
	}

	/// <summary>
	/// Gets the last effective datetime that was persisted into <see cref="UserSessionDataStore"/> <c>StorageManager</c> for the <c>HasUserSession.UserSession</c>.
	/// Will return a <see langword="null"/> datetime if backdating is not enabled.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns>
	/// <see cref="DateTime"/> value fetched from <c>StorageManager</c>; otherwise
	/// current <see cref="DateTime.Now"/> if <see cref="StoredBackdatingModel"/> is <see langword="null"/> or invalid (if descendant model properties are <see langword="null"/>).
	/// Capped at 1 hour of history from <see cref="DateTime.Now"/>, otherwise updated if greater.
	/// </returns>
	public static DateTime? GetLastUsedEffectiveTime(this IHasUserSession hasUserSession)
	{
		// Backdating off always yields null, whatever is stored. Callers must treat null as "use
		// the current time" rather than as missing data.
		if (!hasUserSession.IsBackdatingEnabled())
		{
			return null;
		}

		var storedValue = hasUserSession.UserSession.Store.Get<StoredBackdatingModel>("LastEffectiveTimeData", null);
		// An enabled preference with nothing stored falls back to the current time, not null. Null
		// from this method therefore always means backdating is off.
		if (storedValue == null)
		{
			return DateTime.Now;
		}

		// A value saved more than one hour ago is treated as stale. It is removed from the store
		// and the current time is returned, so a backdated time never carries into a later
		// session. For example, a value saved at 10:00 is still used at 10:45, but at 11:05 it is
		// discarded.
		if (DateTime.Now - storedValue.LastSavedDateTime > TimeSpan.FromHours(1))
		{
			hasUserSession.UserSession.Store.Remove("LastEffectiveTimeData");

			return DateTime.Now;
		}

		// Add a second to our stored EffectiveTime so as to not challenge the encouraged two-case effective time clock backdating check policies.
		return storedValue.EffectiveTime.AddSeconds(1);
	}

	/// <summary>
	/// Gets the last effective datetime that was persisted into <see cref="UserSessionDataStore"/> <c>StorageManager</c> for the <c>HasUserSession.UserSession</c>,
	/// considering the last entity effective update time.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="lastEntityUpdateEffectiveTime">Pass in a (nullable) last effective update time from an <see cref="Entity"/> type. Othewise,
	/// you should use the no-parameter overload of this method to simply fetch the effective datetime.</param>
	/// <returns>
	/// <see cref="DateTime"/> value fetched from <c>StorageManager</c> (via calling
	/// <see cref="GetLastUsedEffectiveTime(IHasUserSession)"/>), or value of <paramref name="lastEntityUpdateEffectiveTime"/>
	/// (plus a 1-second buffer). Whichever is later of the two.
	/// </returns>
	public static DateTime? GetLastUsedEffectiveTime(this IHasUserSession hasUserSession, DateTime? lastEntityUpdateEffectiveTime)
	{
		// Returns the later of the stored effective time and the entity's update time plus one
		// second. For example, a stored time of 08:59:30 against an entity update at 09:00:00
		// yields 09:00:01. A stored time of 09:05:00 is returned unchanged.
		var lastUsedEffectiveTime = hasUserSession.GetLastUsedEffectiveTime();

		// A null from the first call means backdating is off, so that null passes through even
		// when an entity time is given. A null entity time returns the stored value unchanged.
		if (lastUsedEffectiveTime is null || lastEntityUpdateEffectiveTime is null)
		{
			return lastUsedEffectiveTime;
		}

		// Add one second to our local effective time so as to not challenge the encouraged two-case effective time clock backdating check policies.
		var lastEntityUpdateOnePlusSecondLater = lastEntityUpdateEffectiveTime.Value.AddSeconds(1);

		// Otherwise get whichever is later of our last effective time set to the last entity update time
		// (whichever is later)
		return lastUsedEffectiveTime > lastEntityUpdateOnePlusSecondLater ? lastUsedEffectiveTime : lastEntityUpdateOnePlusSecondLater;
	}

	/// <summary>
	/// Sets the last effective datetime that was persisted into <see cref="UserSessionDataStore"/> <c>StorageManager</c>.
	/// Does nothing if backdating is not enabled.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="effectiveTime">
	/// Provide a value to set the current time and persist it in local storage, or <see langword="null"/> to clear the storage key-value pair.
	/// </param>
	public static void SetLastUsedEffectiveTime(this IHasUserSession hasUserSession, DateTime? effectiveTime)
	{
		// Writes are dropped while backdating is off. Enabling it later starts with nothing stored
		// rather than an old effective time.
		if (!hasUserSession.IsBackdatingEnabled())
		{
			return;
		}

		// Null clears the saved time. The next read then returns the current time until a new
		// value is saved.
		if (effectiveTime == null)
		{
			// Simply clears the storage key-value pair.
			hasUserSession.UserSession.Store.Remove("LastEffectiveTimeData");
			return;
		}

		// Now instantiate a fresh instance and set it in storage to 
		// cap the storage key-value pair at one hour.
		hasUserSession.UserSession.Store.Set(
			"LastEffectiveTimeData",
			new StoredBackdatingModel
			{
				EffectiveTime = effectiveTime.Value,
				LastSavedDateTime = DateTime.Now
			});
	}

	/// <summary>
	/// Saves a search query to the device's local storage to enable search history.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="searchQuery">The search query to save to the local device store.</param>
	public static void SaveToSearchHistory(this IHasUserSession hasUserSession, string searchQuery)
	{
		// Null or empty queries are never recorded. Whitespace-only queries are recorded.
		if (string.IsNullOrEmpty(searchQuery))
		{
			return;
		}
		
		// The history is read, trimmed and written back as a whole. Two concurrent saves can
		// therefore overwrite each other.
		var last30Queries = hasUserSession.GetSearchHistory();

		// remove the first added to the queue
		while (last30Queries.Count >= 30)
		{
			last30Queries.Dequeue();
		}

		// add last item to the queue
		last30Queries.Enqueue(searchQuery);

		// The history is persisted as a set, so a repeated query is kept once. After trimming, the
		// stored history holds at most 30 distinct entries.
		hasUserSession.UserSession.Store.Set(
			"SearchHistory",
			last30Queries.ToHashSet());
	}

	/// <summary>
	/// Retrieves search history based on local device storage.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns>Returns an empty queue if nothing is saved otherwise previously saved searches.</returns>
	public static Queue<string> GetSearchHistory(this IHasUserSession hasUserSession)
	{
		// A missing history gives a fresh empty queue. Changing it does not touch the store until
		// it is saved.
		return hasUserSession.UserSession.Store.Get<Queue<string>>("SearchHistory", null) ?? new Queue<string>();
	}

	/// <summary>
	/// Clears the search history.
	/// </summary>
	/// <param name="hasUserSession"></param>
	public static void ClearSearchHistory(this IHasUserSession hasUserSession)
	{
		hasUserSession.UserSession.Store.Remove("SearchHistory");
	}

	/// <summary>
	/// Save recently used user to the users last entered dictionary.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="id">The user's id.</param>
	public static void SaveRecentUserId(this IHasUserSession hasUserSession, long id)
	{
		var recentUsersHashSet = hasUserSession.GetRecentUsers();
		// Entries last updated 30 or more days ago are purged on every save, before the new user
		// is added.
		var purgeDate = DateTime.Now.AddDays(-AppConstants.MaxRecentUserDays);
		recentUsersHashSet.RemoveWhere(it => it.LastUpdated <= purgeDate);

		var newRecentUser = new RecentUserModel(id)
		{
			LastUpdated = DateTime.Now
		};

		// When the set already holds an entry equal to the new one, that entry is replaced so its
		// LastUpdated becomes the current time. The replacement matches on Id.
		if (!recentUsersHashSet.Add(newRecentUser))
		{
			recentUsersHashSet.RemoveWhere(it => it.Id == id);
			recentUsersHashSet.Add(newRecentUser);
		}

		// Dequeue the oldest items out of the max count of recent users
		var orderedSet = recentUsersHashSet.OrderBy(it => it.LastUpdated).ToList();
		// Keeps at most five recent users, dropping the oldest by LastUpdated. With 7 entries, the
		// 2 oldest are removed. With 5 or fewer, the count is zero or negative and Take removes
		// nothing.
		var countToRemove = recentUsersHashSet.Count - 5;
		foreach (var toRemove in orderedSet.Take(countToRemove))
		{
			recentUsersHashSet.Remove(toRemove);
		}

		hasUserSession.UserSession.Store.Set("RecentUsers", recentUsersHashSet);
	}

	/// <summary>
	/// Gets a set of recently used users based ona local device storage. If no recent users
	/// are stored, a new HashSet is returned.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns>Returns an empty set of recent users if nothing is stored otherwise previously saved recent users.</returns>
	public static HashSet<RecentUserModel> GetRecentUsers(this IHasUserSession hasUserSession)
	{
		// A missing value gives a new empty set that is not stored until SaveRecentUserId writes
		// it.
		return hasUserSession.UserSession.Store.Get<HashSet<RecentUserModel>>("RecentUsers", null) ??
		       new HashSet<RecentUserModel>();
	}

	/// <summary>
	/// Gets the retrieved <see cref="Contract.SyncId"/>s as a collection of contract <c>SyncId</c>s.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static ISet<long>? GetLoadingContractSyncIds(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.Get<ISet<long>>(
			"LoadingContractSyncIds",
			null);
	}

	/// <summary>
	/// Persists the set of contract <c>SyncId</c>s currently just retrieved via the session store under LoadingContractSyncIds.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="contractSyncIds"></param>
	/// <exception cref="ArgumentNullException"><paramref name="contractSyncIds"/> is <see langword="null"/></exception>
	/// <exception cref="InvalidOperationException"><paramref name="contractSyncIds"/> is empty</exception>
	public static void SetLoadingContractSyncIds(this IHasUserSession hasUserSession, ISet<long> contractSyncIds)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);
		// Null is rejected here before the emptiness check, so an empty set throws
		// InvalidOperationException rather than storing nothing.
		ArgumentNullException.ThrowIfNull(contractSyncIds);

		// An empty set is rejected. A stored value therefore always holds at least one id.
		if (!contractSyncIds.Any())
		{
			throw new InvalidOperationException($"{nameof(contractSyncIds)} is empty");
		}

		hasUserSession.UserSession.Store.Set(
			"LoadingContractSyncIds",
			contractSyncIds);
	}

	/// <summary>
	/// Gets the retrieved Sustianment <see cref="Contract.SyncId"/>s as a collection of contract <c>SyncId</c>s.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static ISet<long>? GetSustainmentContractSyncIdsForDownloadedDrawings(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.Get<ISet<long>>(
			"SustainmentContractSyncIdsForDownloadedDrawings",
			null);
	}

	/// <summary>
	/// Persists the set of sustainment contract <c>SyncId</c>s for reuse.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="contractSyncIds"></param>
	/// <exception cref="ArgumentNullException"></exception>
	public static void SetSustainmentContractSyncIdsForDownloadedDrawings(
		this IHasUserSession hasUserSession,
		ISet<long> contractSyncIds)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);
		// An empty set is accepted here, unlike for the loading contract ids.
		ArgumentNullException.ThrowIfNull(contractSyncIds);

		hasUserSession.UserSession.Store.Set(
			"SustainmentContractSyncIdsForDownloadedDrawings",
			contractSyncIds);
	}

	/// <summary>
	///  Gets  the bypass PM scheduling window preference.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns><see langword="True"/> if bypass PM scheduling window is enabled.</returns>
	public static bool UsePmSchedulingWindowEnabled(this IHasUserSession hasUserSession)
	{
		// Both a missing key and a stored false read as disabled.
		return hasUserSession.UserSession.Store.ContainsKey("IsUsePmSchedulingWindowEnabled") &&
			hasUserSession.UserSession.Store.Get("IsUsePmSchedulingWindowEnabled", false);
	}

	/// <summary>
	///  Sets the bypass PM scheduling window preference.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="bypassPmSchedulingWindow">Whether to allow PM tasks with missed dates to be worked before their scheduled date.</param>
	public static void SetUsePmSchedulingWindowEnabled(this IHasUserSession hasUserSession, bool bypassPmSchedulingWindow)
	{
		hasUserSession.UserSession.Store.Set("IsUsePmSchedulingWindowEnabled", bypassPmSchedulingWindow);
	}

	/// <summary>
	/// Registers that this <see cref="IHasUserSession" /> implementation is using <i>any</i> background torquing functionality.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static bool IsBteTorqueFunctionalityActive(this IHasUserSession hasUserSession) => hasUserSession?.UserSession != null;

	/// <summary>
	/// Registers that this <see cref="IHasUserSession" /> implementation is using <i>any</i> synthetic termination sheet functionality.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static bool IsSyntheticTerminationFormSheetActive(this IHasUserSession hasUserSession) => hasUserSession?.UserSession != null;

	/// <summary>
	/// Registers that this <see cref="IHasUserSession" /> implementation is using background torquing functionality for the provided task template description.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="taskTemplateDescription"></param>
	/// <returns></returns>
	public static bool IsBteTorqueEnabled(this IHasUserSession hasUserSession, string taskTemplateDescription)=>
		hasUserSession.IsBteTorqueFunctionalityActive() && TorqueManagementConfiguration.IsBteTorqueEnabled(taskTemplateDescription);

	/// <summary>
	/// Identifies the user preference to prompt to disassociate a paired Bluetooth device
	/// whenever the app backgrounds or closes.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns>
	/// <see langword="true"/> if the user preference is enabled otherwise <see langword="false"/>.
	/// </returns>
	public static bool GetShouldPromptToDisconnectBteDevice(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.Get("ShouldPromptToDisconnectBteDevice", false);
	}

	/// <summary>
	/// Sets user preference to prompt to disassociate a paired Bluetooth device
	/// whenever the app backgrounds or closes.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="isEnabled">
	/// <see langword="true"/> if the user preference is enabled otherwise <see langword="false"/>.
	/// </param>
	public static void SetShouldPromptToDisconnectBteDevice(this IHasUserSession hasUserSession, bool isEnabled)
	{
		hasUserSession.UserSession.Store.Set("ShouldPromptToDisconnectBteDevice", isEnabled);
	}

	/// <summary>
	/// Identifies the user preference to prompt the user to add tasks from Case to existing work tickets.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns>
	/// <see langword="true"/> if the user preference is enabled otherwise <see langword="false"/>.
	/// </returns>
	public static bool GetSuggestCasesFromRecentEnabled(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.Get("IsSuggestCasesFromRecentEnabled", false);
	}
	public static bool GetHasSetSuggestCasesFromRecentEnabled(this IHasUserSession hasUserSession)
	{
		// Only presence is checked. A stored false still counts as the user having made a choice.
		return hasUserSession.UserSession.Store.ContainsKey("IsSuggestCasesFromRecentEnabled");
	}

	/// <summary>
	/// Identifies the user preference to notify when Case items could be added to a work ticket
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static bool GetSuggestCaseNotifyEnabled(this IHasUserSession hasUserSession)
	{
		// Notification defaults to on, while the suggestion feature itself defaults to off.
		return hasUserSession.UserSession.Store.Get("IsSuggestCaseNotifyEnabled", true);
	}

	/// <summary>
	/// Sets user preference to prompt the user to add tasks from Case to existing work tickets.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="isSuggestCasesFromRecentEnabled">
	/// <see langword="true"/> if the user preference is enabled otherwise <see langword="false"/>.
	/// </param>
	public static void SetSuggestCasesFromRecentEnabled(this IHasUserSession hasUserSession, bool isSuggestCasesFromRecentEnabled)
	{
		hasUserSession.UserSession.Store.Set("IsSuggestCasesFromRecentEnabled", isSuggestCasesFromRecentEnabled);
	}

	/// <summary>
	/// Sets user preference to notify when Case items could be added to a work ticket
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="isSuggestCaseNotifyEnabled"></param>
	public static void SetSuggestCaseNotifyEnabled(this IHasUserSession hasUserSession, bool isSuggestCaseNotifyEnabled)
	{
		hasUserSession.UserSession.Store.Set("IsSuggestCaseNotifyEnabled", isSuggestCaseNotifyEnabled);
	}

	/// <summary>
	/// Identifies the user preference to download devices and all their related data for the selected systems.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns>
	/// <see langword="true"/> if the user preference is enabled, otherwise <see langword="false"/>.
	/// </returns>
	public static bool GetShouldDownloadAllDevicesEnabled(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.Get("ShouldDownloadAllDevicesEnabled", false);
	}

	/// <summary>
	/// Identifies if the user has ever enabled this feature. This allows existing users to have
	/// pending bulk actions to Complete transfered to a pending status.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static bool GetHasSetShouldDownloadAllDevicesEnabled(this IHasUserSession hasUserSession)
	{
		// Only presence is checked. A stored false still counts as having been set.
		return hasUserSession.UserSession.Store.ContainsKey("ShouldDownloadAllDevicesEnabled");
	}

	/// <summary>
	/// Sets user preference to download devices and all their related data for the selected systems.
	/// Also sets the opposite value for the delete all devices preference.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="downloadAllDevices">
	/// <see langword="true"/> if the user preference is enabled, otherwise <see langword="false"/>.
	/// </param>
	public static void SetShouldDownloadAllDevicesEnabled(this IHasUserSession hasUserSession, bool downloadAllDevices)
	{
		hasUserSession.UserSession.Store.Set("ShouldDownloadAllDevicesEnabled", downloadAllDevices);
		// Download-all and delete-all are kept as opposites. Setting download also overwrites
		// delete with the inverse, so a direct delete setting is lost on the next download change.
		SetShouldDeleteAllDevicesEnabled(hasUserSession, !downloadAllDevices);
	}

	/// <summary>
	/// Identifies the user preference to delete devices and all their related data for the selected systems.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns>
	/// <see langword="true"/> if the user preference is enabled, otherwise <see langword="false"/>.
	/// </returns>
	public static bool GetShouldDeleteAllDevicesEnabled(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.Get("ShouldDeleteAllDevicesEnabled", false);
	}

	/// <summary>
	/// Sets user preference to delete devices and all their related data for the selected systems.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="shouldDeleteAllDevices">
	/// <see langword="true"/> if the user preference is enabled, otherwise <see langword="false"/>.
	/// </param>
	public static void SetShouldDeleteAllDevicesEnabled(this IHasUserSession hasUserSession, bool shouldDeleteAllDevices)
	{
		hasUserSession.UserSession.Store.Set("ShouldDeleteAllDevicesEnabled", shouldDeleteAllDevices);
	}

	/// <summary>
	/// Identifies the user preference to download the most previous PM results.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns>
	/// <see langword="true"/> if the user set for auto download otherwise <see langword="false"/>.
	/// </returns>
	public static bool GetShouldDownloadPreviousPmResultsEnabled(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.Get("ShouldDownloadPreviousPmResultsEnabled", false);
	}

	/// <summary>
	/// Sets user for previous PM results to download.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="downloadPreviousPmResults">
	/// <see langword="true"/> if the user set for auto download otherwise <see langword="false"/>.
	/// </param>
	public static void SetShouldDownloadPreviousPmResultsEnabled(this IHasUserSession hasUserSession, bool downloadPreviousPmResults)
	{
		hasUserSession.UserSession.Store.Set("ShouldDownloadPreviousPmResultsEnabled", downloadPreviousPmResults);
	}

	/// <summary>
	/// Identifies if the user has ever manually set the 'OnlyDownloadPreviousPmResults' flag.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static bool GetHasSetShouldDownloadPreviousPmResultsEnabled(this IHasUserSession hasUserSession)
	{
		// This is a separate flag from the download preference. It records only whether the user
		// made a choice, and defaults to false.
		return hasUserSession.UserSession.Store.Get("HasSetShouldDownloadPreviousPmResultsEnabled", false);
	}

	/// <summary>
	/// Sets if the user has ever manually set the 'OnlyDownloadPreviousPmResults' flag.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="hasSetShouldDownloadPreviousPmResults">
	/// <see langword="true"/> if the user set for auto download otherwise <see langword="false"/>.
	/// </param>
	public static void SetHasSetShouldDownloadPreviousPmResultsEnabled(this IHasUserSession hasUserSession, bool hasSetShouldDownloadPreviousPmResults)
	{
		hasUserSession.UserSession.Store.Set("HasSetShouldDownloadPreviousPmResultsEnabled", hasSetShouldDownloadPreviousPmResults);
	}

	/// <summary>
	/// Get numer of days to pull completed task prior to sync date
	/// </summary>
	/// <param name="hasUserSession"></param>
	public static int GetProductionCellNumberOfDaysToPullCompletedTasks(this IHasUserSession hasUserSession)
	{
		// The default is 16 days when no value has been stored. Stored values are not
		// range-checked.
		return hasUserSession.UserSession.Store.Get("ProductionCellNumberOfDaysToPullCompletedTasks",
			16);
	}

	/// <summary>
	/// Sets numer of days to pull completed task prior to sync date
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="days"></param>
	public static void SetProductionCellNumberOfDaysToPullCompletedTasks(this IHasUserSession hasUserSession, int days)
	{
		hasUserSession.UserSession.Store.Set("ProductionCellNumberOfDaysToPullCompletedTasks", days);
	}

	/// <summary>
	/// Gets a unique value to use to look up past entered comments.
	/// </summary>
	public static string GetOutOfSequenceWorkPreviousCommentsUuid(this IHasUserSession hasUserSession)
	{
		// The stored identifier is reused once it exists.
		var guid = hasUserSession.UserSession.Store.Get("OutOfSequenceWorkPreviousCommentsGuid", Guid.Empty);
		if (guid != Guid.Empty)
		{
			return guid.ToString();
		}

		// A new identifier is created and persisted on first use, so later calls return the same
		// value. It stays stable across sessions until the store is cleared.
		guid = Guid.NewGuid();
		hasUserSession.UserSession.Store.Set("OutOfSequenceWorkPreviousCommentsGuid", guid);
		return guid.ToString();
	}

	/// <summary>
	/// Gets a unique value to use to look up past entered comments.
	/// </summary>
	public static string GetBulkActionUpdatePreviousCommentsUuid(this IHasUserSession hasUserSession)
	{
		// The identifier is reused once stored. It is independent of the out-of-sequence one.
		var guid = hasUserSession.UserSession.Store.Get("BulkActionUpdatePreviousCommentsGuid", Guid.Empty);
		if (guid != Guid.Empty)
		{
			return guid.ToString();
		}

		// A new identifier is created and persisted only on first use.
		guid = Guid.NewGuid();
		hasUserSession.UserSession.Store.Set("BulkActionUpdatePreviousCommentsGuid", guid);
		return guid.ToString();
	}

	/// <summary>
	/// Gets the existing custom 'My' date time override value if it exists.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static DateTime? GetDeviceTaskListingCustomCompletedDateValue(this IHasUserSession hasUserSession)
	{
		// A missing key reads as null, which means no custom date.
		return hasUserSession.UserSession.Store.Get<DateTime?>("DeviceTaskListCustomCompletedDate", null);
	}

	/// <summary>
	/// Sets the existing custom 'My' date time override value.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="customDateTime">Custom date time override value.</param>
	public static void SetDeviceTaskListingCustomCompletedDateValue(this IHasUserSession hasUserSession, DateTime? customDateTime)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		// Null is stored rather than removed, so the key exists afterwards with no value.
		hasUserSession.UserSession.Store.Set("DeviceTaskListCustomCompletedDate", customDateTime);
	}

	/// <summary>
	/// Gets the last created custom 'EntityData' date time override value if it exists.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static DateTime? GetCaseListingCustomCreatedDateValue(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.Get<DateTime?>("CaseListCustomCreatedDate", null);
	}

	/// <summary>
	/// Sets the last created custom 'EntityData' date time override value.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="customDateTime">Custom date time override value.</param>
	public static void SetCaseListingCustomCreatedDateValue(this IHasUserSession hasUserSession, DateTime? customDateTime)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		hasUserSession.UserSession.Store.Set("CaseListCustomCreatedDate", customDateTime);
	}

	/// <summary>
	/// Gets the last created custom 'EntityData' date time override value if it exists.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static DateTime? GetIssueListingCustomCreatedDateValue(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.Get<DateTime?>("IssueListCustomCreatedDate", null);
	}

	/// <summary>
	/// Sets the last created custom 'EntityData' date time override value.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="customDateTime">Custom date time override value.</param>
	public static void SetIssueListingCustomCreatedDateValue(this IHasUserSession hasUserSession, DateTime? customDateTime)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		hasUserSession.UserSession.Store.Set("IssueListCustomCreatedDate", customDateTime);
	}

	/// <summary>
	/// Gets the last created custom 'EntityData' date time override value if it exists.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static DateTime? GetPlansAndPermitListingCreatedCustomDateValue(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.Get<DateTime?>("PlansAndPermitListCustomCreatedDate", null);
	}

	/// <summary>
	/// Sets the last created custom 'EntityData' date time override value.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="customDateTime">Custom date time override value.</param>
	public static void SetPlansAndPermitListingCustomCreatedDateValue(this IHasUserSession hasUserSession, DateTime? customDateTime)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		hasUserSession.UserSession.Store.Set("PlansAndPermitListCustomCreatedDate", customDateTime);
	}

	/// <summary>
	/// Gets the last created custom 'EntityData' date time override value if it exists.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static DateTime? GetLotoCaseListingCreatedCustomDateValue(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.Get<DateTime?>("LotoCaseListCustomCreatedDate", null);
	}

	/// <summary>
	/// Sets the last created custom 'EntityData' date time override value.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="customDateTime">Custom date time override value.</param>
	public static void SetLotoCaseListingCustomCreatedDateValue(this IHasUserSession hasUserSession, DateTime? customDateTime)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		hasUserSession.UserSession.Store.Set("LotoCaseListCustomCreatedDate", customDateTime);
	}

	/// <summary>
	/// Gets the last created custom 'EntityData' date time override value if it exists.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static DateTime? GetPreventiveMaintenanceListingCustomCreatedDateValue(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.Get<DateTime?>("PreventiveMaintenanceListCustomCreatedDate", null);
	}

	/// <summary>
	/// Sets the last created custom 'EntityData' date time override value.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="customDateTime">Custom date time override value.</param>
	public static void SetPreventiveMaintenanceListingCustomCreatedDateValue(this IHasUserSession hasUserSession, DateTime? customDateTime)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		hasUserSession.UserSession.Store.Set("PreventiveMaintenanceListCustomCreatedDate", customDateTime);
	}

	/// <summary>
	/// Gets the last updated custom 'EntityData' date time override value if it exists.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static DateTime? GetCaseListingCustomUpdatedDateValue(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.Get<DateTime?>("CaseListCustomUpdatedDate", null);
	}

	/// <summary>
	/// Sets the last updated custom 'EntityData' date time override value.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="customDateTime">Custom date time override value.</param>
	public static void SetCaseListingCustomUpdatedDateValue(this IHasUserSession hasUserSession, DateTime? customDateTime)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		hasUserSession.UserSession.Store.Set("CaseListCustomUpdatedDate", customDateTime);
	}

	/// <summary>
	/// Gets the last updated custom 'EntityData' date time override value if it exists.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static DateTime? GetIssueListingCustomUpdatedDateValue(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.Get<DateTime?>("IssueListCustomUpdatedDate", null);
	}

	/// <summary>
	/// Sets the last updated custom 'EntityData' date time override value.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="customDateTime">Custom date time override value.</param>
	public static void SetIssueListingCustomUpdatedDateValue(this IHasUserSession hasUserSession, DateTime? customDateTime)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		hasUserSession.UserSession.Store.Set("IssueListCustomUpdatedDate", customDateTime);
	}

	/// <summary>
	/// Gets the last updated custom 'EntityData' date time override value if it exists.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static DateTime? GetPlansAndPermitListingUpdatedCustomDateValue(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.Get<DateTime?>("PlansAndPermitListCustomUpdatedDate", null);
	}

	/// <summary>
	/// Sets the last updated custom 'EntityData' date time override value.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="customDateTime">Custom date time override value.</param>
	public static void SetPlansAndPermitListingCustomUpdatedDateValue(this IHasUserSession hasUserSession, DateTime? customDateTime)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		hasUserSession.UserSession.Store.Set("PlansAndPermitListCustomUpdatedDate", customDateTime);
	}

	/// <summary>
	/// Gets the last updated custom 'EntityData' date time override value if it exists.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static DateTime? GetLotoCaseListingUpdatedCustomDateValue(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.Get<DateTime?>("LotoCaseListCustomUpdatedDate", null);
	}

	/// <summary>
	/// Sets the last updated custom 'EntityData' date time override value.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="customDateTime">Custom date time override value.</param>
	public static void SetLotoCaseListingCustomUpdatedDateValue(this IHasUserSession hasUserSession, DateTime? customDateTime)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		hasUserSession.UserSession.Store.Set("LotoCaseListCustomUpdatedDate", customDateTime);
	}

	/// <summary>
	/// Gets the last updated custom 'EntityData' date time override value if it exists.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static DateTime? GetPreventiveMaintenanceListingCustomUpdatedDateValue(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.Get<DateTime?>("PreventiveMaintenanceListCustomUpdatedDate", null);
	}

	/// <summary>
	/// Sets the last updated custom 'EntityData' date time override value.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="customDateTime">Custom date time override value.</param>
	public static void SetPreventiveMaintenanceListingCustomUpdatedDateValue(this IHasUserSession hasUserSession, DateTime? customDateTime)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		hasUserSession.UserSession.Store.Set("PreventiveMaintenanceListCustomUpdatedDate", customDateTime);
	}

	/// <summary>
	/// Gets the default 'EntityData' listing group value if it exists. Will default to 'My'
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static EntityGrouping GetCaseListingGroupingValue(this IHasUserSession hasUserSession)
	{
		// A missing key reads as My. Use the matching IsSet method to tell a stored My from no
		// value at all.
		return hasUserSession.UserSession.Store.Get("CaseListEntityGrouping", EntityGrouping.My);
	}

	/// <summary>
	/// Sets the default 'EntityData' listing group value.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="grouping">Entity group selected.</param>
	public static void SetCaseListingGroupingValue(this IHasUserSession hasUserSession, EntityGrouping grouping)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		hasUserSession.UserSession.Store.Set("CaseListEntityGrouping", grouping);
	}

	/// <summary>
	/// Checks if the 'EntityData' listing group value is set.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static bool IsCaseListingGroupingValueSet(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.ContainsKey("CaseListEntityGrouping");
	}

	/// <summary>
	/// Gets the default 'EntityData' listing group value if it exists. Will default to 'My'
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static EntityGrouping GetIssueListingGroupingValue(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.Get("IssueListEntityGrouping", EntityGrouping.My);
	}

	/// <summary>
	/// Sets the default 'EntityData' listing group value.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="grouping">Entity group selected.</param>
	public static void SetIssueListingGroupingValue(this IHasUserSession hasUserSession, EntityGrouping grouping)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		hasUserSession.UserSession.Store.Set("IssueListEntityGrouping", grouping);
	}

	/// <summary>
	/// Checks if the 'EntityData' listing group value is set.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static bool IsIssueListingGroupingValueSet(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.ContainsKey("IssueListEntityGrouping");
	}

	/// <summary>
	/// Gets the default 'EntityData' listing group value if it exists. Will default to 'My'
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static EntityGrouping GetPlansAndPermitListingGroupingValue(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.Get("PlansAndPermitListEntityGrouping", EntityGrouping.My);
	}

	/// <summary>
	/// Sets the default 'EntityData' listing group value.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="grouping">Entity group selected.</param>
	public static void SetPlansAndPermitListingGroupingValue(this IHasUserSession hasUserSession, EntityGrouping grouping)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		hasUserSession.UserSession.Store.Set("PlansAndPermitListEntityGrouping", grouping);
	}

	/// <summary>
	/// Checks if the 'EntityData' listing group value is set.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static bool IsPlansAndPermitListingGroupingValueSet(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.ContainsKey("PlansAndPermitListEntityGrouping");
	}

	/// <summary>
	/// Gets the default 'EntityData' listing group value if it exists. Will default to 'My'
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static EntityGrouping GetLotoCaseListingGroupingValue(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.Get("LotoCaseListEntityGrouping", EntityGrouping.My);
	}

	/// <summary>
	/// Sets the default 'EntityData' listing group value.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="grouping">Entity group selected.</param>
	public static void SetLotoCaseListingGroupingValue(this IHasUserSession hasUserSession, EntityGrouping grouping)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		hasUserSession.UserSession.Store.Set("LotoCaseListEntityGrouping", grouping);
	}

	/// <summary>
	/// Checks if the 'EntityData' listing group value is set.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static bool IsLotoCaseListingGroupingValueSet(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.ContainsKey("LotoCaseListEntityGrouping");
	}

	/// <summary>
	/// Gets the default 'EntityData' listing group value if it exists. Will default to 'My'
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static EntityGrouping GetPreventiveMaintenanceListingGroupingValue(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.Get("PreventiveMaintenanceListEntityGrouping", EntityGrouping.My);
	}

	/// <summary>
	/// Sets the default 'EntityData' listing group value.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="grouping">Entity group selected.</param>
	public static void SetPreventiveMaintenanceListingGroupingValue(this IHasUserSession hasUserSession, EntityGrouping grouping)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		hasUserSession.UserSession.Store.Set("PreventiveMaintenanceListEntityGrouping", grouping);
	}

	/// <summary>
	/// Checks if the 'EntityData' listing group value is set.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static bool IsPreventiveMaintenanceListingGroupingValueSet(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.ContainsKey("PreventiveMaintenanceListEntityGrouping");
	}

	/// <summary>
	/// Gets the default <see cref="WorkTicket"/> listing group value if it exists. Will default to 'My'
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns>Default group value given the currently checked filter scope.</returns>
	public static EntityGrouping GetWorkTicketListingGroupingValue(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.Get("WorkTicketListEntityGrouping", EntityGrouping.My);
	}

	/// <summary>
	/// Sets the default <see cref="WorkTicket"/> listing group value.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="grouping">Entity group selected.</param>
	public static void SetWorkTicketListingGroupingValue(this IHasUserSession hasUserSession, EntityGrouping grouping)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		hasUserSession.UserSession.Store.Set("WorkTicketListEntityGrouping", grouping);
	}

	/// <summary>
	/// Checks if the <see cref="WorkTicket"/> listing group value is set.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static bool IsWorkTicketListGroupingValueSet(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.ContainsKey("WorkTicketListEntityGrouping");
	}

	/// <summary>
	/// Removes all entity groupings persisted from the store.
	/// </summary>
	/// <param name="hasUserSession"></param>
	public static void RemoveAllEntityGroupingValues(this IHasUserSession hasUserSession)
	{
		// Every listing's grouping is cleared, so each one falls back to My until set again.
		ArgumentNullException.ThrowIfNull(hasUserSession);

		hasUserSession.UserSession.Store.Remove("CaseListEntityGrouping");
		hasUserSession.UserSession.Store.Remove("IssueListEntityGrouping");
		hasUserSession.UserSession.Store.Remove("PreventiveMaintenanceListEntityGrouping");
		hasUserSession.UserSession.Store.Remove("PlansAndPermitListEntityGrouping");
		hasUserSession.UserSession.Store.Remove("LotoCaseListEntityGrouping");
		hasUserSession.UserSession.Store.Remove("WorkTicketListEntityGrouping");
	}

	/// <summary>
	/// Gets a boolean value determining if the current user has an indication that they
	/// <i>do not</i> have permissions to perform the given action.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="permissionType"></param>
	/// <returns>
	/// If the action was never encountered or is not <i>known</i> to be encountered,
	/// <see langword="false"/>.
	/// </returns>
	public static bool HasUserDeniedPermission(this IHasUserSession hasUserSession, DeniedPermissionType permissionType)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		try
		{
			// The enum is stored as its integer value. Zero is never recorded or looked up, so a
			// zero-valued permission type always reads as not denied.
			var selectedValue = Convert.ToInt32(permissionType);

			if (selectedValue != default)
			{
				return hasUserSession.GetUserDeniedPermissions().Contains(selectedValue);
			}
		}
		catch (Exception e)
		{
			// Any failure while reading the denied set is logged as ignored and reported as not
			// denied.
			ExceptionHandler.OnIgnoredException(e);
		}

		return false;
	}

	/// <summary>
	/// Indicates that the current user does not have permissions to perform the given action,
	/// and that the user should be made aware of this fact both for the current session and
	/// for the future.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="permissionType"></param>
	public static void SetUserDeniedPermission(this IHasUserSession hasUserSession, DeniedPermissionType permissionType)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		try
		{
			// The current set is read and written back whole. Adding a value already present
			// leaves the set unchanged but still rewrites it.
			var currentActions = hasUserSession.GetUserDeniedPermissions();
			var selectedValue = Convert.ToInt32(permissionType);

			// Zero is skipped, but the set is still written back. Calling with a zero value
			// therefore persists an empty set when none existed.
			if (selectedValue != default)
			{
				currentActions.Add(selectedValue);
			}

			hasUserSession.UserSession.Store.Set("DeniedPermissions", currentActions);
		}
		catch (Exception e)
		{
			// Failures are logged as ignored, so the caller never sees an exception from this
			// method and the denial may not be recorded.
			ExceptionHandler.OnIgnoredException(e);
		}
	}

	/// <summary>
	/// Gets the list of actions the current user has indicated they do not have
	/// the permissions to perform.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns>
	/// If no value has ever been set for the user, this method returns an empty set.
	/// </returns>
	private static HashSet<int> GetUserDeniedPermissions(this IHasUserSession hasUserSession)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		// The default set is created on each call when nothing is stored. Changes to it persist
		// only through the setter.
		return hasUserSession.UserSession.Store.Get("DeniedPermissions", new HashSet<int>());
	}

	/// <summary>
	/// Sets the Case update filter option based on which list the user is currently viewing.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="updateFilterOptions">The update view type to filter by.</param>
	public static void SetCaseUpdateListFilterOption(
		this IHasUserSession hasUserSession,
		UpdateFilterOptions updateFilterOptions)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		// The value is widened to a long to match the type used when reading.
		hasUserSession.UserSession.Store.Set("CaseUpdateListFilterOption", (long)updateFilterOptions);
	}

	/// <summary>
	/// Gets the Case update filter option based on which list the user is currently viewing.
	/// </summary>
	/// <param name="hasUserSession"></param>
	public static UpdateFilterOptions GetCaseUpdateListFilterOption(this IHasUserSession hasUserSession)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		// A missing key returns the case default rather than the zero value, which Get would
		// otherwise produce.
		if (!hasUserSession.UserSession.Store.ContainsKey("CaseUpdateListFilterOption"))
		{
			return UpdateFilterOptions.CaseUpdates;
		}

		// The value is stored as a long and cast back. Any stored number is cast without a range
		// check.
		return (UpdateFilterOptions)hasUserSession.UserSession.Store.Get("CaseUpdateListFilterOption", 0L);
	}

	/// <summary>
	/// Sets the work ticket update filter option based on which list the user is currently viewing.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="updateFilterOptions">The update view type to filter.</param>
	public static void SetWorkTicketUpdateListFilterOption(
		this IHasUserSession hasUserSession,
		UpdateFilterOptions updateFilterOptions)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		hasUserSession.UserSession.Store.Set("WorkTicketUpdateListFilterOption", (long)updateFilterOptions);
	}

	/// <summary>
	/// Gets the WorkTicket update filter option based on which list the user is currently viewing.
	/// </summary>
	/// <param name="hasUserSession"></param>
	public static UpdateFilterOptions GetWorkTicketUpdateListFilterOption(this IHasUserSession hasUserSession)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		// A missing key returns the work ticket default.
		if (!hasUserSession.UserSession.Store.ContainsKey("WorkTicketUpdateListFilterOption"))
		{
			return UpdateFilterOptions.AllWorkTicketComments;
		}

		// The value is stored as a long and cast back without a range check.
		return (UpdateFilterOptions)hasUserSession.UserSession.Store.Get("WorkTicketUpdateListFilterOption", 0L);
	}

	/// <summary>
	/// Persists the drawing resource ids to storage that should be displayed in foreground parser view.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="drawingIds"></param>
	public static void SetDrawingIdsToBeParsed(this IHasUserSession hasUserSession, ISet<long> drawingIds)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		hasUserSession.UserSession.Store.Set("DrawingIdsToBeParsed", drawingIds);
	}

	/// <summary>
	/// Retrieves the drawing resource ids to storage that should be displayed in foreground parser view.
	/// Will return an empty set if no ids have been persisted.
	/// </summary>
	/// <param name="hasUserSession"></param>
	public static ISet<long> GetDrawingIdsToBeParsed(this IHasUserSession hasUserSession)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		// The stored value is returned as-is when the key exists. An empty set is returned only
		// when the key is absent.
		if (hasUserSession.UserSession.Store.ContainsKey("DrawingIdsToBeParsed"))
		{
			return hasUserSession.UserSession.Store.Get<ISet<long>>("DrawingIdsToBeParsed", null);
		}

		// This fallback set is not stored. Adding to it has no effect on the session.
		ISet<long> @return = new HashSet<long>();

		return @return;
	}

	/// <summary>
	/// Sets the mobile production permission model to persist when the 'View Own Entities Only'
	/// permission changes.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="mobilePermissionModel">MobilePermissionModel to persist</param>
	public static void SetMobileProductionPermissionModel(this IHasUserSession hasUserSession, MobileProductionPermissionModel mobilePermissionModel)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		hasUserSession.UserSession.Store.Set("MobileProductionPermissionModel", mobilePermissionModel);
	}

	/// <summary>
	/// Retreives the mobile production permission model to persist, returns null if there is no model persisted.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns>MobilePermissionModel to get, null if there is no model persisted.</returns>
	public static MobileProductionPermissionModel? GetMobileProductionPermissionModel(this IHasUserSession hasUserSession)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		return hasUserSession.UserSession.Store.Get<MobileProductionPermissionModel?>("MobileProductionPermissionModel", null);
	}

	/// <summary>
	/// Sets the mobile SUSTAINMENT permission model to persist when the 'View Own Entities Only'
	/// permission changes.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="mobilePermissionModel">MobilePermissionModel to persist</param>
	public static void SetMobileSustainmentPermissionModel(this IHasUserSession hasUserSession, MobileSustainmentPermissionModel mobilePermissionModel)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		hasUserSession.UserSession.Store.Set("MobileSustainmentPermissionModel", mobilePermissionModel);
	}

	/// <summary>
	/// Retreives the mobile SUSTAINMENT permission model to persist, returns null if there is no model persisted.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns>MobileSustainmentPermissionModel to get, null if there is no model persisted.</returns>
	public static MobileSustainmentPermissionModel? GetMobileSustainmentPermissionModel(this IHasUserSession hasUserSession)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		return hasUserSession.UserSession.Store.Get<MobileSustainmentPermissionModel?>("MobileSustainmentPermissionModel", null);
	}

	/// <summary>
	/// Resets the entity listing's groupings if the user persisted value and the new user do
	/// not match. Resets the groupings if the 'View Own Entities Only'
	/// permission was changed by an admin or relevent administrator.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="user">Loaded user with update permissions.</param>
	public static void ResetEntityListingsGroupingIfNeeded(this IHasUserSession hasUserSession, User user)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);
		ArgumentNullException.ThrowIfNull(user);

		// The permission model built from the loaded user is compared with the stored one. When
		// none is stored, the comparison counts as a mismatch, so the first login always clears
		// groupings and saves the model.
		var newProductionPermissionModel = new MobileProductionPermissionModel(user);

		if (newProductionPermissionModel != hasUserSession.GetMobileProductionPermissionModel())
		{
			// Reset current entity listings groupings if user permission model does not exist or do not match
			// because the user's 'View Own Entities' permission was changed.
			hasUserSession.RemoveAllEntityGroupingValues();
			// The new model is saved only after groupings are cleared. A failure in between leaves
			// the mismatch in place, so the reset repeats on the next call.
			hasUserSession.SetMobileProductionPermissionModel(newProductionPermissionModel);
		}

		// The sustainment model is checked independently. Either mismatch alone clears all
		// groupings, and both may clear them in the same call.
		var newMobileSustainmentPermissionModel = new MobileSustainmentPermissionModel(user);

		if (newMobileSustainmentPermissionModel != hasUserSession.GetMobileSustainmentPermissionModel())
		{
			// Reset current entity listings groupings if user SUSTAINMENT permission model does not exist or do not match
			// because the user's 'View Own Entities' permission was changed.
			hasUserSession.RemoveAllEntityGroupingValues();
			hasUserSession.SetMobileSustainmentPermissionModel(newMobileSustainmentPermissionModel);
		}
	}

	/// <summary>
	/// Updates the what's new page last viewed version stored in local data store.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="whatsNewVersion"></param>
	/// <exception cref="ArgumentNullException"></exception>
	public static void SetLastViewedWhatsNewVersion(this IHasUserSession hasUserSession, string whatsNewVersion)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);
		// Null versions are rejected so the stored key always holds a string.
		ArgumentNullException.ThrowIfNull(whatsNewVersion);

		hasUserSession.UserSession.Store.Set("WhatsNewLastViewedVersion", whatsNewVersion);
	}

	/// <summary>
	/// Gets the what's new version that was last viewed stored in local data store.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	/// <exception cref="ArgumentNullException"></exception>
	public static string GetLastViewedWhatsNewVersion(this IHasUserSession hasUserSession)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		// A missing key returns an empty string, so callers can compare versions without a null
		// check.
		return hasUserSession.UserSession.Store.ContainsKey("WhatsNewLastViewedVersion")
			? hasUserSession.UserSession.Store.Get<string>("WhatsNewLastViewedVersion", null)
			: string.Empty;
	}

	/// <summary>
	/// Determines if the form data copy confirmation should be hidden from user.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns>
	/// <see langword="true"/> if the user has decided to hide the form data copy confirmation otherwise <see langword="false"/>.
	/// </returns>
	public static bool ShouldHideFormDataCopyConfirmation(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.Get("ShouldHideFormDataCopyConfirmation", false);
	}

	/// <summary>
	/// Sets if the form data copy confirmation should be hidden from user.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="hideFormDataCopyConfirmation">
	/// <see langword="true"/> if the user has decided to hide the form data copy confirmation otherwise <see langword="false"/>.
	/// </param>
	public static void SetHideFormDataCopyConfirmation(this IHasUserSession hasUserSession, bool hideFormDataCopyConfirmation)
	{
		hasUserSession.UserSession.Store.Set("ShouldHideFormDataCopyConfirmation", hideFormDataCopyConfirmation);
	}

	/// <summary>
	/// Determines if the open PDF file confirmation should be hidden from user.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns>
	/// <see langword="true"/> if the user has decided to hide the open PDF file confirmation otherwise <see langword="false"/>.
	/// </returns>
	public static bool ShouldHideOpenPdfFileConfirmation(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.Get("ShouldHideOpenPdfFileConfirmation", false);
	}

	/// <summary>
	/// Sets if the open PDF file confirmation should be hidden from user.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="hideOpenPdfFileConfirmation">
	/// <see langword="true"/> if the user has decided to hide the open PDF file confirmation otherwise <see langword="false"/>.
	/// </param>
	public static void SetHideOpenPdfFileConfirmation(this IHasUserSession hasUserSession, bool hideOpenPdfFileConfirmation)
	{
		hasUserSession.UserSession.Store.Set("ShouldHideOpenPdfFileConfirmation", hideOpenPdfFileConfirmation);
	}

	/// <summary>
	/// Mark file digest as deleted to it is no longer fetched from the local app filestream.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="fileDigest">SHA512 byte array.</param>
	public static void MarkFileDigestForDeletion(this IHasUserSession hasUserSession, byte[] fileDigest)
	{
		// A null digest is ignored.
		if (fileDigest == default)
		{
			return;
		}

		var filesMarkedForDeletion = hasUserSession.GetFilesDigestsMarkedForDeletion();
		// Digests are stored as Base64 strings. The set form keeps each digest once, however often
		// it is marked.
		filesMarkedForDeletion.Add(Convert.ToBase64String(fileDigest));

		hasUserSession.UserSession.Store.Set("FileDigestsMarkedForDeletion", filesMarkedForDeletion);
	}

	/// <summary>
	/// Get set of SHA512 digests for deleted files (local app filestream) to ensure files are not reattached to sync deletions.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns>Strings of files that have been marked for deletion from the local app fileystem.</returns>
	public static HashSet<string> GetFilesDigestsMarkedForDeletion(this IHasUserSession hasUserSession)
	{
		// A missing value gives an empty set that is not stored until a digest is marked.
		return hasUserSession.UserSession.Store.Get<HashSet<string>>(
			"FileDigestsMarkedForDeletion",
			null) ?? [];
	}

	/// <summary>
	/// Clears the user session deleted file digests.
	/// </summary>
	/// <param name="hasUserSession"></param>
	public static void ClearFilesDigestsMarkedForDeletion(this IHasUserSession hasUserSession)
	{
		hasUserSession.UserSession.Store.Remove("FileDigestsMarkedForDeletion");
	}

	/// <summary>
	/// Gets the home screen work package filter user sync id.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns>The filter user sync id value if they have selected one, otherwise -1.</returns>
	public static long GetHomeScreenWorkPackageFilterUserSyncId(this IHasUserSession hasUserSession)
	{
		// Minus one is returned when no filter user has been chosen.
		return hasUserSession.UserSession.Store.Get("HomeScreenWorkPackageFilterUserSyncId", -1L);
	}

	/// <summary>
	/// Sets the home screen work package filter user id.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="userId">The user sync id.</param>
	public static void SetHomeScreenWorkPackageFilterUserSyncId(this IHasUserSession hasUserSession, long userId)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		hasUserSession.UserSession.Store.Set("HomeScreenWorkPackageFilterUserSyncId", userId);
	}

	/// <summary>
	/// Gets the home screen work package filter WbSyncIds.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns>Collection of selected WbsSyncIds from the home screen work package filter.</returns>
	public static HashSet<long> GetHomeScreenWorkPackageFilterWbsSyncIds(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.Get<HashSet<long>>("HomeScreenWorkPackageFilterWbsSyncIds", null)
			?? [];
	}

	/// <summary>
	/// Sets the home screen work package filter WbsSyncIds.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="wbsSyncIds">The WbSyncIds to filter for users. Can be left empty to filter for user only.</param>
	/// <exception cref="ArgumentNullException">Thrown if <paramref name="wbsSyncIds"/> is <see langword="null"/></exception>
	public static void SetHomeScreenWorkPackageFilterWbsSyncIds(this IHasUserSession hasUserSession, HashSet<long> wbsSyncIds)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);
		// An empty set is allowed and stored as-is.
		ArgumentNullException.ThrowIfNull(wbsSyncIds);

		hasUserSession.UserSession.Store.Set("HomeScreenWorkPackageFilterWbsSyncIds", wbsSyncIds);
	}

	/// <summary>
	/// Gets the home screen contract categories expand data.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns>Contract categories expand data or null if not available.</returns>
	public static List<HomeScreenViewModel.ContractCategoriesExpandedModel>? GetHomeScreenContractCategoriesExpandedModels(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.Get<List<HomeScreenViewModel.ContractCategoriesExpandedModel>>("HomeScreenContractCategoriesExpandModels", null);
	}

	/// <summary>
	/// Sets the home screen contract categories expand models.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="models">The models for home screen contract categories expand Mobile only.</param>
	/// <exception cref="ArgumentNullException"></exception>
	public static void SetHomeScreenContractCategoriesExpandedModels(this IHasUserSession hasUserSession, List<HomeScreenViewModel.ContractCategoriesExpandedModel> models)
	{
		ArgumentNullException.ThrowIfNull(hasUserSession);

		// The models list is written without a null check.
		hasUserSession.UserSession.Store.Set("HomeScreenContractCategoriesExpandModels", models);
	}

	/// <summary>
	/// Returns the current user selected production cell.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <returns>The <see cref="ProductionCellModel"/> the user is currently on.</returns>
	public static ProductionCellModel? GetCurrentProductionCell(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.Get<ProductionCellModel?>("CurrentUserProductionCell", null);
	}

	/// <summary>
	/// Returns the <see cref="Data.Entities.ProductionCell.Id"/> of the <see cref="ProductionCellModel"/> the user is currently on.
	/// </summary>
	public static long? GetCurrentProductionCellId(this IHasUserSession hasUserSession)
	{
		// This is null both when no cell is stored and when the stored model's Id is null.
		return hasUserSession.GetCurrentProductionCell()?.Id;
	}

	/// <summary>
	/// Returns current session user's selected production cell.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="productionCellModel">The production cell model to set.</param>
	public static void SetCurrentProductionCell(this IHasUserSession hasUserSession, ProductionCellModel productionCellModel)
	{
		// The argument is not checked for null before being written.
		hasUserSession.UserSession.Store.Set("CurrentUserProductionCell", productionCellModel);
	}

	/// <summary>
	/// Clears the current user selected production cell.
	/// </summary>
	/// <param name="hasUserSession"></param>
	public static void ClearCurrentProductionCell(this IHasUserSession hasUserSession)
	{
		hasUserSession.UserSession.Store.Remove("CurrentUserProductionCell");
	}

	/// <summary>
	/// Gets the last known load configuration for the given contract sync id.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="contractSyncId">The contract sync id we are loading users production data for.
	/// This prevents us from having to redownload device tasks that are not connected to the production cell.</param>
	/// <exception cref="NotSupportedException"></exception>
	/// <returns>The production cell load configuration or null if it has not been stored.</returns>
	public static ProductionCellContractLoadConfiguration? GetPreviousProductionCellLoadConfigurations(
		this IHasUserSession hasUserSession,
		long contractSyncId)
	{
		// Each contract's configuration is kept as a JSON string in a dictionary keyed by contract
		// sync id. Only the requested entry is deserialized.
		var productionCellConfigs = hasUserSession.UserSession.Store.Get<Dictionary<long, string>?>(
				"ProductionCellLoadPreviousProductionCells",
				null)
			?? [];

		var contractCellConfig = productionCellConfigs.GetOrDefault(contractSyncId);
		// A missing, empty or whitespace entry means nothing is stored for that contract, and null
		// is returned.
		if (string.IsNullOrWhiteSpace(contractCellConfig))
		{
			return null;
		}

		// System.Text.Json with default options is used here. Malformed JSON throws, and the
		// literal null yields null.
		return JsonSerializer.Deserialize<ProductionCellContractLoadConfiguration>(contractCellConfig, (JsonSerializerOptions?)null);
	}

	/// <summary>
	/// Sets the new production cell configuration for the given contract sync id.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="contractSyncId">The contract sync id the production cell configuration is for.</param>
	/// <param name="contractLoadConfiguration">The new production cell configuration to set for given contract sync id.</param>
	public static void SetPreviousProductionCellLoadConfigurations(
		this IHasUserSession hasUserSession,
		long contractSyncId,
		ProductionCellContractLoadConfiguration contractLoadConfiguration)
	{
		// The whole dictionary is read, updated for one contract and written back. Entries for
		// other contracts are preserved.
		var productionCellConfigs = hasUserSession.UserSession.Store.Get<Dictionary<long, string>?>(
				"ProductionCellLoadPreviousProductionCells",
				null)
			?? [];

		var productionCellLoadConfigurationJson =
			JsonSerializer.Serialize(contractLoadConfiguration, (JsonSerializerOptions?)null);

		// Writing to the same contract id replaces its earlier configuration.
		productionCellConfigs[contractSyncId] = productionCellLoadConfigurationJson;

		hasUserSession.UserSession.Store.Set("ProductionCellLoadPreviousProductionCells", productionCellConfigs);
	}

	/// <summary>
	/// Gets the contract's <see cref="GetContractDataConfiguration"/> for the given <see cref="Contract.SyncId"/>.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="contractSyncId"></param>
	/// <returns></returns>
	public static GetContractDataConfiguration? GetContractDataConfiguration(this IHasUserSession hasUserSession,
		long contractSyncId)
	{
		// Contract configurations are kept separately from production cell configurations, under
		// their own key. The storage form is the same.
		var contractConfigurations = hasUserSession.UserSession.Store.Get<Dictionary<long, string>?>(
				"ContractLoadPreviousConfigurationsPerContract",
				null)
			?? [];

		var contractCellConfig = contractConfigurations.GetOrDefault(contractSyncId);
		// An empty or missing entry is reported as null.
		if (string.IsNullOrWhiteSpace(contractCellConfig))
		{
			return null;
		}

		return JsonSerializer.Deserialize<GetContractDataConfiguration>(contractCellConfig, (JsonSerializerOptions?)null);
	}

	/// <summary>
	/// Sets the <see cref="GetContractDataConfiguration"/> for the current user based on given <see cref="Contract.SyncId"/>.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="contractSyncId"></param>
	/// <exception cref="NotSupportedException"></exception>
	public static void SetContractDataConfiguration(this IHasUserSession hasUserSession, long contractSyncId,
		GetContractDataConfiguration configuration)
	{
		var contractConfigurations = hasUserSession.UserSession.Store.Get<Dictionary<long, string>?>(
				"ContractLoadPreviousConfigurationsPerContract",
				null)
			?? [];

		var contractCellConfig =
			JsonSerializer.Serialize(configuration, (JsonSerializerOptions?)null);

		// The latest configuration for a contract replaces any earlier one.
		contractConfigurations[contractSyncId] = contractCellConfig;

		hasUserSession.UserSession.Store.Set("ContractLoadPreviousConfigurationsPerContract",
			contractConfigurations);
	}

	/// <summary>
	/// Remove's the <see cref="GetContractDataConfiguration"/> if one exists for the given set of <see cref="Contract.SyncId"/>s.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="contractSyncIds"></param>
	public static void RemoveContractDataConfigurationsIfSet(this IHasUserSession hasUserSession,
		HashSet<long> contractSyncIds)
	{
		var contractConfigurations = hasUserSession.UserSession.Store.Get<Dictionary<long, string>?>(
				"ContractLoadPreviousConfigurationsPerContract",
				null)
			?? [];

		// Ids with no stored entry are ignored. The dictionary is written back even when nothing
		// was removed.
		foreach (var contractSyncId in contractSyncIds)
		{
			contractConfigurations.Remove(contractSyncId);
		}

		// The rewrite happens even for an empty input set, creating an empty dictionary when none
		// existed.
		hasUserSession.UserSession.Store.Set("ContractLoadPreviousConfigurationsPerContract", contractConfigurations);
	}

	/// <summary>
	/// Gets the <see cref="DataLoaderType"/> the selected <see cref="Contract"/>s are using.
	/// </summary>
	/// <remarks>
	/// Guaranteed to return <c>Count &lt;= 4</c>.
	/// </remarks>
	/// <param name="hasUserSession"></param>
	public static ICollection<ContractStoreModel> GetDataLoaderTypeLoadModels(this IHasUserSession hasUserSession) =>
		hasUserSession.UserSession.GetDataLoaderTypeLoadModels();

	/// <summary>
	/// Sets the <see cref="DataLoaderType"/> the selected <see cref="Contract"/>s are using.
	/// </summary>
	/// <param name="hasUserSession"></param>
	public static void SetDataLoaderTypeLoadModels(
		this IHasUserSession hasUserSession,
		ICollection<ContractStoreModel> contractStoreModels)
	{
		hasUserSession.UserSession.SetDataLoaderTypeLoadModels(contractStoreModels);
	}

	/// <summary>
	/// Gets a <see cref="ISet{T}"/> of <see cref="Contract.SyncId"/>s from <see cref="GetDataLoaderTypeLoadModels"/>.
	/// </summary>
	/// <remarks>
	/// Guaranteed to return <c>Count &lt;= 4</c>.
	/// </remarks>
	/// <param name="hasUserSession"></param>
	/// <returns></returns>
	public static ISet<long> GetDataLoaderTypeContractSyncIds(this IHasUserSession hasUserSession) =>
		hasUserSession.UserSession.GetDataLoaderTypeContractSyncIds();

	/// <summary>
	/// Local ids of the session's contracts (<see cref="GetDataLoaderTypeContractSyncIds"/>) that are
	/// enabled and Active.
	/// </summary>
	public static Task<HashSet<long>> GetActiveContractIdsAsync(this IHasUserSession hasUserSession, DbContext dc, CancellationToken ct = default)
	{
		var contractSyncIds = hasUserSession.GetDataLoaderTypeContractSyncIds().ToHashSet();
		return dc.Set<Contract>()
			.Where(contract => contract.SyncId.HasValue && contractSyncIds.Contains(contract.SyncId.Value)
				&& !contract.Disabled && contract.Status == ContractStatus.Active)
			.Select(contract => contract.Id)
			.ToHashSetAsync(ct);
	}

	/// <summary>
	/// Gets a <see cref="ISet{T}"/> of <see cref="Contract.SyncId"/>s from <see cref="GetDataLoaderTypeLoadModels"/> that apply to the
	/// <see cref="DataLoaderType"/> provided.
	/// </summary>
	/// <remarks>
	/// Guaranteed to return <c>Count &lt;= 4</c>.
	/// </remarks>
	/// <param name="hasUserSession"></param>
	/// <param name="dataLoaderType"></param>
	/// <returns></returns>
	public static ISet<long> GetContractSyncIdsForDataLoaderType(this IHasUserSession hasUserSession,
		DataLoaderType dataLoaderType) => hasUserSession.UserSession.GetContractSyncIdsForDataLoaderType(dataLoaderType);

	/// <summary>
	/// Gets a <see cref="Dictionary{TKey,TValue}" /> of the last billable labor category for each user
	/// </summary>
	/// <param name="hasUserSession"></param>
	public static Dictionary<long, string> GetLastUsedLaborCategoryPerUser(this IHasUserSession hasUserSession)
	{
		return hasUserSession.UserSession.Store.Get<Dictionary<long, string>?>("BillableLaborCategoryPerUserLastUsed", null)
			   ?? [];
	}

	/// <summary>
	/// Set a <see cref="Dictionary{TKey,TValue}" /> of the last billable labor category for each user.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="billableLaborModels">Billable labor models to read</param>
	public static void SetLastUsedLaborCategoryPerUser(this IHasUserSession hasUserSession, ICollection<UserBillableLaborModel>? billableLaborModels)
	{
		// A null or empty input leaves the stored categories untouched.
		if (billableLaborModels == null || billableLaborModels.Count == 0)
		{
			return;
		}

		// Existing entries are kept. Only users present in the input with a usable category name
		// are overwritten.
		var cachedBillableLabor = hasUserSession.GetLastUsedLaborCategoryPerUser();

		foreach (var item in billableLaborModels)
		{
			var syncId = item.User?.SyncId;

			// Models without a user sync id cannot be keyed and are skipped.
			if (!syncId.HasValue)
			{
				continue;
			}

			var billableLaborName = item.Model?.Category?.Name;

			// Blank category names are skipped, so a user's previous category survives an entry
			// without one.
			if (!string.IsNullOrWhiteSpace(billableLaborName))
			{
				cachedBillableLabor[syncId.Value] = billableLaborName;
			}
		}

		hasUserSession.UserSession.Store.Set("BillableLaborCategoryPerUserLastUsed", cachedBillableLabor);
	}

	/// <summary>
	/// Indicates if this instance has a valid <see cref="IHasUserSession.UserSession" />,
	/// and outputs a debug message if there was not an active session.
	/// </summary>
	/// <param name="hasUserSession"></param>
	/// <param name="logger"></param>
	/// <returns></returns>
	public static bool HasActiveUserSession(this IHasUserSession hasUserSession, ILogger logger)
	{
		// A null instance or a missing session both count as inactive. The logger is used only in
		// that case.
		if (hasUserSession?.UserSession != null)
		{
			return true;
		}

		// The message goes to the debug level. The logger must not be null when there is no
		// session.
		logger.LogDebug(AppResources.NoActiveSession);
		return false;
	}

	/// <summary>
	/// The current navigation point count.
	/// </summary>
	private static readonly int NavigationPointCount = Enum.GetValues<NavigationPoint>().Length;
}
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
