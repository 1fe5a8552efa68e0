/*
 * Shows the systems a user can choose from. Initialize loads the top-level synchronized systems
 * for the session's contract sync ids through the data executor, puts an all-systems entry first,
 * and flags the selected system. The hierarchy view model taken from the parameter supplies that
 * selected id and is closed after a click, so SetParameter must run before Initialize or any
 * click. A click marks the item, posts a display event for the chosen system, then closes either
 * this list on Android phones or the hierarchy container elsewhere.
 */
using System.Reactive;

using DynamicData;

using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

using Microsoft.EntityFrameworkCore;

using ReactiveUI;

namespace LordaLin.Imms.ViewModels;

public class ProjectListViewModel
	: ViewModelWithBackStack<ProjectListViewModel.Parameter>
{
	private readonly IDataActionExecutor dataActionExecutor;
	private readonly IHasUserSession hasUserSession;
	private readonly IEventBus eventBus;
	private ProjectHierarchyViewModel? projectHierarchyViewModel;

	public ProjectListViewModel(
		IDataActionExecutor dataActionExecutor,
		IViewModelNavigator navigator,
		IHasUserSession hasUserSession,
		IEventBus eventBus
	) : base(navigator)
	{
		this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
		this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
		this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));

		CloseCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(Close));
		ProjectClickCommand = ReactiveCommand.Create<SynchronizedProjectsListModel>(OnProjectClick);
	}

	public IObservableList<SynchronizedProjectsListModel> ListItems { get { return listItems; } }

	public static string Title { get { return AppResources.Systems; } }

	public ReactiveCommand<SynchronizedProjectsListModel, Unit> ProjectClickCommand { get; }
	public ReactiveCommand<Unit, Unit> CloseCommand { get; }

	/// <summary>
	/// Backing store for ListItems; Set replaces its whole contents in one change.
	/// </summary>
	private readonly SourceList<SynchronizedProjectsListModel> listItems = new SourceList<SynchronizedProjectsListModel>();

	private void OnProjectClick(SynchronizedProjectsListModel listModel)
	{
		listModel.IsSelected = true;

		// The event post and the close that follows are both fire-and-forget, so closing does not
		// wait for event handlers.
		eventBus.Post(new DeviceContainerDisplayEvent(new DeviceContainer(
			listModel.Id, listModel.SyncId, listModel.Name, false), GetType()))
			.RunAndForget();

		if (AppDeviceIdiom.IsAndroidPhone)
		{
			Close().RunAndForget();
		}
		else
		{
			Navigator.Close(projectHierarchyViewModel!).RunAndForget();
		}
	}

	public override void SetParameter(Parameter parameter)
	{
		base.SetParameter(parameter);

		// Initialize, Close on phones and clicks on non-Android-phone devices all dereference this
		// field, so the parameter must carry the hierarchy view model.
		projectHierarchyViewModel = parameter?.ProjectHierarchyViewModel!;
	}

	public override Task Initialize(CancellationToken ct = default)
		=> dataActionExecutor.Run(InitializeModelAsync, ct);

	public override async Task Close(CancellationToken ct = default)
	{
		await base.Close(ct);

		// On phones, closing the list also asks the container to step back or close through
		// CloseWindow.
		if (AppDeviceIdiom.IsPhone && projectHierarchyViewModel is not null)
		{
			await projectHierarchyViewModel.CloseWindow();
		}
	}

	private async Task InitializeModelAsync(DataContext dc, CancellationToken ct = default)
	{
		var user = await UserQueries.GetUserAsync(dc, hasUserSession, ct);

		// Without a user the list keeps its previous contents, not even gaining the all-systems
		// entry.
		if (user is null)
		{
			return;
		}

		// A null query result falls back to an empty list, so the all-systems entry still appears
		// alone.
		var models = await GetSynchronizedTopLevelSystemListItemsAsync(dc, hasUserSession.GetDataLoaderTypeContractSyncIds(), ct) ?? new List<SynchronizedProjectsListModel>();
		// The all-systems entry is flagged when SelectedSystemId is 0; with SelectedSystemId 42 it
		// stays unflagged and the system whose Id is 42 is flagged instead.
		models.Insert(0, SynchronizedProjectsListModel.CreateAllSystemsItem(projectHierarchyViewModel!.SelectedSystemId == 0L));

		listItems.Set(models);
	}

	private async Task<IList<SynchronizedProjectsListModel>?> GetSynchronizedTopLevelSystemListItemsAsync(
		DbContext dc,
		ICollection<long> contractSyncIds,
		CancellationToken ct = default)
	{
		// Cancellation is checked before the query is built, as well as during ToListAsync.
		ct.ThrowIfCancellationRequested();

		return await (
			from d in dc.GetSynchronizedTopLevelSystemsForContractSyncIds(contractSyncIds)
			select new SynchronizedProjectsListModel()
			{
				Id = d.Id,
				SyncId = d.SyncId,
				Name = d.ResolveName,
				ShowDataLoadingBanner = false,
				IsSelected = d.Id == projectHierarchyViewModel!.SelectedSystemId
			}

		).ToListAsync(ct);
	}

	public sealed class Parameter : ViewModelBackStackParameter
	{
		public ProjectHierarchyViewModel ProjectHierarchyViewModel
			{ get; init; }
	}
}
