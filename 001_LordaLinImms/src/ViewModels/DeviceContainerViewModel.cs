/*
 * Base view model for a screen that shows one device: it keeps the device id, loads the device
 * through a data context, sets and caches the title, and refreshes its child view models.
 * Initialize starts a fire-and-forget refresh. RefreshViewModelAsync loads the device, closes the
 * screen if the device is gone or disabled, then refreshes each child in turn. Derived classes
 * must call SetDeviceId before that refresh runs, since the load is keyed on DeviceId.
 */
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public abstract partial class DeviceContainerViewModel<TParameter> : DeviceRefreshableContainerViewModel<TParameter>, ITitleViewModel
  where TParameter : IHasViewModelBackStack
{
  protected ContainerViewModelRefreshHelper RefreshHelper;

  [Reactive]
  private string title;

  protected IEnumerable<IRefreshableViewModel> RefreshableViewModels { get; set; }

  public long DeviceId { get; protected set; }

  protected Device Device { get; private set; }

  public Action SidebarWidthChanged { get; set; }

  protected DeviceContainerViewModel(IDataActionExecutor dataActionExecutor,
    INetworkActionExecutor networkActionExecutor, IServerUpdateQueueService serverUpdateQueueService,
    IViewModelNavigator navigator, INetworkActionMonitor networkActionMonitor, IEventBus eventBus) : base(
    dataActionExecutor, networkActionExecutor, serverUpdateQueueService, navigator, networkActionMonitor, eventBus)
  {
    ShouldDisplayRefreshEntityMenuItem = true;
    RefreshHelper = new ContainerViewModelRefreshHelper(dataActionExecutor);
    IsTitleCopyable = true;
  }

  protected void SetDeviceId(long deviceId)
  {
    DeviceId = deviceId;
    // Shows any cached title at once, so the header is filled before the device load finishes.
    TitleCache.Apply<Device>(deviceId, cachedTitle => Title = cachedTitle);
  }

  protected override void RefreshEntity()
  {
    DataActionExecutor.Run((dc, ct) => RefreshDeviceAsync(dc, DeviceId, ct)).RunAndForget();
  }

  public override async Task Initialize(CancellationToken ct = default)
  {
    await base.Initialize(ct);

    // Perform asynchronous refreshing of UI by launching the refresh operation in its own task runner
    DataActionExecutor.Run(RefreshViewModelAsync, ct).RunAndForget();
  }

  protected virtual async Task RefreshModelAsync(DataContext dc, CancellationToken ct = default)
  {
    ct.ThrowIfCancellationRequested();

    Device = await dc.GetContainerDeviceAsync(DeviceId, ct);
    // Falls back from DisplayName to Name to the N/A resource, which also covers a null Device.
    Title = Device?.DisplayName ?? Device?.Name ?? AppResources.NSlashA;
    // Stores the resolved title so a later SetDeviceId for the same id can show it straight away.
    TitleCache.Store<Device>(DeviceId, Title);
  }

  protected override async Task RefreshViewModelAsync(DataContext dc, CancellationToken ct = default)
  {
    // A zero timeout makes a call that arrives while another refresh holds the semaphore return at
    // once, so that refresh is skipped rather than queued. Release sits in the finally block
    // below, so only a call that got the semaphore releases it.
    if (!await RefreshViewModelSemaphore.WaitAsync(0, ct))
    {
      return;
    }

    try
    {
      await RefreshModelAsync(dc, ct);

      // A missing or disabled device closes this screen and hides the sidebar, and the children
      // are not refreshed.
      if (Device == null || Device.Disabled)
      {
        await Navigator.Close(this, ct: ct);
        EventBus.Post(new DisplaySideBarEvent(false)).RunAndForget();
        return;
      }

      if (RefreshableViewModels == null)
      {
        return;
      }

      // Children refresh one after another on the same data context.
      foreach (var viewModel in RefreshableViewModels)
      {
        await viewModel.RefreshAsync(dc, ct);
      }
    }
    finally
    {
      RefreshViewModelSemaphore.Release();
    }
  }

  /// <summary>
  /// Refreshes only when at least one given case belongs to this device, and the semaphore can
  /// still skip it.
  /// </summary>
  protected Task RefreshIfDeviceHasCases(IEnumerable<long> caseIds, CancellationToken ct = default)
  {
    return DataActionExecutor.Run(async (dc, ct) =>
    {
      if (await dc.DeviceHasCasesAsync(DeviceId, caseIds, ct))
      {
        await RefreshViewModelAsync(dc, ct);
      }
    }, ct);
  }

  protected Task RefreshIfDeviceHasTasks(IEnumerable<long> deviceTaskIds, CancellationToken ct = default)
  {
    return DataActionExecutor.Run(async (dc, ct) =>
    {
      if (await dc.DeviceHasTasksAsync(DeviceId, deviceTaskIds, ct))
      {
        await RefreshViewModelAsync(dc, ct);
      }
    }, ct);
  }

  [Subscribe(EventHandlerType.MainThread)]
  private void OnSidebarWidthUpdatedEvent(SidebarWidthUpdatedEvent sidebarWidthUpdatedEvent)
  {
    // Does nothing when no handler is attached.
    SidebarWidthChanged?.Invoke();
  }
}
