/*
 * Lists a case's drawings, fills in their thumbnails and opens the drawing viewer when one is
 * chosen. RefreshAsync publishes the model from GetCaseDrawingListModelAction first and then loads
 * thumbnails one at a time, so the list is assigned before any image arrives. Navigation builds
 * options pointing at the case. When the top of BackStack holds a case-list parameter, those
 * options also carry a serialized copy of it.
 */
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI.SourceGenerators;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.ViewModels;

public sealed partial class CaseDrawingListViewModel : ViewModel, IRefreshableViewModel
{
    private readonly IDrawingNavigator drawingNavigator;
    private readonly IDrawingManager drawingManager;

    [Reactive] private CaseDrawingListModel model;

    public long CaseId { get; set; }

    public static string LoadingText => AppResources.LoadingColonDrawings;

    public ReactiveCommand<CaseDrawingListItemModel, Unit> NavigateDrawingCommand { get; }

    /// <summary>
    /// Starts empty rather than null because GetSourceCaseListParameterJson reads IsEmpty on it.
    /// Assigning null here would throw there.
    /// </summary>
    public IImmutableStack<ViewModelBackStackEntry> BackStack { get; set; } = ImmutableStack<ViewModelBackStackEntry>.Empty;

    public CaseDrawingListViewModel(IDrawingNavigator drawingNavigator, IDrawingManager drawingManager)
    {
        this.drawingNavigator = drawingNavigator ?? throw new ArgumentNullException(nameof(drawingNavigator));
        this.drawingManager = drawingManager ?? throw new ArgumentNullException(nameof(drawingManager));

        NavigateDrawingCommand = LockableReactiveCommand.CreateFromTask<CaseDrawingListItemModel>(DoNavigateDrawingAsync);
    }

    public async Task RefreshAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var action = new GetCaseDrawingListModelAction(CaseId);

        var response = await action.Execute(dc, ct);

        // Assigned before thumbnails load; each thumbnail is later set on the same item objects
        // this model holds.
        Model = response;

        await LoadThumbnailsAsync(response.Drawings, ct);
    }

    private async Task LoadThumbnailsAsync(IEnumerable<CaseDrawingListItemModel> drawings, CancellationToken ct)
    {
        // Thumbnails are loaded sequentially with one awaited call per drawing, so a cancellation
        // or failure stops the remaining ones.
        foreach (var drawing in drawings)
        {
            await LoadThumbnailAsync(drawing, ct);
        }
    }

    private async Task LoadThumbnailAsync(CaseDrawingListItemModel drawing, CancellationToken ct)
    {
        // Null items and items without a DrawingSyncId are skipped, and their Thumbnail stays
        // unchanged.
        if (drawing?.DrawingSyncId is not { } drawingSyncId)
        {
            return;
        }

        drawing.Thumbnail = await drawingManager.LoadThumbnail(drawingSyncId, ct);
    }

    private Task DoNavigateDrawingAsync(CaseDrawingListItemModel drawing, CancellationToken ct)
    {
        // Does nothing for a null drawing or for a drawing the navigator reports as already
        // displayed.
        return drawing != null && !drawingNavigator.IsDisplayingDrawing(drawing.DrawingId)
            ? drawingNavigator.DisplayDrawingViewerAsync(drawing.DrawingId, options: CreateDrawingNavigationOptions(), ct: ct)
            : Task.CompletedTask;
    }

    private DrawingNavigationOptions CreateDrawingNavigationOptions()
    {
        // A CaseId of zero or below yields null options, so the viewer is opened with no case
        // target.
        return CaseId <= 0 ? null : new DrawingNavigationOptions
        {
            ZoomToPin = true,
            ObjectType = DrawingObjectType.Case,
            Id = CaseId,
            SourceCaseId = CaseId,
            SourceCaseListParameterJson = GetSourceCaseListParameterJson()
        };
    }

    private string GetSourceCaseListParameterJson()
    {
        // Only the top BackStack entry is examined. Its request parameter is serialized as a clone
        // only when it is a BaseCaseListParameter; an empty stack, a null request or any other
        // parameter type gives null.
        return (!BackStack.IsEmpty ? BackStack.Peek().Request?.Parameter : null) is BaseCaseListParameter parameter
            ? ScreenParameterJsonSerializer.Serialize(parameter.Clone())
            : null;
    }
}
