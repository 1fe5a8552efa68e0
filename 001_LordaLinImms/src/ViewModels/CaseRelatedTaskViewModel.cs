/*
 * Loads the case whose Id matches CaseId and the task it was created from, and exposes the result
 * as Model and HasRelatedTask. RefreshAsync drives the load: it reads the SR row with its
 * CreatedFromField, then looks up CreatedFromTaskId among DeviceTask rows first and PMTask rows
 * second. A task model is kept only when HasFullRecordData holds. ShowTaskCommand can run only
 * while Model.TaskModel is non-null; when run, it checks again which task set holds the id, logs
 * an analytics event and opens the matching details page with the shared BackStack. CaseId must be
 * set before RefreshAsync is called.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using ReactiveUI.SourceGenerators;
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;

namespace LordaLin.Imms.ViewModels;

public sealed partial class CaseRelatedTaskViewModel : ViewModel, IRefreshableViewModel, IDataLoadTimeoutViewModel
{
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IViewModelNavigator navigator;
    private readonly IAnalyticsManager analyticsManager;

    public IImmutableStack<ViewModelBackStackEntry>? BackStack { get; set; }

    public long CaseId { get; set; }

    public static string LoadingText => AppResources.LoadingColonRelatedTasks;

    [Reactive]
    private bool dataLoadTimedOut;

    [Reactive]
    private CaseRelatedTaskModel? model;

    [Reactive]
    private bool hasRelatedTask;

    public ReactiveCommand<Unit, Unit> ShowTaskCommand { get; }

    public CaseRelatedTaskViewModel(
        IDataActionExecutor dataActionExecutor,
        IViewModelNavigator navigator,
        IAnalyticsManager analyticsManager)
    {
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));

        // The can-execute stream is observed on the main-thread scheduler, so command state
        // changes reach the UI thread even when Model is set from a background load.
        ShowTaskCommand = LockableReactiveCommand.CreateFromTask(
            DoShowTaskAsync,
            this.WhenAnyValue<CaseRelatedTaskViewModel, bool, TaskModel>(vm => vm.Model.TaskModel, taskModel => taskModel is not null).ObserveOn(RxApp.MainThreadScheduler));
    }

    public Task RefreshAsync(DataContext dc, CancellationToken ct = default) =>
        GetRelatedTaskAsync(dc, ct);

    /// <summary>
    /// Entities are not tracked, but rows that appear more than once in the result share one
    /// instance; the result is null when no row has CaseId.
    /// </summary>
    private Task<SR?> GetCaseAsync(DbContext dc, CancellationToken ct) =>
        dc.Set<SR>()
            .AsNoTrackingWithIdentityResolution()
            .Include(it => it.CreatedFromField)
            .FirstOrDefaultAsync(it => it.Id == CaseId, ct);

    private async Task GetRelatedTaskAsync(DbContext dc, CancellationToken ct)
    {
        // Cancellation is checked before the first query starts.
        ct.ThrowIfCancellationRequested();

        var @case = await GetCaseAsync(dc, ct);
        // Both properties are cleared when the case is gone, so a task loaded for an earlier
        // CaseId is not left on display.
        if (@case is null)
        {
            Model = null;
            HasRelatedTask = false;
            return;
        }

        var relatedTask = await GetDisplayableRelatedTaskAsync(dc, @case.CreatedFromTaskId, ct);

        // TaskModel stays null when no task was found or its record data is incomplete;
        // FormFieldName is null when the case has no CreatedFromField.
        Model = new CaseRelatedTaskModel
        {
            SyncId = @case.SyncId,
            TaskModel = relatedTask is not null && relatedTask.HasFullRecordData() ? relatedTask.ToTaskModel() : null,
            FormFieldName = @case.CreatedFromField?.Name
        };

        // This repeats the command's can-execute condition as a plain bool the view can bind to.
        HasRelatedTask = Model?.TaskModel is not null;
    }

    /// <summary>
    /// Runs a single untracked query for the task with this id, loading the listed related entities
    /// along with it, and returns null when no row of TTask matches.
    /// </summary>
    private static Task<TTask?> GetRelatedTaskAsync<TTask>(DbContext dc, long taskId, CancellationToken ct) where TTask : Data.Entities.Task =>
        dc.Set<TTask>()
            .Where(it => it.Id == taskId)
            .Include(it => it.CompletedBy)
            .Include(it => it.Form.Current)
            .Include(it => it.FormData.Revision)
            .Include(it => it.TaskTemplate.EavIncludes)
            .AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(ct);

    /// <summary>
    /// A null id returns null without a query. Otherwise the PMTask set is queried only when no
    /// DeviceTask has the id, so a DeviceTask match wins over a PMTask match.
    /// </summary>
    private static async Task<Data.Entities.Task?> GetDisplayableRelatedTaskAsync(DbContext dc, long? taskId, CancellationToken ct)
    {
        if (!taskId.HasValue)
        {
            return null;
        }

        var deviceTask = await GetRelatedTaskAsync<DeviceTask>(dc, taskId.Value, ct);
        if (deviceTask is not null)
        {
            return deviceTask;
        }

        return await GetRelatedTaskAsync<PMTask>(dc, taskId.Value, ct);
    }

    /// <summary>
    /// The task id is checked again against each set inside the executor's context, so the page
    /// opened is the one for the set that holds the row at that moment.
    /// </summary>
    private async Task DoShowTaskAsync(CancellationToken ct = default) =>
        await dataActionExecutor.Run(async (dc, ct) =>
        {
            var deviceTaskId = await dc.Set<DeviceTask>()
                .Where(it => it.Id == Model.TaskModel.Id)
                .Select(it => it.Id)
                .FirstOrDefaultAsync(ct);

            // Selecting a long with FirstOrDefaultAsync yields 0 when no row matches, so 0 here
            // means the id is not a device task.
            if (deviceTaskId != 0)
            {
                await analyticsManager.Add(
                    GetType(),
                    "ViewDeviceTaskDetails",
                    nameof(DoShowTaskAsync),
                    AnalyticsEventProperties
                        .WithId(Model.SyncId, nameof(Model.SyncId))
                        .WithProperty(nameof(Model.TaskModel), Model.TaskModel?.Name));

                await navigator.Navigate<DeviceTaskDetailsListViewModel, BaseTaskDetailsListViewModel.Parameter>(
                    new BaseTaskDetailsListViewModel.Parameter
                    {
                        EntityId = deviceTaskId,
                        BackStack = BackStack
                    },
                    ViewPresenterOptionsProvider.GetOptions(null, null, Views.DuplicateViewModelPolicy.Allow),
                    ct);

                // Returning here keeps a device task from also being looked up and opened as a PM
                // task.
                return;
            }

            var pmTaskId = await dc.Set<PMTask>()
                .Where(it => it.Id == Model.TaskModel.Id)
                .Select(it => it.Id)
                .FirstOrDefaultAsync(ct);

            // When neither set holds the id, nothing is logged and no page is opened.
            if (pmTaskId != 0)
            {
                await analyticsManager.Add(
                    GetType(),
                    "ViewPmTaskDetails",
                    nameof(DoShowTaskAsync),
                    AnalyticsEventProperties
                        .WithId(Model.SyncId, nameof(Model.SyncId))
                        .WithProperty(nameof(Model.TaskModel), Model.TaskModel?.Name));

                await navigator.Navigate<PmTaskDetailsListViewModel, BaseTaskDetailsListViewModel.Parameter>(
                    new BaseTaskDetailsListViewModel.Parameter
                    {
                        EntityId = pmTaskId,
                        BackStack = BackStack
                    },
                    ViewPresenterOptionsProvider.GetOptions(null, null, Views.DuplicateViewModelPolicy.Allow),
                    ct);
            }
        }, ct);
}
