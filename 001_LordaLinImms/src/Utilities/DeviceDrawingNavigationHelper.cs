using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Encapsulates the navigation decision for showing a device's drawing location.
/// </summary>
public static class DeviceDrawingNavigationHelper
{
    /// <summary>
    /// Navigates to the drawing location for a device, handling the no-drawing-change case.
    /// </summary>
    /// <param name="hasUserSession">The view model that owns the navigation context.</param>
    /// <param name="navigator">The view model navigator for finding the current drawing view.</param>
    /// <param name="drawingNavigator">The drawing navigator for loading drawings.</param>
    /// <param name="deviceId">The device to show on the drawing.</param>
    /// <param name="drawingItemModel">The target drawing model, or null if no drawing assigned.</param>
    /// <param name="onDrawingSelected">
    /// Optional callback invoked before navigating. Allows callers to perform pre-navigation
    /// work such as resetting drawing selection state.
    /// </param>
    /// <param name="ct">Cancellation token for the async state operation.</param>
    public static async Task NavigateToDrawingAsync(
        IHasUserSession hasUserSession,
        IViewModelNavigator navigator,
        IDrawingNavigator drawingNavigator,
        long deviceId,
        DeviceGoToDrawingItemModel? drawingItemModel,
        Action? onDrawingSelected = null,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(hasUserSession);
        ArgumentNullException.ThrowIfNull(navigator);
        ArgumentNullException.ThrowIfNull(drawingNavigator);

        // A device with no drawing assigned does nothing, and the session flag and callback are
        // skipped as well.
        if (drawingItemModel is null)
        {
            return;
        }

        // The "CenterFrame" back-stack head is compared by drawing id; when it already shows the
        // same drawing, it zooms in place rather than loading it again.
        if (navigator.ViewPresenter is not null
            && navigator.ViewPresenter.FindBackStackHeadParameterByTag<DrawingViewModel.Parameter>("CenterFrame", out var currentParameter)
            && currentParameter.DeviceContainer.DrawingId == drawingItemModel.Id)
        {
            var existingDrawingVm = navigator.ViewPresenter
                .FindViewModelsByTag("CenterFrame")
                .OfType<DrawingViewModel>()
                .FirstOrDefault();
            // If no DrawingViewModel is found for the tag, nothing happens, and the method still
            // returns without navigating.
            existingDrawingVm?.ZoomToDevice(deviceId);
            return;
        }

        // The flag is set before navigation so the drawing view can read it once it loads; it is
        // set only on this path.
        hasUserSession.UserSession.Store.Set("ShowGoToDetails", true);

        // Runs after the flag is set and before the drawing loads, and only when a new drawing is
        // opened.
        onDrawingSelected?.Invoke();

        // Options target the device by id, so the viewer can locate it after the drawing loads.
        await drawingNavigator.DisplayDrawingViewerAsync(
            drawingItemModel.Id,
            null,
            new DrawingNavigationOptions
            {
                ObjectType = DrawingObjectType.Device,
                Id = deviceId
            },
            ct);
    }
}
