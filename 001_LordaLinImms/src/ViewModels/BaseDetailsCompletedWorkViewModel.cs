/*
 * Base for a case's completed-work details view. Callers set EntityId and BackStack, and
 * subclasses fill Model through InitializeModelAsync. RefreshAsync only runs that same load again
 * with the given DataContext, so refreshing and loading take the same path. Clicks on a task
 * arrive through TaskDetailsCommand as a pair of the task and its button coordinates, and
 * HandleTaskClickedAsync in the subclass opens the task details.
 */
using System.Collections.Immutable;
using System.Reactive;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Splat;

namespace LordaLin.Imms.ViewModels;

public abstract partial class BaseDetailsCompletedWorkViewModel : ViewModel, IRefreshableViewModel, IDataLoadTimeoutViewModel
{
    protected readonly IViewModelNavigator Navigator;
    protected readonly IAnalyticsManager AnalyticsManager;

    public long EntityId { get; set; }
    public IImmutableStack<ViewModelBackStackEntry> BackStack { get; set; }

    public static string LoadingText => AppResources.LoadingColonCompletedWork;

    [Reactive]
    private bool dataLoadTimedOut;

    [Reactive]
    private BaseCompletedWorkModel model;

    // Public commands
    public ReactiveCommand<(TaskModel, System.Drawing.Point), Unit> TaskDetailsCommand { get; }

    protected BaseDetailsCompletedWorkViewModel(IViewModelNavigator navigator, IAnalyticsManager analyticsManager)
    {
        Navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        AnalyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));

        // The tuple carries the clicked button's position along with the task to the subclass
        // handler.
        TaskDetailsCommand = LockableReactiveCommand.CreateFromTask<(TaskModel, System.Drawing.Point)>(HandleTaskClickedAsync);
    }

    /// <summary>
    /// No extra state is reset here; a refresh is just the model load again with the caller's
    /// context.
    /// </summary>
    public Task RefreshAsync(DataContext dc, CancellationToken ct = default)
    {
        return InitializeModelAsync(dc, ct);
    }

    /// <summary>
    /// Initializes the model.
    /// </summary>
    protected abstract Task InitializeModelAsync(DataContext dc, CancellationToken ct);

    /// <summary>
    /// Handles clicking on a task item and displaying the tasks details screen.
    /// </summary>
    /// <param name="params"></param>
    /// <param name="ct">The cancellation token.</param>
    protected abstract Task HandleTaskClickedAsync((TaskModel task, System.Drawing.Point buttonCoordinates) @params, CancellationToken ct);
}
