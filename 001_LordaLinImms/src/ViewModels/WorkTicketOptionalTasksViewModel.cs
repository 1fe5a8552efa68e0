/*
 * Decides whether the current user may create optional form tasks on a work ticket, and creates
 * the chosen one. SetIsTaskCreation looks up the ticket by EntityId, then looks up the user for
 * the ticket's contract, and sets IsTaskCreationEnabled from that user's permission.
 * DoCreateTaskAsync closes this view first, then passes the ticket id, the selected model's id and
 * its template id to the work ticket action manager.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.ViewModels
{
    public sealed class WorkTicketOptionalTasksViewModel(IHasUserSession hasUserSession,
                                                         IDataActionExecutor dataActionExecutor,
                                                         IViewModelNavigator navigator,
                                                         IWorkTicketActionManager workTicketActionManager,
                                                         IAnalyticsManager analyticsManager)
        : BaseOptionalTasksViewModel(hasUserSession, dataActionExecutor, navigator, analyticsManager)
    {
        private readonly IWorkTicketActionManager workTicketActionManager
            = workTicketActionManager
              ?? throw new ArgumentNullException(nameof(workTicketActionManager));

        protected override async Task SetIsTaskCreation(DbContext dc, CancellationToken ct = default)
        {
            WT? workTicket = await WorkTicketQueries.GetWorkTicketAsync(dc, EntityId, ct);
            // A missing work ticket returns without touching IsTaskCreationEnabled, so the flag
            // keeps its earlier value.
            if (workTicket is null)
                return;
            User? user = await UserQueries.GetUserForContractAsync(dc, HasUserSession, workTicket.Contract.Id, ct);
            // No user for the ticket's contract means no permission, so creation is turned off.
            if (user is null)
            {
                IsTaskCreationEnabled = false;
                return;
            }
            IsTaskCreationEnabled = user.CanCreateWtFormTask(workTicket);
        }

        protected override async Task DoCreateTaskAsync(CancellationToken ct = default)
        {
            var model = await GetSelectedModelAsync(ct);
            // With nothing selected, the view stays open and no task is made.
            if (model is null)
                return;
            await Navigator.Close(this, ct: ct);
            await workTicketActionManager.CreateFormTask(EntityId, model.Id, model.SetTemplateId, ct);
        }
    }
}
