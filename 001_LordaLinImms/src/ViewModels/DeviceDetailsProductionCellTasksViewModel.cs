/*
 * Loads a device's production cell tasks for the signed-in user into Model and exposes a command
 * that opens one task. Each refresh goes through InitializeModelAsync, which skips loading when no
 * session is active, reads the pending-task filter delegate at call time and runs a data action
 * against the given DataContext. The show command is gated by an internal subject that mirrors the
 * external subject last passed to SetCanExecuteCommands.
 */
using System.Collections.Immutable;
using System.Drawing;
using System.Reactive;
using System.Reactive.Subjects;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class DeviceDetailsProductionCellTasksViewModel : ViewModel, IRefreshableViewModel, IDataLoadTimeoutViewModel
{
    private readonly IHasUserSession hasUserSession;
    private readonly IDeviceTaskActionManager deviceTaskActionManager;
    public static string LoadingText => AppResources.LoadingColonProductionCellTasks;
    [Reactive] private bool dataLoadTimedOut = false;
    [Reactive] private DeviceProductionCellTasksModel model;
    public long DeviceId { get; set; }
    public IImmutableStack<ViewModelBackStackEntry> BackStack { get; set; }
    public ReactiveCommand<(long taskId, Point la), Unit> ShowTaskCommand { get; }
    public Func<HashSet<long>?>? PendingTaskIds { get; set; }

    /// <summary>
    /// Starts true, so the command is enabled before any subject is set. Later values are forwarded
    /// into this same instance because the command captured it at construction.
    /// </summary>
    private BehaviorSubject<bool> canExecuteCommands = new BehaviorSubject<bool>(true);
    private IDisposable? canExecuteSubscription;

    public DeviceDetailsProductionCellTasksViewModel(IHasUserSession hasUserSession, IDeviceTaskActionManager deviceTaskActionManager)
    {
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.deviceTaskActionManager = deviceTaskActionManager ?? throw new ArgumentNullException(nameof(deviceTaskActionManager));
        // The command runs only while the subject given here, or the one last set, reports true.
        ShowTaskCommand = LockableReactiveCommand.CreateFromLockableTask<(long taskId, Point la)>(DoShowTaskAsync, canExecuteCommands);
    }

    public Task RefreshAsync(DataContext dc, CancellationToken ct = default) => InitializeModelAsync(dc, ct);
    public void SetCanExecuteCommands(BehaviorSubject<bool> canExecute)
    {
        canExecuteSubscription?.Dispose();
        // A BehaviorSubject replays its current value on subscribe, so the command's enabled state
        // switches at once to the new subject's value.
        canExecuteSubscription = canExecute.Subscribe(value => canExecuteCommands.OnNext(value));
    }

    private async Task InitializeModelAsync(DataContext dc, CancellationToken ct)
    {
        // Without an active session, Model keeps whatever it held before.
        if (!hasUserSession.HasActiveUserSession(Logging.GetLogger(GetType())))
            return;

        // Build the filter set each time this is called, using the **current** PendingTaskIds delegate value.
        var filteredTaskIds = PendingTaskIds?.Invoke();

        // FilteredTaskIds is null when the delegate is unset or returns null.
        var action = new GetDeviceProductionCellTasksDataAction
        {
            DeviceId = DeviceId,
            UserId = hasUserSession.UserSession.UserId,
            ProductionCell = hasUserSession.GetCurrentProductionCell(),
            FilteredTaskIds = filteredTaskIds
        };
        Model = await action.Execute(dc, ct);
    }

    /// <summary>
    /// BackStack is read when the command runs, not when it was created.
    /// </summary>
    private Task DoShowTaskAsync((long taskId, Point la) @params, CancellationToken ct)
        => deviceTaskActionManager.ShowTask(@params.taskId, BackStack, @params.la, ct);
}
