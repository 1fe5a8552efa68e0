/*
 * Opens a work ticket's form task from its id. ShowTask runs DoShowTaskAsync through
 * dataActionExecutor, which supplies the DataContext, and the task's status then picks the path.
 * An incomplete task opens the editable form through formManager, and when that form reports
 * completion, workTicketActionManager creates the follow-up transition for the owning work ticket.
 * Any other status navigates to the details view model, carrying the caller's back stack and
 * button location. A missing task, or one with no work ticket, ends without doing anything.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Immutable;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities;

public sealed class WorkTicketFormTaskActionManager : IWorkTicketFormTaskActionManager
{
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IViewModelNavigator navigator;
    private readonly IWorkTicketActionManager workTicketActionManager;
    private readonly IFormManager formManager;

    public WorkTicketFormTaskActionManager(
        IDataActionExecutor dataActionExecutor,
        IViewModelNavigator navigator,
        IWorkTicketActionManager workTicketActionManager,
        IFormManager formManager)
    {
        this.dataActionExecutor = dataActionExecutor
            ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        this.workTicketActionManager = workTicketActionManager
            ?? throw new ArgumentNullException(nameof(workTicketActionManager));
        this.formManager = formManager ?? throw new ArgumentNullException(nameof(formManager));
    }

    /// <summary>
    /// The lambda's own ct parameter shadows the caller's, so DoShowTaskAsync receives whatever
    /// token the executor passes in.
    /// </summary>
    public Task ShowTask(
        long taskId,
        IImmutableStack<ViewModelBackStackEntry>? backStack = null,
        Point formButtonLocation = default,
        CancellationToken ct = default)
        => dataActionExecutor.Run(
            async (dc, ct) => await DoShowTaskAsync(dc, taskId, backStack, formButtonLocation, ct),
            ct);

    private async Task DoShowTaskAsync(
        DataContext dc,
        long taskId,
        IImmutableStack<ViewModelBackStackEntry>? backStack = null,
        Point formButtonLocation = default,
        CancellationToken ct = default)
    {
        // Projects only Status and WtId, so the full entity is never loaded; FirstOrDefaultAsync
        // yields null when no task has this id.
        var row = await dc.Set<WTFormTask>().Where(it => it.Id == taskId)
            .Select(it => new { it.Status, it.WtId })
            .FirstOrDefaultAsync(ct);

        // Covers both a null row and a task with no work ticket, so neither case reaches the form
        // or the navigator.
        if (row?.WtId != null)
        {
            if (row.Status!.IsIncomplete())
            {
                // Only a Completed result creates the transition; any other status the form
                // returns leaves the work ticket as it was.
                if (await formManager.ShowWorkTicketFormTaskForm(dc, taskId,
                        FormDisplayType.Editable, false, false, ct)
                    == TaskStatus.Completed)
                {
                    await workTicketActionManager.CreateTransitionAfterFormTaskCompletion(
                        row!.WtId!.Value, taskId, ct);
                }
            }
            else
            {
                // The work ticket id becomes EntityId, while the button location and back stack
                // pass through unchanged to the details view.
                var parameter = new BaseFormTaskDetailsViewModel.Parameter
                {
                    EntityId = row.WtId!.Value,
                    FormTaskId = taskId,
                    FormButtonLocation = formButtonLocation,
                    BackStack = backStack
                };

                await navigator.Navigate<WorkTicketFormTaskDetailsViewModel, BaseFormTaskDetailsViewModel.Parameter>(
                    parameter,
                    ViewPresenterOptionsProvider.GetOptions(
                        accessibilityIdentifier: taskId.GetTaskAccessibilityIdentifier()),
                    ct);
            }
        }
    }
}
