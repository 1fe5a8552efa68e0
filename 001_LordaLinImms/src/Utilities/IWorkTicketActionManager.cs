using System.Threading;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities
{
    /// <summary>
    /// Action manager for work tickets that also adds the hidden form task steps.
    /// </summary>
    public interface IWorkTicketActionManager : IActionManager<WorkTicketUpdateModel>
    {
        /// <summary>
        /// Creates a form task which will then be marked complete after completing a form
        /// This form task will never be user visible in the ui
        /// </summary>
        Task CreateFormTask(long entityId, long taskTemplateId, long taskSetTemplateId, CancellationToken ct = default);
        /// <summary>
        /// Should be called after a form is completed to create a complete task representing the state transition
        /// after the form status transition
        /// i.e there are two tasks that represent this transition to the user - the InCompleteTask (represents the form transition) and the CompleteTask (indicates the transition again)
        /// </summary>
        Task CreateTransitionAfterFormTaskCompletion(long entityId, long taskId, CancellationToken ct = default);
    }
}
