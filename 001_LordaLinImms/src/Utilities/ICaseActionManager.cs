/*
 * Case action manager over CaseUpdateModel that also creates a form task from templates and
 * creates the transition after a form task completes.
 */
using LordaLin.Imms.Models;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities
{
    public interface ICaseActionManager : IActionManager<CaseUpdateModel>
    {
        Task CreateFormTask(long entityId, long taskTemplateId, long taskSetTemplateId, CancellationToken ct = default);
        Task CreateTransitionAfterFormTaskCompletion(long entityId, long taskId, CancellationToken ct = default);
    }
}
