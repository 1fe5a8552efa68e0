/*
 * Adapts the shared drawing-pin update flow to cases. Repositioning is allowed only when the base
 * rules allow it and the case exists with a pin. Editing is allowed when the current user can edit
 * that case. A new pin position is saved by rebuilding the case's edit model, attaching the pin
 * model and passing it to the case action manager. An EntityId of zero is treated as "no case" by
 * every override here.
 */
using System;
using ReactiveUI.SourceGenerators;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

public partial class CaseDrawingPinUpdateViewModel : BaseDrawingPinUpdateViewModel<CaseUpdateModel>, IDataLoadTimeoutViewModel
{
    [Reactive] private bool dataLoadTimedOut;

    public CaseDrawingPinUpdateViewModel(IDataActionExecutor dataActionExecutor,
        IDrawingPinRepositionManager drawingPinRepositionManager,
        IEventBus eventBus,
        IHasUserSession hasUserSession,
        ICaseActionManager actionManager) : base(dataActionExecutor, drawingPinRepositionManager,
        eventBus, hasUserSession, actionManager)
    {
    }

    public static string LoadingText => AppResources.LoadingColonDrawingPinUpdate;

    protected override DrawingObjectType EntityType => DrawingObjectType.Case;

    protected override async Task<bool> GetAllowPinReposition(DataContext dc, CancellationToken ct)
    {
        // The base check runs first; a base refusal or a zero id returns false before any case
        // lookup.
        if (!await base.GetAllowPinReposition(dc, ct) || EntityId == 0)
        {
            return false;
        }

        // A case that is not found and a case without a pin both yield false.
        return (await dc.GetCaseAsync(EntityId, ct))?.DrawingPin is not null;
    }

    protected override async Task<bool> GetEditPermissions(DataContext dc, CancellationToken ct)
    {
        if (EntityId == 0)
        {
            return false;
        }

        var @case = await dc.GetCaseAsync(EntityId, ct);

        if (@case is null)
        {
            return false;
        }

        var user = await dc.GetUserAsync(HasUserSession, ct);
        // A missing user denies editing, even when the case exists.
        return user is not null && user.CanEditCase(@case);
    }

    protected override async Task UpdateDrawingPin(DataContext dc, DrawingPinModel drawingPinModel, CancellationToken ct = default)
    {
        if (drawingPinModel == null || EntityId == 0)
        {
            return;
        }

        // The case is loaded with its custom fields because GetCaseUpdateModelForEditAsync builds
        // the full edit model from this entity.
        var @case = await dc.GetCaseWithCustomFieldsAsync(EntityId, ct);

        if (@case?.DrawingPin is null)
        {
            return;
        }

        // Taking the sync id and pin id from the stored case makes the update carry the existing
        // pin's identity.
        EntitySyncId = @case.SyncId;
        drawingPinModel.DrawingPinId = @case.DrawingPin.Id;

        var model = await CaseUpdateViewModel.GetCaseUpdateModelForEditAsync(dc, @case, HasUserSession, ct);
        // The supplied pin model replaces the edit model's pin data before the update is created.
        model.DrawingPinModel = drawingPinModel;

        await ActionManager.CreateEntityUpdate(model, ct: ct);
    }
}
