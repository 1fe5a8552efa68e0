/*
 * Routes touch gestures on the drawing canvas to the view model. A touch start clears any zoom
 * target and, in lasso mode, begins a lasso path. Taps are converted from view to canvas
 * coordinates and forwarded only outside lasso mode. Pans always refresh the viewport, then extend
 * the lasso path until the touch is released, when the lasso is applied.
 */
using System.Diagnostics.CodeAnalysis;
using SkiaSharp;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Renderers.Extensions;
using LordaLin.Imms.ViewModels;
using TouchTracking;

namespace LordaLin.Imms.Renderers;

public interface ISplnxGestureHandler
{
	public void OnTouchesBegan(DrawingViewModel viewModel)
	{
		if (viewModel is not null && viewModel.ObjectToZoom != null)
		{
			viewModel.ObjectToZoom = null;
		}

		// A null view model falls through to the null-conditional call below, which then does
		// nothing.
		if (viewModel is not null && viewModel.IsLassoModeEnabled == false)
			return;

		viewModel?.StartSelectionLassoPath();
	}

	public void HandleTap(DrawingViewModel viewModel, ISplnxScene scene, SKPoint viewPoint, bool isLongTap)
	{
		if (scene is null || viewModel is null || viewModel.IsLassoModeEnabled)
			return;

		SKPoint canvasPoint = scene.GetCanvasPointFromViewPoint(viewPoint);
		viewModel.HandleTap(canvasPoint, scene.GetScale(), isLongTap);
		viewModel.UpdateSceneParameters(scene.GetCenter(), scene.GetScale());
	}

	public void OnPan(DrawingViewModel viewModel, ISplnxScene scene, SplnxGestureRecognizer touchGestureRecognizer, TouchActionType touchActionType, SKPoint newPoint, SKSize canvasSize)
    {
        if (scene is null || viewModel is null)
            return;
		viewModel.UpdateViewport(scene.GetCurrentViewport(canvasSize));

        // Pinching is excluded so a two-finger zoom does not add points to the lasso path.
        if (viewModel.IsLassoModeEnabled == false || touchGestureRecognizer.IsPinching)
        	return;

        if (touchActionType != TouchActionType.Released)
            viewModel.UpdateSelectionLassoPath(scene.GetCanvasPointFromViewPoint(newPoint));
        else
            viewModel.ApplySelectionLasso();
    }
}
