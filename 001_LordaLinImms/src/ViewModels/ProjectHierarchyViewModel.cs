/*
 * Hosts a container that, once its view is created, opens the project list and hands itself to it
 * so the list can read the selected system id and close the container. Initialized completes when
 * the view appears and is cancelled if the object is disposed first. The list receives this view
 * model's back stack only on Android phones; elsewhere it starts with an empty stack.
 */
using System.Reactive;

using Microsoft.Extensions.Logging;

using LordaLin.Imms.Utilities;

using ReactiveUI;

namespace LordaLin.Imms.ViewModels;

public sealed class ProjectHierarchyViewModel : ViewModelWithBackStack<ProjectHierarchyViewModel.Parameter>, IViewModelMarkInitialization
{
	/// <summary>
	/// Continuations run asynchronously, so code awaiting Initialized never resumes inline inside
	/// OnViewAppeared.
	/// </summary>
	private readonly TaskCompletionSource init
		= new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

	public ProjectHierarchyViewModel(IViewModelNavigator navigator)	: base(navigator)
	{
	}

	public Task Initialized
		=> init.Task;

	public long SelectedSystemId 
		{ get; private set; }

	public override void SetParameter(Parameter parameter)
	{
		base.SetParameter(parameter);

		SelectedSystemId = parameter.SelectedSystemId;
	}

	public override void Dispose()
	{
		if (!init.Task.IsCompleted)
		{
			init.TrySetCanceled();
		}

		base.Dispose();
	}

	protected override void OnViewCreated(ViewStateFlags flags)
	{
		base.OnViewCreated(flags);

		// Navigation is started without awaiting, so view creation is not held up by the project
		// list loading.
		NavigateAsync().RunAndForget();
	}

	protected override void OnViewAppeared(ViewStateFlags flags)
	{
		base.OnViewAppeared(flags);

		// TrySetResult lets the view appear again later without throwing; only the first
		// appearance completes the task.
		init.TrySetResult();
	}

	private Task NavigateAsync(CancellationToken ct = default)
		=> Navigator.Navigate<ProjectListViewModel, ProjectListViewModel.Parameter>(new ProjectListViewModel.Parameter
		{
			ProjectHierarchyViewModel = this,
			BackStack = AppDeviceIdiom.IsAndroidPhone
				? ToBackStack()
				: ImmutableStack<ViewModelBackStackEntry>.Empty
		}, ViewPresenterOptionsProvider.GetOptions(), ct);

	/// <summary>
	/// With no back entry left, the whole container is closed; otherwise only one step back is
	/// taken.
	/// </summary>
	public Task CloseWindow()
	{
		if (!CanGoBack)
		{
			return Navigator.Close(this, ct: default);
		}

		GoBackCommand.InvokeCommand(Unit.Default);

		return Task.CompletedTask;
	}

	public sealed class Parameter : ViewModelBackStackParameter
	{
		public long SelectedSystemId
			{ get; init; }
	}
}
