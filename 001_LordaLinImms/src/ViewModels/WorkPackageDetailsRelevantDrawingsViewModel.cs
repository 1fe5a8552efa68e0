/*
 * Shows the drawings relevant to one work package and lets the user open one or start a sweep.
 * RefreshAsync rebuilds the whole model through an action that receives the package id, the
 * current user id, the recent-screen and drawing managers, and a fixed sweep flag. Both commands
 * take the CanExecuteCommands signal held when the constructor runs. A sweep starts on a drawing
 * picked from the loaded model and opens it through the base drawing display method with
 * startSweep set.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

public sealed partial class WorkPackageDetailsRelevantDrawingsViewModel : BaseWorkPackageDetailsViewModel
{
    private readonly IRecentScreenManager recentScreenManager;
    private readonly IHasUserSession hasUserSession;
    private readonly IDrawingManager drawingManager;

    /// <summary>
    /// Passed unchanged to the model action on every refresh.
    /// </summary>
    private const bool IsStartSweepFeatureEnabled = true;

    [Reactive]
    private WorkPackageDetailsRelevantDrawingsModel? model;

    public static string LoadingText => AppResources.LoadingColonWorkPackageDrawings;

    public ReactiveCommand<long, Unit> DisplayDrawingForWorkPackageCommand { get; }
    public ReactiveCommand<Unit, Unit> StartSweepCommand { get; }

    public WorkPackageDetailsRelevantDrawingsViewModel(
            IViewModelNavigator navigator,
            IDrawingNavigator drawingNavigator,
            IRecentScreenManager recentScreenManager,
            IHasUserSession hasUserSession,
            IDrawingManager drawingManager)
        : base(navigator, drawingNavigator)
    {
        this.recentScreenManager = recentScreenManager ?? throw new ArgumentNullException(nameof(recentScreenManager));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.drawingManager = drawingManager ?? throw new ArgumentNullException(nameof(drawingManager));

        // Opens the given drawing id with the base method's default arguments, so no sweep is
        // started.
        DisplayDrawingForWorkPackageCommand = LockableReactiveCommand.CreateFromTask<long>(
            drawingId => DoDisplayDrawingForWorkPackageAsync(drawingId),
            CanExecuteCommands);
        StartSweepCommand = LockableReactiveCommand.CreateFromTask(
            DoStartSweepAsync,
            CanExecuteCommands);
    }

    public override async Task RefreshAsync(DataContext dc, CancellationToken ct = default)
    {
        // The user id is read again on each refresh, not captured once.
        Model = await new GetWorkPackageDetailsRelevantDrawingsModelAction(
                WorkPackageId,
                hasUserSession.UserSession.UserId,
                recentScreenManager,
                drawingManager,
                IsStartSweepFeatureEnabled)
            .Execute(dc, ct);
    }

    private async Task DoStartSweepAsync(CancellationToken ct = default)
    {
        // No loaded model, or a model with no drawings, shows a message instead of opening
        // anything.
        if (Model is null || Model.RelevantDrawings.Count == 0)
        {
            await Navigator.NavigateMessage(AppResources.NoDrawingsWithOpenOrInProgressTasks, ct: ct);
            return;
        }

        // Picks the first drawing in list order that has open tasks, else the first drawing; with
        // open-task counts [0, 3, 5] the second is chosen, with [0, 0] the first.
        var entryDrawing =
            Model.RelevantDrawings.FirstOrDefault(it => it.OpenTasksCount > 0) ??
            Model.RelevantDrawings.FirstOrDefault();

        // The list is known to be non-empty here, so this holds only if its first element is
        // itself null.
        if (entryDrawing is null)
        {
            await Navigator.NavigateMessage(AppResources.NoDrawingsWithOpenOrInProgressTasks, ct: ct);
            return;
        }

        await DoDisplayDrawingForWorkPackageAsync(entryDrawing.DrawingId, startSweep: true, ct);
    }

    /// <summary>
    /// Empty until a model has loaded.
    /// </summary>
    protected override string GetWorkPackageName() => Model?.WorkPackageName ?? string.Empty;
    protected override string? GetP6ActivityId() => Model?.P6ActivityId;
}
