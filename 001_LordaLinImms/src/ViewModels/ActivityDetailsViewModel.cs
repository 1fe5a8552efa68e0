/*
 * Shows one activity's details full screen and offers two commands: edit the activity or open the
 * object it relates to. SetParameter stores the activity id, and Initialize must run after it,
 * because Initialize loads the model through the data action executor using that id. The view
 * closes itself when the load returns no model or a disabled one. Both commands are built with the
 * same BehaviorSubject, and editing also depends on the model's IsEditable flag. A local update
 * event for this activity reloads the model.
 */
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using TaskExtensions = LordaLin.Imms.Utilities.TaskExtensions;

namespace LordaLin.Imms.ViewModels;

public sealed partial class ActivityDetailsViewModel : BaseDetailsFullScreenViewModel<ActivityDetailsViewModel.Parameter>
{
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IHasUserSession hasUserSession;
    /// <summary>
    /// Set only by SetParameter and read by the load, the edit navigation, the entity query and the
    /// event filter; it stays 0 until SetParameter runs.
    /// </summary>
    private long activityId;

    [Reactive]
    private ActivityDetailsModel model;

    public ReactiveCommand<Unit, Unit> ShowRelatedObjectCommand { get; }
    public ReactiveCommand<Unit, Unit> EditActivityCommand { get; }

    /// <summary>
    /// Starts true and is handed to both commands, so they share one gate.
    /// </summary>
    private readonly BehaviorSubject<bool> canExecuteCommands = new(true);

    public ActivityDetailsViewModel(IViewModelNavigator navigator, IDataActionExecutor dataActionExecutor,
        IHasUserSession hasUserSession, IEventBus eventBus)
        : base(navigator, eventBus)
    {
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));

        // The extra condition tracks Model.IsEditable and is moved to the main thread scheduler,
        // so can-execute changes reach bindings on the UI thread.
        EditActivityCommand = LockableReactiveCommand.CreateFromLockableTask(DoEditActivityAsync, canExecuteCommands,
            this.WhenAnyValue(vm => vm.Model.IsEditable).ObserveOn(RxApp.MainThreadScheduler));

        ShowRelatedObjectCommand =
            LockableReactiveCommand.CreateFromLockableTask(DoShowRelatedObjectAsync, canExecuteCommands);
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        // The base class takes the parameter first; nothing is loaded here, only the id is kept
        // for Initialize.
        activityId = parameter.ActivityId;
    }

    public override Task Initialize(CancellationToken ct = default)
    {
        return RefreshViewModel(ct);
    }

    private Task RefreshViewModel(CancellationToken ct = default)
    {
        // The executor supplies the DataContext that RefreshViewModelAsync queries with.
        return dataActionExecutor.Run(RefreshViewModelAsync, ct);
    }

    private async Task RefreshViewModelAsync(DataContext dc, CancellationToken ct = default)
    {
        ActivityDetailsModel? newModel = await new GetActivityDetailsModelAction(hasUserSession)
            {
                ActivityId = activityId
            }
            .Execute(dc, ct);

        // The model is published before the check, so bindings see a null or disabled result
        // before the view closes.
        Model = newModel;

        // A missing activity (null) and a disabled one are handled the same way: the view closes
        // instead of showing stale data.
        if (Model is null || Model.Disabled)
        {
            await Navigator.Close(this, ct: ct);
        }
    }

    private async Task DoEditActivityAsync(CancellationToken ct = default)
    {
        await EventBus.PostAnalyticsEvent(GetType(),
            "ActivityDetailsDisplayEditActivity", nameof(DoEditActivityAsync),
            AnalyticsEventProperties.WithId(Model.SyncId));

        // On an Android phone the current back stack goes to the update view through ToBackStack;
        // on other devices it starts with an empty stack. The command's task then waits on
        // AwaitInitialization of the navigation result.
        await Navigator
            .Navigate<ActivityUpdateViewModel, ActivityUpdateViewModel.Parameter>(
                new ActivityUpdateViewModel.Parameter
                {
                    ActivityId = activityId,
                    BackStack = AppDeviceIdiom.IsAndroidPhone
                        ? ToBackStack()
                        : ImmutableStack<ViewModelBackStackEntry>.Empty
                },
                ViewPresenterOptionsProvider.GetOptions(
                    duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct).AwaitInitialization();
    }

    private async Task DoShowRelatedObjectAsync(CancellationToken ct = default)
    {
        await EventBus.PostAnalyticsEvent(GetType(),
            "ActivityDetailsDisplayRelatedObject", nameof(DoShowRelatedObjectAsync),
            AnalyticsEventProperties.WithId(Model.SyncId)
                .WithProperty("ActivityRelatedObjectType", Model.RelatedObjectType.ToString()));

        // The entity is loaded again rather than read from Model, because the related ids (SrId,
        // WtId, Task) are taken from the entity. If no row matches, the command ends quietly.
        Activity? activity = await dataActionExecutor.Run(GetActivityAsync, ct);
        if (activity is null)
        {
            return;
        }

        // A service request without SrId or a work ticket without WtId is ignored, like an
        // unknown related type.
        switch (Model.RelatedObjectType)
        {
            // The when guard means a service request without SrId falls through to the empty case
            // further down instead of navigating.
            case ActivityRelatedObjectType.ServiceRequest when activity.SrId.HasValue:
                await Navigator.Navigate<CaseDetailsTabContainerViewModel, CaseDetailsTabContainerViewModel.Parameter>(
                    new CaseDetailsTabContainerViewModel.Parameter
                    {
                        EntityId = activity.SrId.Value,
                        BackStack = ToBackStack()
                    },
                    ViewPresenterOptionsProvider.GetOptions(
                        duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);
                break;

            case ActivityRelatedObjectType.WorkTicket when activity.WtId.HasValue:
                await Navigator
                    .Navigate<WorkTicketDetailsTabContainerViewModel, WorkTicketDetailsTabContainerViewModel.Parameter
                    >(
                        new WorkTicketDetailsTabContainerViewModel.Parameter
                        {
                            EntityId = activity.WtId.Value,
                            BackStack = ToBackStack()
                        },
                        ViewPresenterOptionsProvider.GetOptions(
                            duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);
                break;

            case ActivityRelatedObjectType.DeviceTask:
                // A device task is converted to a TaskModel and its Id is used, while the PM task
                // branch reads activity.Task.Id directly.
                TaskModel deviceTask = activity.Task.ToTaskModel();
                await Navigator
                    .Navigate<DeviceTaskDetailsListViewModel, BaseTaskDetailsListViewModel.Parameter>(
                        new BaseTaskDetailsListViewModel.Parameter
                        {
                            EntityId = deviceTask.Id,
                            BackStack = ToBackStack()
                        },
                        ViewPresenterOptionsProvider.GetOptions(
                            duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);
                break;

            case ActivityRelatedObjectType.PmTask:
                await Navigator
                    .Navigate<PmTaskDetailsListViewModel, BaseTaskDetailsListViewModel.Parameter>(
                        new BaseTaskDetailsListViewModel.Parameter
                        {
                            EntityId = activity.Task.Id,
                            BackStack = ToBackStack()
                        },
                        ViewPresenterOptionsProvider.GetOptions(
                            duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);
                break;

            case ActivityRelatedObjectType.ServiceRequest:
            case ActivityRelatedObjectType.WorkTicket:
            case ActivityRelatedObjectType.Unknown:
                break;

            // Any enum value not listed above throws, so a new related type must get its own case.
            default:
                throw new ArgumentOutOfRangeException(nameof(Model.RelatedObjectType), Model.RelatedObjectType,
                    null);
        }
    }

    private async Task<Activity?> GetActivityAsync(DataContext dc, CancellationToken ct)
    {
        // The three inner joins return the activity only when its ContractId, CategoryId and
        // AssigneeId each match an existing Contract, ActivityCategory and User row; otherwise the
        // result is null. AsNoTrackingWithIdentityResolution leaves the entities untracked, but a
        // row reached by several include paths, such as an Sr through Wt.Sr and Update.Sr, becomes
        // one shared instance.
        var data = await dc.Set<Activity>()
            .Include(it => it.Task)
            .Include(it => it.Sr.State.Logicals)
            .Include(it => it.Wt.Sr.State.Logicals)
            .Include(it => it.Update.Sr.Contract)
            .Include(it => it.Update.CreatedBy)
            .Include(it => it.Update.Sr.State)
            .Include(it => it.Update.Sr.AllUpdates)
            .Include(it => it.BillableLabor.Category)
            .Where(it => it.Id == activityId)
            .Join(inner: dc.Set<Contract>(),
                outerKeySelector: activity => activity.ContractId,
                innerKeySelector: contract => contract.Id,
                resultSelector: (activity, contract) => new { Activity = activity, Contract = contract })
            .Join(inner: dc.Set<ActivityCategory>(),
                outerKeySelector: data => data.Activity.CategoryId,
                innerKeySelector: category => category.Id,
                resultSelector: (data, category) => new { data.Activity, data.Contract, Category = category })
            .Join(inner: dc.Set<User>(),
                outerKeySelector: data => data.Activity.AssigneeId,
                innerKeySelector: assignee => assignee.Id,
                resultSelector: (data, assignee) => new
                {
                    data.Activity,
                    data.Contract,
                    data.Category,
                    Assignee = assignee
                })
            .AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(ct);

        // The joined contract, category and assignee only filter the result; just the activity is
        // returned.
        return data?.Activity;
    }

    [Subscribe(EventHandlerType.MainThread)]
    private void OnUpdatesCreatedEvent(UpdatesCreatedEvent @event)
    {
        // Only local update actions on an Activity with this view's id trigger a reload; updates
        // to other objects are ignored.
        if (@event.UpdateActionData.ContainsActionData(UpdateActionObject.Activity, activityId,
                actionKind: UpdateActionKind.Local))
        {
            // The handler is synchronous, so the reload runs without being awaited, with
            // DisposeToken passed as its cancellation token.
            RefreshViewModel(DisposeToken).RunAndForget();
        }
    }

    public sealed class Parameter : ViewModelBackStackParameter
    {
        /// <summary>
        /// Init-only; SetParameter copies it into activityId.
        /// </summary>
        public long ActivityId { get; init; }
    }
}
