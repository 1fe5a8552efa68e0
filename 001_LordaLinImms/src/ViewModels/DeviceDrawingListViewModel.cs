/*
 * Builds the drawings section of a device's GoTo view and routes clicks on its entries.
 * GetModelAsync returns the default model when there are no drawing files, the device id is not
 * positive, the load finds no drawings, or loading throws. Otherwise it returns a model titled
 * with the drawings caption whose items are the loaded drawings. HandleItemClickedAsync passes a
 * clicked drawing item, the device id and the OnDrawingSelected callback to a shared navigation
 * helper.
 */
using System.Collections.Immutable;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using CrashHelper = LordaLin.Imms.Diagnostics.CrashHelper;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// View model that displays drawings associated with the device and allows navigation to them.
/// </summary>
public class DeviceDrawingListViewModel : BaseGoToViewModel
{
    private readonly IDrawingManager drawingManager;
    private readonly IHasUserSession hasUserSession;
    private readonly IDrawingNavigator drawingNavigator;

    public DeviceDrawingListViewModel(
        IHasUserSession hasUserSession,
        IViewModelNavigator navigator,
        IDrawingManager drawingManager,
        IDrawingNavigator drawingNavigator)
        : base(navigator)
    {
        this.drawingManager = drawingManager ?? throw new ArgumentNullException(nameof(drawingManager));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.drawingNavigator = drawingNavigator ?? throw new ArgumentNullException(nameof(drawingNavigator));
    }

    /// <summary>
    /// Gets or sets an action to be invoked when a drawing is selected.
    /// </summary>
    public Action? OnDrawingSelected { get; set; }

    /// <summary>
    /// Gets the loading text for the drawing list.
    /// </summary>
    public static new string LoadingText => AppResources.LoadingColonDrawings;

    protected override async Task HandleItemClickedAsync(DeviceGoToItemModel model, CancellationToken ct)
    {
        // Items that are not drawing items are ignored, so clicking them does nothing.
        if (model is not DeviceGoToDrawingItemModel drawingItem)
        {
            // This really should not happen
            return;
        }

        await DeviceDrawingNavigationHelper.NavigateToDrawingAsync(
            hasUserSession,
            Navigator,
            drawingNavigator,
            DeviceId,
            drawingItem,
            OnDrawingSelected,
            ct);
    }

    protected override async Task<BaseGoToModel> GetModelAsync(DataContext dc, CancellationToken ct)
    {
        // Cancellation here propagates to the caller, but a cancellation raised inside the try
        // below is caught and turned into the default model.
        ct.ThrowIfCancellationRequested();

        // Checking for drawing files first skips the data action entirely when there are none.
        if (!drawingManager.HasSplnxFiles() || DeviceId <= 0)
        {
            return BaseGoToModel.Default;
        }

        try
        {
            var drawingListModel = await new GetDeviceDrawingListModelAction(DeviceId, ParentDeviceContainer).Execute(dc, ct);

            if (!drawingListModel.HasDrawings)
            {
                return BaseGoToModel.Default;
            }

            var model = new BaseGoToModel { Title = AppResources.Drawings };
            model.ItemsSource.Set(drawingListModel.Drawings);

            return model;
        }
        catch (Exception ex)
        {
            // The error is recorded and reported as ignored, so a failed load leaves the section
            // empty instead of throwing to the caller.
            CrashHelper.TrackError(ex);
            ExceptionHandler.OnIgnoredException(ex);
            return BaseGoToModel.Default;
        }
    }
}
