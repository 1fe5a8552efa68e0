/*
 * A form view model that relays user actions on a task update to a TaskUpdateViewModel supplied
 * through the navigation parameter, recording an analytics event before each action. SetParameter
 * stores the TaskUpdateModel and that view model, and every handler dereferences them without
 * checks, so it must run before any command executes. Add, edit, status-reason, save and close
 * actions are awaited calls into the shared TaskUpdateViewModel, while the delete actions change
 * the model directly: they clear a field, or mark an item Disabled and pass it back to the model.
 * The task-based commands receive canExecuteCommands as their can-execute source; the synchronous
 * delete commands do not.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels
{
    public sealed partial class TaskUpdateFormViewModel : ViewModelWithBackStack<TaskUpdateFormViewModel.Parameter>
    {
        /// <summary>
        /// Used for the analytics posts in the activity and resource usage handlers; the other
        /// handlers log through analyticsManager instead.
        /// </summary>
        readonly IEventBus eventBus;
        readonly IAnalyticsManager analyticsManager;
        /// <summary>
        /// Assigned only in SetParameter; until then this is null, and any handler that forwards to
        /// it would throw.
        /// </summary>
        TaskUpdateViewModel taskUpdateViewModel = null!;

        /// <summary>
        /// The ReactiveUI source generator turns this field into a public Model property that
        /// raises change notifications, so bindings follow the replacement made in SetParameter.
        /// </summary>
        [Reactive]
        TaskUpdateModel model = null!;
        public ReactiveCommand<Unit, Unit> DeleteEffectiveTimeCommand { get; }
        public ReactiveCommand<Unit, Unit> ShowStatusReasonsCommand { get; }
        public ReactiveCommand<Unit, Unit> DeleteStatusReasonCommand { get; }
        public ReactiveCommand<Unit, Unit> AddActivityCommand { get; }
        public ReactiveCommand<string, Unit> EditActivityCommand { get; }
        public ReactiveCommand<string, Unit> DeleteActivityCommand { get; }

        /// <summary>
        /// The bool argument is passed through unchanged as isMaterialUsage to
        /// ShowResourceUsageAddFormAsync.
        /// </summary>
        public ReactiveCommand<bool, Unit> AddResourceUsageCommand { get; }
        public ReactiveCommand<string, Unit> EditResourceUsageCommand { get; }
        public ReactiveCommand<string, Unit> DeleteResourceUsageCommand { get; }
        public ReactiveCommand<Unit, Unit> CloseCommand { get; }
        public ReactiveCommand<Unit, Unit> SaveCommand { get; }

        /// <summary>
        /// Starts at true and is passed to every task-based command as its can-execute source;
        /// nothing in this class pushes a new value.
        /// </summary>
        readonly BehaviorSubject<bool> canExecuteCommands = new BehaviorSubject<bool>(true);

        public TaskUpdateFormViewModel(IViewModelNavigator navigator, IAnalyticsManager analyticsManager, IEventBus eventBus) :
            base(navigator)
        {
            // Both dependencies are required; a null argument fails at construction rather than
            // later inside a command.
            this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
            this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));

            ShowStatusReasonsCommand = LockableReactiveCommand.CreateFromLockableTask(ShowStatusReasonSelectionAsync, canExecuteCommands);
            DeleteStatusReasonCommand = ReactiveCommand.Create(DoDeleteStatusReason);
            DeleteEffectiveTimeCommand = ReactiveCommand.Create(DoDeleteEffectiveTime);
            AddActivityCommand = LockableReactiveCommand.CreateFromLockableTask(AddActivityAsync, canExecuteCommands);
            EditActivityCommand = LockableReactiveCommand.CreateFromLockableTask<string>(EditActivityAsync, canExecuteCommands);
            DeleteActivityCommand = ReactiveCommand.Create<string>(DeleteActivity);
            AddResourceUsageCommand = LockableReactiveCommand.CreateFromLockableTask<bool>(AddResourceUsageAsync, canExecuteCommands);
            EditResourceUsageCommand = LockableReactiveCommand.CreateFromTask<string>(EditResourceUsageAsync, canExecuteCommands);
            DeleteResourceUsageCommand = ReactiveCommand.Create<string>(DeleteResourceUsage);
            CloseCommand = LockableReactiveCommand.CreateFromLockableTask(CloseAsync, canExecuteCommands);
            SaveCommand = LockableReactiveCommand.CreateFromLockableTask(SaveAsync, canExecuteCommands);
        }

        /// <summary>
        /// Calls the base first, then replaces Model, which notifies bindings, and the view model
        /// that every forwarding handler relies on.
        /// </summary>
        public override void SetParameter(Parameter parameter)
        {
            base.SetParameter(parameter);
            Model = parameter.TaskUpdateModel;
            taskUpdateViewModel = parameter.TaskUpdateViewModel;
        }

        async Task ShowStatusReasonSelectionAsync(CancellationToken ct = default)
        {
            await analyticsManager.Add(GetType(),
                "TaskUpdateFormViewShowStatusReasons", nameof(ShowStatusReasonSelectionAsync),
                AnalyticsEventProperties.WithId(Model.TaskModel?.TaskSyncId, "TaskSyncId"));

            await taskUpdateViewModel.ShowStatusReasonSelectionAsync(ct);
        }

        /// <summary>
        /// Synchronous: the analytics call runs fire-and-forget, so the status reason is cleared at
        /// once without waiting for logging to finish.
        /// </summary>
        void DoDeleteStatusReason()
        {
            analyticsManager.Add(GetType(),
                "TaskUpdateFormViewDeleteStatusReasons", nameof(DoDeleteStatusReason),
                AnalyticsEventProperties.WithId(Model.TaskModel?.TaskSyncId, "TaskSyncId")).RunAndForget();
            Model.StatusReason = null;
        }

        void DoDeleteEffectiveTime()
        {
            analyticsManager.Add(GetType(),
                "TaskUpdateFormViewDeleteEffectiveTime", nameof(DoDeleteEffectiveTime),
                AnalyticsEventProperties.WithId(Model.TaskModel?.TaskSyncId, "TaskSyncId")).RunAndForget();

            // Setting null removes the effective time from the model; no confirmation or check is
            // made here.
            Model.EffectiveTime = null;
        }

        async Task AddActivityAsync(CancellationToken ct)
        {
            await eventBus.PostAnalyticsEvent(GetType(),
                "TaskUpdateFormViewAddActivity", nameof(AddActivityAsync),
                AnalyticsEventProperties.WithId(Model.TaskModel?.TaskSyncId, "TaskSyncId"));

            await taskUpdateViewModel.AddActivityAsync(ct);
        }

        async Task EditActivityAsync(string uuid, CancellationToken ct)
        {
            await eventBus.PostAnalyticsEvent(GetType(),
                "TaskUpdateFormViewEditActivity", nameof(EditActivityAsync),
                AnalyticsEventProperties.WithId(Model.TaskModel?.TaskSyncId, "TaskSyncId"));
            await taskUpdateViewModel.EditActivityAsync(uuid, ct);
        }

        /// <summary>
        /// Marks one activity as deleted rather than removing it. The lookup takes the first
        /// activity whose Uuid equals the argument; if there is none, or Model is null, the method
        /// returns before logging anything. For example, an unknown uuid produces no event and no
        /// model change.
        /// </summary>
        void DeleteActivity(string uuid)
        {
            var activityModel = Model?.ActivityUpdateModels.FirstOrDefault(it => it.Uuid == uuid);
            if (activityModel == null)
                return;
            eventBus.PostAnalyticsEvent(GetType(), "TaskUpdateFormViewDeleteActivity", nameof(DeleteActivity),
                AnalyticsEventProperties.WithId(Model.TaskModel?.TaskSyncId, "SyncId")
                    .WithProperty("Uuid", activityModel.Uuid)).RunAndForget();
            // The activity remains in the collection with Disabled set, and UpdateActivity hands
            // the changed item back to the model.
            activityModel.Disabled = true;
            Model?.UpdateActivity(activityModel);
        }

        async Task AddResourceUsageAsync(bool isMaterialUsage, CancellationToken ct)
        {
            await eventBus.PostAnalyticsEvent(GetType(),
                "TaskUpdateFormViewAddResourceUsage", nameof(AddResourceUsageAsync),
                AnalyticsEventProperties.WithId(Model.TaskModel?.TaskSyncId, "TaskSyncId"));
            await taskUpdateViewModel.ShowResourceUsageAddFormAsync(Model, isMaterialUsage, ct);
        }

        async Task EditResourceUsageAsync(string uuid, CancellationToken ct)
        {
            await eventBus.PostAnalyticsEvent(GetType(),
                "TaskUpdateFormViewEditResourceUsage", nameof(EditResourceUsageAsync),
                AnalyticsEventProperties.WithId(Model.TaskModel?.TaskSyncId, "TaskSyncId"));
            await taskUpdateViewModel.ShowResourceUsageEditFormAsync(Model, uuid, ct);
        }

        /// <summary>
        /// Unlike DeleteActivity, this posts its analytics event before the lookup, so an event is
        /// recorded even when the uuid matches nothing.
        /// </summary>
        void DeleteResourceUsage(string uuid)
        {
            eventBus.PostAnalyticsEvent(GetType(),
                "TaskUpdateFormViewDeleteResourceUsage", nameof(DeleteResourceUsage),
                AnalyticsEventProperties.WithId(Model.TaskModel?.TaskSyncId, "TaskSyncId")).RunAndForget();
            // A null Model or a null ResourceUsageUpdateModels collection yields null here, and
            // the method returns without changing anything.
            var resourceUsageModel = Model?.ResourceUsageUpdateModels?.FirstOrDefault(it => it.Uuid == uuid);
            if (resourceUsageModel == null)
                return;
            // Soft delete as with activities: the item is flagged Disabled and passed to
            // UpdateResourceUsage rather than removed.
            resourceUsageModel.Disabled = true;
            Model?.UpdateResourceUsage(resourceUsageModel);
        }

        async Task CloseAsync(CancellationToken ct = default)
        {
            await analyticsManager.Add(GetType(), 
                "CloseTaskUpdate", nameof(CloseAsync), 
                AnalyticsEventProperties.WithId(Model.TaskModel?.TaskSyncId, "TaskSyncId"));

            // Closing is decided by CloseIfNotDirty. The callback closes this view through the
            // navigator only on an Android phone, and that close call is not awaited.
            await taskUpdateViewModel.CloseIfNotDirty(() =>
                {
                    if (AppDeviceIdiom.IsAndroidPhone)
                        Navigator.Close(this, null, ct).RunAndForget();
                }, false, 
                ct);
        }

        async Task SaveAsync(CancellationToken ct = default)
        {
            await analyticsManager.Add(GetType(),
                "SaveTaskUpdate", nameof(SaveAsync),
                AnalyticsEventProperties.WithId(Model.TaskModel?.TaskSyncId, "TaskSyncId"));

            // Saving is wholly delegated; this form holds no save logic of its own beyond the
            // analytics record.
            await taskUpdateViewModel.DoSaveAsync(ct);
        }

        /// <summary>
        /// Navigation parameter for this form; both properties are declared non-null and must be
        /// set by the caller before SetParameter runs.
        /// </summary>
        public sealed class Parameter : ViewModelBackStackParameter
        {
            public TaskUpdateModel TaskUpdateModel { get; set; } = null!;
            public TaskUpdateViewModel TaskUpdateViewModel { get; set; } = null!;
        }
    }
}
