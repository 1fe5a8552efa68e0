/*
 * Shows the recently visited screens, grouped by visit day, and hands the one the user picks to
 * ReturnResult, or null when the window is closed. While the view is active, each change to the
 * manager's screen list rebuilds the groups on the main thread through UpdateData. Clear all asks
 * for confirmation first. It then empties the local list, stops further rebuilds, clears the
 * manager and closes the window.
 */
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using System.Threading;

namespace LordaLin.Imms.ViewModels;

public class RecentScreenListViewModel : BaseScreenListViewModel
{
	private readonly IRecentScreenManager recentScreenManager;
	private readonly IMessagePresenter messagePresenter;

	public static string Title => AppResources.RecentScreens;

	/// <summary>
	/// Set to false after a clear, so change notifications that arrive after ClearAll do not refill
	/// the list before the window closes.
	/// </summary>
	private bool shouldUpdateList = true;
	private readonly SourceList<RecentScreenModel> recentScreens = new();
	public IObservableList<RecentScreenModel> RecentScreens => recentScreens;

	public ReactiveCommand<Unit, Unit> ClearAllCommand { get; }

	public ReactiveCommand<Unit, Unit> CloseCommand { get; }

	public RecentScreenListViewModel(
		IRecentScreenManager recentScreenManager
		, IViewModelNavigator navigator
		, IAnalyticsManager analyticsManager
		, IMessagePresenter messagePresenter
	) : base(navigator, analyticsManager)
	{
		this.recentScreenManager = recentScreenManager ?? throw new ArgumentNullException(nameof(recentScreenManager));
		this.messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));

		ClearAllCommand = ReactiveCommand.CreateFromTask(DoClearAllAsync);
		CloseCommand = ReactiveCommand.Create(CloseWindow);
	}

	protected override void OnActivated(CompositeDisposable disposables)
	{
		base.OnActivated(disposables);

		recentScreenManager.Screens.Connect().ObserveOn(RxApp.MainThreadScheduler)
			.Subscribe(_ => UpdateData())
			.DisposeWith(disposables);
	}

	public void SelectItem(RecentScreenModel section, int positionInSection)
	{
		if (section == null)
			throw new ArgumentNullException(nameof(section));

		// The position must index into the section's Screens. For a section of 3 screens only 0, 1
		// and 2 pass.
		if (positionInSection < 0 || positionInSection >= section.Screens.Count)
			throw new IndexOutOfRangeException(nameof(positionInSection));

		ReturnResult(section.Screens.ElementAt(positionInSection));
	}

	public void SelectItem(BaseScreenParameter screen)
	{
		if (screen == null)
			throw new ArgumentNullException(nameof(screen));

		ReturnResult(screen);
	}

	private void UpdateData()
	{
		if (!shouldUpdateList)
			return;

		// Only accessible screens are kept, and they are grouped by the calendar day of LastVisit.
		// Visits at 09:00 and 18:00 on the same day land in one section.
		recentScreens.Set(recentScreenManager.Screens.Items.Where(it => it.IsAccessible)
			.GroupBy(it => it.LastVisit.Date)
			.Select(it => new RecentScreenModel(it)));
	}

	private void CloseWindow()
	{
		AnalyticsManager.Add(GetType(), "RecentScreenListClose", nameof(CloseWindow)).RunAndForget();

		ReturnResult(null);
	}

	private async Task DoClearAllAsync(CancellationToken ct)
	{
		await AnalyticsManager.Add(GetType(), AnalyticsEvents.RecentScreenListClearAll, nameof(DoClearAllAsync));

		var message = await messagePresenter.Present(
			AppResources.ClearAllRecentScreens,
			true,
			AppResources.Clear,
			AppResources.Cancel,
			null,
			ct);

		// A null message or a false result, such as Cancel, leaves everything as it was.
		if (message == null || !await message.Result)
			return;

		// The local list is emptied and the flag is set before the manager clears, so the
		// UpdateData run started by that change returns at once.
		recentScreens.Clear();
		shouldUpdateList = false;
		recentScreenManager.ClearAll();

		CloseCommand.InvokeCommand();
	}
}
