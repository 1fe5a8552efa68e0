/*
 * Abstract base for action managers bound to one update model type. On top of EntityActionManager
 * it adds two abstract operations a concrete manager must supply: creating an entity, with an
 * optional callback that receives a nullable long, and building update action data that may be
 * null. It passes its five dependencies unchanged to the base constructor.
 */
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities;

public abstract class BaseActionManager<TModel> : EntityActionManager, IActionManager<TModel>
    where TModel : BaseUpdateModel
{
    public abstract Task CreateEntity(TModel model, Func<long?, Task>? onCreate = null, IViewPresenterOptions? options = null, CancellationToken ct = default);

    public abstract Task<UpdateActionData?> CreateEntityUpdate(TModel model, ProgressContext? pc = null, IViewPresenterOptions? options = null, CancellationToken ct = default);

    protected BaseActionManager(IDataActionExecutor dataActionExecutor, IFileManager fileManager, IHasUserSession hasUserSession, IServerUpdateSnapshotProcessor serverUpdateSnapshotProcessor, IEventBus eventBus)
        : base(dataActionExecutor, fileManager, hasUserSession, serverUpdateSnapshotProcessor, eventBus)
    {
    }
}
