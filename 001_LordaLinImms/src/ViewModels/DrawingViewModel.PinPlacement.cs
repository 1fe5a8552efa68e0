using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// ViewModel for drawing management, including contextual sub-case drawing, pin management,
/// device tree navigation, and sweep/work package association.
/// </summary>
public partial class DrawingViewModel :
    BaseScreenViewModel<DrawingViewModel.Parameter>, IHasGoToOptions
{
    #region Pin placement

    /// <summary>
    /// Navigates to <see cref="CaseUpdateViewModel"/> to create a case for the given pin,
    /// with the drawing's root device as the case device. When a case is returned, it is
    /// loaded and its pin is added to the drawing before the pin objects are filtered again.
    /// </summary>
    private async Task OnTouchAsync(
        DrawingPinModel drawingPinModel, CancellationToken ct)
    {
        // The finally block resets this flag on every exit, including early returns, cancellation
        // and exceptions.
        isCreatingCase = true;

        try
        {
            // The sidebar list is only opened when no DrawingItemsTabContainerViewModel is shown
            // under the RightFrame tag.
            if (AppDeviceIdiom.IsNotPhone
                && !Navigator.ViewPresenter
                    .FindViewModelsByTag("RightFrame")
                    .OfType<DrawingItemsTabContainerViewModel>()
                    .Any())
            {
                await DisplaySidebarListAsync(false, ct);
            }

            // Sub-case creation is device-contextual: the new case's device defaults
            // to this drawing's root device.
            var caseTask = Navigator.Navigate<CaseUpdateViewModel, BaseUpdateViewModel.Parameter>(
                new BaseUpdateViewModel.Parameter
                {
                    ContractIds = drawingModel.AvailableContractIds,

                    CaseDeviceIds = drawingModel.RootDeviceId.HasValue
                            ? [drawingModel.RootDeviceId.Value]
                            : null,

                    DrawingPinModel = drawingPinModel,
                },
                ct: ct);

            var caseModel = await caseTask;

            if (caseModel == null)
            {
                return;
            }

            // A null or zero id means no case was saved, so no pin is added, but the visible pins
            // are still filtered again below.
            var caseId = await caseModel.Result;

            if (caseId is { } validCaseId && validCaseId != 0)
            {
                // State with its Logicals and the Symptoms are included because the pin needs
                // them.
                var caseEntity = await DataActionExecutor.Run(
                        async (dc, ct2) => await dc.Set<SR>()
                            .Include(it => it.State)
                            .ThenInclude(it => it.Logicals)
                            .Include(it => it.Symptoms)
                            .Where(it => it.Id == validCaseId)
                            .FirstOrDefaultAsync(ct2),
                        ct);

                // If the saved case cannot be loaded, this returns before the pins are filtered
                // again.
                if (caseEntity == null)
                {
                    return;
                }

                // The new pin keeps the placed pin's drawing and position. Symptoms without a
                // SymptomId are dropped, and repeated ids collapse into one set entry.
                drawingModel.DrawingPins.Add(
                    new CaseDrawingPinModel(validCaseId)
                    {
                        DrawingId = drawingPinModel.DrawingId,
                        X = drawingPinModel.X,
                        Y = drawingPinModel.Y,
                        DisplayName = caseEntity.Number,
                        State = caseEntity.State,

                        SrSymptomIds = caseEntity.Symptoms
                            .Where(it => it.SymptomId.HasValue)
                            .Select(it => it.SymptomId!.Value)
                            .ToHashSet(),
                    });
            }

            FilterPinObjects();
        }
        finally
        {
            isCreatingCase = false;
        }
    }

    #endregion Pin placement
}
