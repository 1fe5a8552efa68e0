/*
 * Creates entities from update models of type TModel; the contravariant in lets a manager of a
 * base model serve derived models. CreateEntity may call onCreate with a nullable long, and
 * CreateEntityUpdate returns UpdateActionData.
 */
using LordaLin.Imms.Actions;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities
{
    public interface IActionManager<in TModel>
        where TModel : BaseUpdateModel
    {
        Task CreateEntity(TModel model, Func<long?, Task> onCreate = null, IViewPresenterOptions options = null, CancellationToken ct = default);
        Task<UpdateActionData> CreateEntityUpdate(TModel model, ProgressContext pc = null, IViewPresenterOptions options = null, CancellationToken ct = default);
    }
}
