/*
 * Base for a form task's details list. It is opened with a Parameter naming the entity, the form
 * task and the parent form task details view model. SetParameter stores these values, Initialize
 * and RefreshAsync load the model through the subclass's InitializeModelAsync, and the subclass
 * supplies the open and reset actions. Reset is enabled while CanResetFormTask is true, which it
 * is at first. Close dismisses the parent details view model, and on Android phones closes this
 * one first.
 */
using System.Reactive;
using System.Reactive.Linq;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public abstract partial class BaseFormTaskDetailsListViewModel : ViewModelWithBackStack<BaseFormTaskDetailsListViewModel.Parameter>, IRefreshableViewModel
{
	protected readonly IDataActionExecutor DataActionExecutor;
	protected readonly IFormManager FormManager;
	protected readonly IFormActionManager FormActionManager;
	/// <summary>
	/// Set only from the parameter; Close requires it to be non-null.
	/// </summary>
	private BaseFormTaskDetailsViewModel? baseFormTaskDetailsViewModel;

	/// <summary>
	/// Both ids are set only by SetParameter, so it must run before anything reads them.
	/// </summary>
	protected long EntityId { get; private set; }
	protected long FormTaskId { get; private set; }

	[Reactive]
	private FormTaskDetailsModel model;

	[Reactive]
	private bool canResetFormTask = true;

	public ReactiveCommand<Unit, Unit> OpenFormCommand { get; }
	public ReactiveCommand<Unit, Unit> ResetCommand { get; }
	public ReactiveCommand<Unit, Unit> CloseCommand { get; }

	protected BaseFormTaskDetailsListViewModel(IDataActionExecutor dataActionExecutor, IFormManager formManager, IFormActionManager formActionManager, IViewModelNavigator navigator)
		: base(navigator)
	{
		DataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
		FormManager = formManager ?? throw new ArgumentNullException(nameof(formManager));
		FormActionManager = formActionManager ?? throw new ArgumentNullException(nameof(formActionManager));

		OpenFormCommand = LockableReactiveCommand.CreateFromTask(DoOpenFormAsync);
		// Changes to CanResetFormTask reach the command on the main thread scheduler.
		ResetCommand = LockableReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoResetAsync), this.WhenAnyValue(vm => vm.CanResetFormTask).ObserveOn(RxApp.MainThreadScheduler));
		// Close is a plain ReactiveCommand, not a lockable one, and has no can-execute condition.
		CloseCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(Close));
	}

	public override void SetParameter(Parameter parameter)
	{
		base.SetParameter(parameter);

		EntityId = parameter.EntityId;
		FormTaskId = parameter.FormTaskId;
		baseFormTaskDetailsViewModel = parameter.BaseFormTaskDetailsViewModel;
	}

	public override Task Initialize(CancellationToken ct = default)
	{
		return DataActionExecutor.Run(InitializeModelAsync, ct);
	}

	public Task RefreshAsync(DataContext dc, CancellationToken ct = default)
	{
		return InitializeModelAsync(dc, ct);
	}

	protected abstract Task InitializeModelAsync(DataContext dc, CancellationToken ct);

	protected abstract Task DoOpenFormAsync(CancellationToken ct = default);

	protected abstract Task DoResetAsync(CancellationToken ct = default);

	public sealed class Parameter : ViewModelBackStackParameter
	{
		public long EntityId { get; set; }
		public long FormTaskId { get; set; }
		public BaseFormTaskDetailsViewModel? BaseFormTaskDetailsViewModel { get; set; }
	}

	public override async Task Close(CancellationToken ct = default)
	{
		// Only on Android phones is this view model closed on its own before the parent; elsewhere
		// only the parent is closed.
		if (AppDeviceIdiom.IsAndroidPhone)
			await Navigator.Close(this, ct: ct);

		await Navigator.Close(baseFormTaskDetailsViewModel!, ct: ct);
	}
}
