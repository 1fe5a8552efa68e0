/*
 * Loads one device's title and its maintenance tasks for display, and opens a task's details on
 * request. SetParameter stores the device id and shows any cached title at once, and Initialize
 * then runs RefreshModelAsync through the data action executor, which supplies the DbContext. The
 * refresh loads the device, stores its title in the cache, remembers its sync id, and fills the
 * observable task list. ShowTaskDetailsCommand logs an analytics event carrying that sync id and
 * navigates to the details screen. SetParameter must run before Initialize, or the query looks for
 * device id 0.
 */
using System.Collections.Immutable;
using System.Reactive;
using DynamicData;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using static LordaLin.Imms.Models.EntityTaskListModel;
using LordaLin.Imms.Utilities;
using Model = LordaLin.Imms.Models.EntityTaskListModel.Model;

namespace LordaLin.Imms.ViewModels;

public partial class DeviceMaintenanceTaskListViewModel : ViewModelWithBackStack<DeviceMaintenanceTaskListViewModel.Parameter>, ITitleViewModel
{
    #region Properties

    public bool IsTitleCopyable { get; set; } = true;

    /// <summary>
    /// Views observe this read-only list, which RefreshModelAsync fills.
    /// </summary>
    public IObservableList<Model> Tasks => this.tasks;

    #endregion

    #region Construction

    public DeviceMaintenanceTaskListViewModel(
        IDataActionExecutor dataActionExecutor,
        IViewModelNavigator navigator,
        IAnalyticsManager analyticsManager
    )
        : base(navigator)
    {
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));

        ShowTaskDetailsCommand = ReactiveCommand.CreateFromTask<long>(DoShowTaskDetailsAsync);
    }

    #endregion

    #region Commands

    public ReactiveCommand<long, Unit> ShowTaskDetailsCommand { get; }

    #endregion

    #region ViewModel

    public override Task Initialize(CancellationToken ct = default)
    {
        return dataActionExecutor.Run(RefreshModelAsync, ct);
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        deviceId = parameter.DeviceId;
        // A cached title shows straight away; the database refresh later overwrites it and stores
        // the new value.
        TitleCache.Apply<Data.Entities.Device>(deviceId, cachedTitle => Title = cachedTitle);
    }

    private async Task RefreshModelAsync(DbContext dc, CancellationToken ct = default)
    {
        var device =
            await dc.Set<Data.Entities.Device>()
                .Include(it => it.State)
                .Include(it => it.Asset)
                .Include(it => it.Location)
                .FirstOrDefaultAsync(it => it.Id == deviceId, ct);

        // When no device has this id, Title, deviceSyncId and the task list keep their previous
        // values.
        if (device != null)
        {
            Title = device.DisplayName ?? device.Name;

            TitleCache.Store<Data.Entities.Device>(deviceId, Title);

            // Used only for the analytics event, so it stays null until a device has been loaded.
            deviceSyncId = device.SyncId;

            // Keeps only this device's tasks whose service request has an active, non-disabled
            // contract, a category, a creation date and a state.
            var taskList =
                await dc.Set<Data.Entities.PMTask>()
                    .GetDetails()
                    .Where(
                        it =>
                            it.DeviceId == deviceId
                         && it.Sr!.Contract != null
                         && it.Sr!.Contract!.Status == ContractStatus.Active
                         && !it.Sr!.Contract!.Disabled
                         && it.Sr!.Category != null
                         && it.Sr!.Created.HasValue
                         && it.Sr!.State != null
                    )
                    .OrderBy(it => it.Created)
                    .AsNoTrackingWithIdentityResolution()
                    .ToListAsync(ct);

            // Each task is wrapped with the device loaded above, including its state, asset and
            // location.
            tasks.Set(taskList.Select(it => new Model(it, device, resolveTaskDate: true)));
        }
    }

    private async Task DoShowTaskDetailsAsync(long taskId, CancellationToken ct = default)
    {
        // Id 0 is rejected before anything is logged or navigated.
        if (taskId == 0)
        {
            throw new InvalidOperationException(nameof(taskId));
        }

        await analyticsManager.Add(
            GetType(), "ViewPmTaskDetails", nameof(DoShowTaskDetailsAsync), AnalyticsEventProperties.WithId(deviceSyncId)
        );

        // The current back stack goes with the task id to the details screen.
        await Navigator.Navigate<PmTaskDetailsListViewModel, PmTaskDetailsListViewModel.Parameter>(
            new PmTaskDetailsListViewModel.Parameter { EntityId = taskId, BackStack = ToBackStack() },
            ViewPresenterOptionsProvider.GetOptions(),
            ct
        );
    }

    #endregion

    #region Fields

    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IAnalyticsManager analyticsManager;

    private readonly SourceList<Model> tasks = new();

    private long deviceId;
    private long? deviceSyncId;

    /// <summary>
    /// The source generator turns this field into the Title property with change notification.
    /// </summary>
    [Reactive]
    private string? title;

    #endregion

    #region Parameter

    /// <summary>
    /// Navigation input; SetParameter copies DeviceId into the deviceId field.
    /// </summary>
    public class Parameter : ViewModelBackStackParameter
    {
        public long DeviceId { get; set; }
    }

    #endregion
}
