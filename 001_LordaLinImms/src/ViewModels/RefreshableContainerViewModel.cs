/*
 * A base for full-screen detail view models that reload their data once a sync ends. Both a
 * finished sync and a failed or cancelled one run the subclass's RefreshViewModelAsync through the
 * data action executor with the dispose token, without awaiting it. RefreshEntityCommand calls the
 * subclass's RefreshEntity directly.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using System.Threading;

namespace LordaLin.Imms.ViewModels;

public abstract partial class RefreshableContainerViewModel<TParameter> : BaseDetailsFullScreenViewModel<TParameter>, IRefreshableContainerViewModel
	where TParameter : IHasViewModelBackStack

{
	protected readonly IDataActionExecutor DataActionExecutor;

	[Reactive]
	private bool shouldDisplayRefreshEntityMenuItem;

	public ReactiveCommand<Unit, Unit> RefreshEntityCommand { get; }

	/// <summary>
	/// Starts with one free slot and allows at most one, so subclasses can use it to let only one
	/// refresh run at a time.
	/// </summary>
	protected readonly SemaphoreSlim RefreshViewModelSemaphore = new(1, 1);

	protected RefreshableContainerViewModel(IDataActionExecutor dataActionExecutor, IViewModelNavigator navigator, IEventBus eventBus)
		: base(navigator, eventBus)
	{
		DataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));

		RefreshEntityCommand = ReactiveCommand.Create(RefreshEntity);
	}

	[Subscribe(Utilities.EventHandlerType.Default)]
	private void OnDataSynchronized(DataSynchronizedEvent @event)
	{
		DataActionExecutor.Run(RefreshViewModelAsync, DisposeToken).RunAndForget();
	}

	/// <summary>
	/// A sync that fails or is cancelled also triggers a reload, the same way a successful one
	/// does.
	/// </summary>
	[Subscribe(Utilities.EventHandlerType.Default)]
	private void OnDataSyncFailedOrCancelled(DataSyncFailedOrCancelledEvent @event)
	{
		DataActionExecutor.Run(RefreshViewModelAsync, DisposeToken).RunAndForget();
	}

	protected abstract void RefreshEntity();
	protected abstract Task RefreshViewModelAsync(DataContext dc, CancellationToken ct = default);
}
