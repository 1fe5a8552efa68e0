/*
 * View model for a list of bulk actions on devices. It gets its model and the parent bulk-action
 * view model through SetParameter, so that call must come before any command runs. Each command
 * first logs an analytics event. The task-template, transition and update commands then record the
 * choice on the model and ask the parent view model to show any exceptions. Show-entities
 * navigates to an entity list, and close shuts this view (Android phone only) and then the parent
 * window.
 */
namespace LordaLin.Imms.ViewModels;

using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Reactive;

public sealed partial class DeviceBulkActionListViewModel : ViewModelWithBackStack<DeviceBulkActionListViewModel.Parameter>
{
	private readonly IAnalyticsManager analyticsManager;
	/// <summary>
	/// Set only by SetParameter; the perform and close commands call into it, so they fail while it
	/// is unset.
	/// </summary>
	private BulkActionViewModel bulkActionViewModel;
	[Reactive] private DeviceBulkActionModel model;

	public ReactiveCommand<Unit, Unit> ShowEntitiesCommand { get; }
	public ReactiveCommand<long, Unit> PerformTaskTemplateCommand { get; }
	public ReactiveCommand<string, Unit> PerformTransitionCommand { get; }
	public ReactiveCommand<Unit, Unit> PerformUpdateCommand { get; }
	public ReactiveCommand<Unit, Unit> CloseCommand { get; }

	public DeviceBulkActionListViewModel(IViewModelNavigator navigator, IAnalyticsManager analyticsManager): base(navigator)
	{
		this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));

		ShowEntitiesCommand = ReactiveCommand.CreateFromTask(DoShowEntitiesAsync);
		PerformTaskTemplateCommand = ReactiveCommand.CreateFromTask<long>(DoPerformTaskTemplateAsync);
		PerformTransitionCommand = ReactiveCommand.CreateFromTask<string>(DoPerformTransitionAsync);
		PerformUpdateCommand = ReactiveCommand.CreateFromTask(DoPerformUpdateAsync);
		// Close goes through FuncDecorator.SynchronizedTaskNoWait instead of being passed straight
		// to the command like the other four.
		CloseCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoCloseWindowAsync));
	}

	public override void SetParameter(Parameter parameter)
	{
		base.SetParameter(parameter);
		// Both fields are set from the same parameter object, so the model and the parent view
		// model always come from one caller.
		bulkActionViewModel = parameter.BulkActionViewModel;
		Model = parameter.Model;
	}
	
	private async Task DoShowEntitiesAsync(CancellationToken ct = default)
	{
		await analyticsManager.Add(GetType(), "DeviceBulkActionListViewShowEntities");

		// Allow lets a new entity view open even when one already exists.
		var navigationOptions = ViewPresenterOptionsProvider.GetOptions(
			"NavigationProxy",
			null,
			DuplicateViewModelPolicy.Allow);

		await Navigator.Navigate<BulkActionEntityViewModel, BulkActionEntityViewModel.Parameter>(new BulkActionEntityViewModel.Parameter
		{
			EntityModels = Model.EntityModels,
			BackStack = ToBackStack()
		}, navigationOptions, ct);
	}

	private async Task DoPerformTaskTemplateAsync(long id, CancellationToken ct = default)
	{
		await analyticsManager.Add(GetType(), "DeviceBulkActionListViewPerformTaskTemplate");

		Model.TaskTemplateSelected(id);

		// The choice is recorded on the model before ShowExceptionsIfNeeded runs, so that method
		// works on the updated state.
		await bulkActionViewModel.ShowExceptionsIfNeeded(this, AppResources.TaskUpdates, AppResources.ReviewTheBelowTasks, ct);
	}

	private async Task DoPerformTransitionAsync(string name, CancellationToken ct = default)
	{
		await analyticsManager.Add(GetType(), "DeviceBulkActionListViewPerformTransition", nameof(DoPerformTransitionAsync), AnalyticsEventProperties.WithProperty("SelectedTransitionName", name));

		Model.TransitionNameSelected(name);

		await bulkActionViewModel.ShowExceptionsIfNeeded(this, AppResources.StatusUpdates, AppResources.ReviewTheBelowDevices, ct);
	}
	
	private async Task DoPerformUpdateAsync(CancellationToken ct = default)
	{
		await analyticsManager.Add(GetType(), "DeviceBulkActionListViewPerformUpdate");

		Model.UpdateSelected();

		// Unlike the other two perform commands, no secondary text is given here; null is passed
		// instead.
		await bulkActionViewModel.ShowExceptionsIfNeeded(this, AppResources.Updates, null, ct);
	}

	private async Task DoCloseWindowAsync(CancellationToken ct = default)
	{
		await analyticsManager.Add(GetType(), "DeviceBulkActionListViewClose");

		// On Android phones this view is first closed through the navigator. On other idioms only
		// the parent window is closed.
		if (AppDeviceIdiom.IsAndroidPhone)
		{
			await Navigator.Close(this, ct: ct);
		}

		await bulkActionViewModel.CloseWindow(ct);
	}

	public sealed class Parameter : ViewModelBackStackParameter
	{
		public DeviceBulkActionModel Model { get; init; }
		public BulkActionViewModel BulkActionViewModel { get; init; }
	}
}
