/*
 * Keeps a reactive list of recently opened screen parameters and stores it as JSON in a
 * ScreenSettings folder under the current user session's path. The list is loaded in the
 * constructor and again on each session-start event, and it is cleared when the session ends.
 * UpdateAccessibility checks the database: a screen bound to a system stays only while an enabled,
 * named, system-class device with its system sync id exists. Refresh removes screens flagged
 * inaccessible, and SaveChanges rewrites the file afterwards. Contract deletions flag matching
 * drawing screens in the same way. The instance subscribes to the event bus when constructed and
 * unsubscribes in Dispose.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using DynamicData;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

public abstract class BaseScreenManager : IScreenManager, IDisposable
{
	/// <summary>
	/// Name of the subfolder under the session path; nameof yields the literal text ScreenSettings.
	/// </summary>
	private const string ScreenSettings = nameof(ScreenSettings);
	protected readonly IHasUserSession HasUserSession;
	private readonly IEventBus eventBus;
	protected readonly Data.IDataActionExecutor DataActionExecutor;

	protected BaseScreenManager(
		IHasUserSession hasUserSession,
		IEventBus eventBus,
		Data.IDataActionExecutor dataActionExecutor)
	{
		HasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
		this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
		DataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
		eventBus.Subscribe(this);

		Initialize();
	}

	private void Initialize()
	{
		// Set replaces the whole content, so reloading on a new session drops screens kept from
		// the previous one.
		ScreenList.Set(LoadScreensList());
	}

	public void MarkInaccessible(Type type, long systemSyncId)
	{
		// Matches the exact runtime type, so subclasses of type do not match; only the first match
		// is flagged.
		var parameter = ScreenList.Items
			.FirstOrDefault(it => it.DeviceContainer.SystemSyncId == systemSyncId && it.GetType() == type);
		parameter?.UpdateAccessibility(false);
	}

	public void MarkInaccessible(long systemSyncId, long drawingSyncId)
	{
		// A zero id counts as unset, so no screen is searched for.
		if (systemSyncId == 0 || drawingSyncId == 0)
			return;

		var parameter = ScreenList.Items.OfType<DrawingViewModel.Parameter>()
			.FirstOrDefault(it => it.DeviceContainer.SystemSyncId == systemSyncId &&
			                      it.DeviceContainer.DrawingSyncId == drawingSyncId);
		// This only flags the screen; it stays in the list until Refresh runs.
		parameter?.UpdateAccessibility(false);
	}

	public IEnumerable<T> GetScreensOfType<T>()
		where T : BaseScreenParameter
		=> ScreenList.Items.OfType<T>();

	protected abstract string RecentScreensFilePath { get; }

	protected string BaseDirectory
	{
		get
		{
			// Without a session or a session path, this is empty, and loading and saving do
			// nothing.
			if (HasUserSession?.UserSession is { Path: { } path })
				return Path.Combine(path, ScreenSettings);

			return string.Empty;
		}
	}

	private string FilePath
	{
		get
		{
			if (!string.IsNullOrEmpty(BaseDirectory))
				return Path.Combine(BaseDirectory, RecentScreensFilePath);

			return string.Empty;
		}
	}

	protected readonly SourceList<BaseScreenParameter> ScreenList = new();

	private IEnumerable<BaseScreenParameter> LoadScreensList()
	{
		// With no session or no file yet, the result is an empty list.
		if (string.IsNullOrEmpty(BaseDirectory) || !File.Exists(FilePath))
			return [];

		try
		{
			var text = File.ReadAllText(FilePath);
			var screens = ScreenParameterJsonSerializer.DeserializeList(text, out var needsReserialize);
			// When the deserializer asks for it, the loaded list is written back at once through
			// SaveScreens.
			if (needsReserialize)
				SaveScreens(screens);

			return screens;
		}
		catch (Exception ex)
		{
			// Read or parse failures are reported and give an empty list; the file on disk is left
			// as it is.
			ExceptionHandler.OnIgnoredException(ex);
		}
		return [];
	}

	protected virtual void SaveChanges()
	{
		if (string.IsNullOrEmpty(BaseDirectory)) return;

		// Creating the folder first lets WriteAllText succeed on the first save for a session.
		if (!Directory.Exists(BaseDirectory))
			Directory.CreateDirectory(BaseDirectory);

		if (string.IsNullOrEmpty(FilePath)) return;

		try
		{
			SaveScreens(ScreenList.Items);
		}
		catch (Exception ex)
		{
			ExceptionHandler.OnIgnoredException(ex);
		}
	}

	private void SaveScreens(IEnumerable<BaseScreenParameter> screens)
	{
		var content = ScreenParameterJsonSerializer.SerializeList(screens);
		File.WriteAllText(FilePath, content);
	}

	public abstract void Save(BaseScreenParameter screen, bool shouldInsert = true);

	protected virtual void ClearScreens()
	{
		ScreenList.Clear();
	}

	protected virtual void Refresh()
	{
		// Keeps only screens with IsAccessible true, so screens flagged by MarkInaccessible or
		// UpdateAccessibility leave the list here.
		ScreenList.Set(ScreenList.Items.Where(it => it.IsAccessible));
	}

	public virtual IObservableList<BaseScreenParameter> Screens => ScreenList;
	public virtual bool HasScreens => Screens.Items.Any();

	public void Dispose() => eventBus.Unsubscribe(this);

	/// <summary>
	/// First marks unbound screens accessible. Then it loads the matching system devices in one
	/// query and flags each bound screen by whether its system sync id was found.
	/// </summary>
	protected async Task UpdateAccessibility(DbContext dc, CancellationToken ct = default)
	{
		if (!ScreenList.Items.Any())
			return;

		// Screens that are not bound to a system are always accessible.
		foreach (var screen in Screens.Items)
		{
			// A nonzero SystemId means the screen is bound to a system and is handled further
			// below.
			if (screen.DeviceContainer.SystemId is { } systemId && systemId != 0)
				continue;

			await screen.UpdateAccessibility(dc, true, ct);
		}

		// EF Core translates Contains on this set into an IN filter, so only devices for listed
		// sync ids are read.
		var recentSystemSyncIds = ScreenList.Items
			.Where(it => it.DeviceContainer.SystemSyncId.HasValue)
			.Select(it => it.DeviceContainer.SystemSyncId!.Value)
			.ToHashSet();

		if (recentSystemSyncIds.Count == 0)
			return;

		var systemInfo = await (from device in dc.Set<Data.Entities.Device>()
								join deviceType in dc.Set<Data.Entities.DeviceType>()
									.Where(it => it.DeviceClass == Client.DeviceClass.System)
									on device.TypeId equals deviceType.Id
								where !string.IsNullOrEmpty(device.Name) &&
									  !device.Disabled &&
									  device.SyncId.HasValue &&
									  recentSystemSyncIds.Contains(device.SyncId.Value)
								select new
								{
									device.Id, SyncId = device.SyncId!.Value,
								}).ToListAsync(ct);

		// Fast path: make all inaccessible if there are no system data.
		if (systemInfo.Count == 0)
		{
			foreach (var screen in ScreenList.Items)
			{
				if (screen.DeviceContainer.SystemId is null or 0)
					continue;

				await screen.UpdateAccessibility(dc, false, ct);
			}

			Refresh();
			SaveChanges();
			return;
		}

		var accessibilityUpdated = false;
		foreach (var screen in ScreenList.Items)
		{
			if (screen.DeviceContainer.SystemId is null or 0)
				continue;

			// Matching is by sync id; a match passes the device's local Id on to the screen's
			// container.
			var systemRecord = systemInfo.FirstOrDefault(it => it.SyncId == screen.DeviceContainer.SystemSyncId);
			var isAccessible = systemRecord != null;
			if (systemRecord != null)
				screen.RefreshDeviceContainer(systemRecord.Id);

			await screen.UpdateAccessibility(dc, isAccessible, ct);
			accessibilityUpdated = true;
		}

		// With no system-bound screens, nothing is refreshed, saved or posted.
		if (!accessibilityUpdated) return;

		Refresh();
		SaveChanges();

		// The event is not awaited, so this method finishes without waiting for subscribers.
		eventBus.Post(new ScreenAccessibilityUpdatedEvent()).RunAndForget();
	}

	/// <summary>
	/// Runs on the main thread and reloads the list from the new session's file.
	/// </summary>
	[Subscribe(EventHandlerType.MainThread)]
	private void OnSessionInitialized(SessionInitiatedEvent @event)
	{
		Initialize();
	}

	[Subscribe]
	private void OnSessionTerminated(SessionTerminatedEvent @event)
	{
		ClearScreens();
	}
	[Subscribe]
	private void OnContractDeletion(ContractDeletionEvent @event)
	{
		var drawingSyncIds = @event.DrawingSyncIds;
		// An empty id set changes nothing and skips the save.
		if (drawingSyncIds.Count == 0)
			return;

		var screens = GetScreensOfType<DrawingViewModel.Parameter>();
		foreach (var screen in screens)
		{
			var systemSyncId = screen.DeviceContainer.SystemSyncId;
			var drawingSyncId = screen.DeviceContainer.DrawingSyncId;
			// A screen needs both a drawing sync id in the deleted set and a system sync id to be
			// flagged.
			if (drawingSyncId.HasValue && drawingSyncIds.Contains(drawingSyncId.Value) && systemSyncId.HasValue)
				MarkInaccessible(systemSyncId.Value, drawingSyncId.Value);
		}

		// Removes the flagged drawing screens and writes the shorter list to disk.
		Refresh();
		SaveChanges();
	}
}
