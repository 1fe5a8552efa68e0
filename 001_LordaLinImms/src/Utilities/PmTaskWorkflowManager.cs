/*
 * Runs two steps of the preventive-maintenance task workflow: showing a task's form and attaching
 * a follow-up case to a task. ShowForm and SelectFollowUpCase each run their work through the data
 * action executor, which supplies the DataContext used by the private Do methods and the static
 * query helpers. Showing a form picks either the bulk-action form or the normal form. When a
 * completed task comes back with a failed result, the user is asked whether to pick a follow-up
 * case, and that path re-enters SelectFollowUpCase. Choosing a follow-up case lets the user pick
 * an open problem case on the task's device or create one, and then links it through the task
 * action manager.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities
{
    public sealed class PmTaskWorkflowManager : IPmTaskWorkflowManager
    {
        private IMessagePresenter messagePresenter = null!;
        private readonly IDataActionExecutor dataActionExecutor;
        private readonly IViewModelNavigator navigator;
        private readonly IHasUserSession hasUserSession;
        private readonly IFormManager formManager;
        private readonly IServiceProvider serviceProvider;
        private readonly IPmTaskActionManager pmTaskActionManager;
        private readonly IEventBus eventBus;

        public PmTaskWorkflowManager(
            IDataActionExecutor dataActionExecutor,
            IViewModelNavigator navigator,
            IHasUserSession hasUserSession,
            IFormManager formManager,
            IServiceProvider serviceProvider,
            IPmTaskActionManager pmTaskActionManager,
            IMessagePresenter messagePresenter,
            IEventBus eventBus)
        {
            this.messagePresenter = messagePresenter;
            this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
            this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
            this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
            this.formManager = formManager ?? throw new ArgumentNullException(nameof(formManager));
            this.serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            this.pmTaskActionManager = pmTaskActionManager ?? throw new ArgumentNullException(nameof(pmTaskActionManager));
            this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        }

        /// <summary>
        /// Returns null when the task or its form revision is missing locally, otherwise the status
        /// reported by whichever form was shown.
        /// </summary>
        public async Task<TaskStatus?> ShowForm(long id, string? context = null, TransitionDetailsModel? transitionDetails = null, FormDisplayType formDisplayType = FormDisplayType.Editable, CancellationToken ct = default)
        {
            ct.ThrowIfCancellationRequested();

            return await dataActionExecutor.Run(
                async (dc, ct) => await DoShowFormAsync(dc, id, context, transitionDetails, formDisplayType, ct),
                ct);
        }

        /// <summary>
        /// A LogMemoryEvent is posted to the event bus before the data action starts, so it is sent
        /// even if the action later fails or finds no task.
        /// </summary>
        public async Task<bool> SelectFollowUpCase(long id, string? context = null, CancellationToken ct = default)
        {
            ct.ThrowIfCancellationRequested();
            await eventBus.Post(new LogMemoryEvent());

            return await dataActionExecutor.Run(
                async (dc, ct) => await DoSelectFollowUpCaseAsync(dc, id, context, ct),
                ct);
        }

        /// <summary>
        /// Each failure case shows a message and returns null, so callers cannot tell "task
        /// missing" apart from "revision not downloaded" by the return value alone.
        /// </summary>
        private async Task<TaskStatus?> DoShowFormAsync(DataContext dc, long id, string? context, TransitionDetailsModel? transitionDetails, FormDisplayType formDisplayType, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            var task = await GetPmTaskAsync(dc, id, ct);
            if (task is null)
            {
                await messagePresenter.Present(AppResources.PmTaskNoLongerExistsOnClient, ct: ct);
                return null;
            }

            if (task.FormRevision is null)
            {
                await messagePresenter.Present(AppResources.FormRevisionIsNotDownloaded, ct: ct);
                return null;
            }

            TaskStatus? taskStatus;
            // The bulk form is used only for an unfinished task opened without transition details
            // whose revision allows bulk complete; on Windows it also requires the branch flag.
            // For example, an incomplete bulk-capable task on Windows with the flag off goes to
            // the normal form.
            if (!task.IsCompleted && transitionDetails is null && (task.FormRevision?.AllowsBulkComplete ?? false) && (!AppDeviceIdiom.IsWindows || BranchBehaviors.AreWindowsBulkUpdatesEnabled))
            {
                taskStatus = await serviceProvider.GetRequiredService<IBulkActionFormManager>().DisplayFormForPmTask(dc, task.Id, formDisplayType, ct);
            }
            else
            {
                taskStatus = await formManager.ShowPmTaskForm(dc, id, transitionDetails, formDisplayType, ct: ct);
            }

            // Any status other than Completed, including null, is returned at once, so the failure
            // prompt below only runs after a completed form.
            if (taskStatus != TaskStatus.Completed)
            {
                return taskStatus;
            }

            // The task is read again because the first copy was loaded without tracking and does
            // not show the FormResult the form just saved.
            task = await GetPmTaskAsync(dc, id, ct);
            if (task is null)
            {
                return taskStatus;
            }

            // Only a Fail result triggers the prompt; the wrapped work is awaited, so the returned
            // status waits until the user answers and any follow-up selection ends.
            if (task.FormResult is WorkFormResult.Fail)
            {
                await Task.Run(async () =>
                {
                    var prompt = await messagePresenter.Present(AppResources.FailedPMTaskWouldYouLikeToSelectAFollowupCaseFor + " " + task.Device?.Name + "?", hasConfirmButton: true, confirmationText: AppResources.Yes, ct: ct);
                    if (prompt is not null && await prompt.Result)
                    {
                        // This calls the public method, which starts a new data action through the
                        // executor instead of reusing dc.
                        await SelectFollowUpCase(id, context, ct);
                    }
                }, ct);
            }

            return taskStatus;
        }

        /// <summary>
        /// Returns true only after a case id has been linked to the task; every cancelled dialog,
        /// empty choice or contract mismatch returns false.
        /// </summary>
        private async Task<bool> DoSelectFollowUpCaseAsync(DataContext dc, long id, string? context, CancellationToken ct)
        {
            var task = await GetPmTaskAsync(dc, id, ct);
            if (task is null)
            {
                await messagePresenter.Present(AppResources.PmTaskNoLongerExistsOnClient, ct: ct);
                return false;
            }

            // A missing user, service request or contract throws instead of returning false,
            // unlike the missing-task case above.
            var user = await UserQueries.GetUserAsync(dc, hasUserSession, ct) ?? throw new InvalidOperationException("user");
            var contract = task.Sr?.Contract ?? throw new InvalidOperationException("contract");
            var canCreateCase = user.CanCreateCase(contract.Id);

            long? contractingCaseId = null;

            var instanceSetting = await InstanceSettingQueries.GetInstanceSettingAsync(dc, ct);

            var deviceCases = await GetDeviceCasesAsync(dc, task, ct);
            // Only open cases whose category is of the Problem type are offered; because of that
            // filter, the first flag passed to the list model is true for every row kept.
            var cases = deviceCases
                .Where(it => it.State is not null && it.State.IsOpen && it.Category is not null && it.Category.Type is MaintenanceCategoryType.Problem)
                .Select(it => it.ToTaskCaseListModel(
                    it.State is not null && it.State.IsOpen,
                    it.CreatedFromTaskId.HasValue,
                    instanceSetting))
                .ToList();

            // The picker appears only when candidates exist. A positive result picks that case,
            // while zero or a negative value falls through to the creation path, if the user may
            // create cases.
            if (cases.Count is not 0)
            {
                var dialogVm = await navigator.Navigate<FollowupCaseViewModel, FollowupCaseViewModel.Parameter>(
                    new()
                    {
                        Model = new(cases) { CanCreateCase = canCreateCase },
                        BackStack = navigator.GetBackStack(false, () => ImmutableStack<ViewModelBackStackEntry>.Empty)
                    },
                    ViewPresenterOptionsProvider.GetOptions(), ct);

                if (dialogVm is null)
                {
                    return false;
                }

                var dialogResult = await dialogVm.Result;
                if (dialogResult is null)
                {
                    return false;
                }

                if (dialogResult.Value > 0)
                {
                    contractingCaseId = dialogResult.Value;
                }
            }

            // Creation is reached when no existing case was picked and the user has case-create
            // rights for the task's contract.
            if (contractingCaseId is null && canCreateCase)
            {
                // A task with no device queries contracts for the default id, 0.
                var deviceContracts = await DeviceContractQueries.GetContractsAsync(dc, task.DeviceId ?? default, ct);
                // If the device is not covered by the task's contract, the method stops without
                // creating a case.
                if (!deviceContracts.Contains(task.Sr.Contract))
                {
                    return false;
                }

                SRCategory? category = null;
                // The category is the contract's default when that default is a Problem category.
                // Otherwise it is the single matching manual category, and it stays null when
                // there are zero or several. For example, two matches leave CategoryId unset in
                // the case form.
                if (contract.DefaultCategory is { Type: MaintenanceCategoryType.Problem })
                {
                    category = contract.DefaultCategory;
                }

                if (category is null)
                {
                    var contractCategories = await GetSrCategoriesAsync(dc, contract, ct);
                    if (contractCategories.Count is 1)
                    {
                        category = contractCategories.FirstOrDefault();
                    }
                }

                StringBuilder nameBuilder = new();
                nameBuilder.Append(AppResources.CaseCreatedBecauseOfDeviceFailure);

                if (!string.IsNullOrWhiteSpace(context))
                {
                    nameBuilder.Append($" {context}");
                }

                nameBuilder.Append(".");

                if (!string.IsNullOrWhiteSpace(task.Comment))
                {
                    nameBuilder.Append($" {AppResources.TheseCommentsWereMadeRegardingThisFailureColon} {task.Comment}");
                }

                // The case form is opened pre-filled with the task's contract, device and category
                // and the follow-up task id, and ShouldNavigateToObject is turned off. Its result
                // is the id of the case that was created.
                var caseVm = await navigator.Navigate<CaseUpdateViewModel, CaseUpdateViewModel.Parameter>(
                    new()
                    {
                        ContractIds = ImmutableHashSet.Create(task.Sr.Contract.Id),
                        CategoryId = category?.Id,
                        CaseDeviceIds = task.DeviceId is null ? new List<long>() : ImmutableHashSet.Create(task.DeviceId.Value),
                        FollowUpTaskId = task.Id,
                        Name = nameBuilder.ToString(),
                        ShouldNavigateToObject = false,
                        BackStack = navigator.GetBackStack(false, () => ImmutableStack<ViewModelBackStackEntry>.Empty)
                    }, ViewPresenterOptionsProvider.GetOptions(), ct);

                if (caseVm is null)
                {
                    return false;
                }

                var caseVmResult = await caseVm.Result;
                if (caseVmResult is null)
                {
                    return false;
                }

                contractingCaseId = caseVmResult;
            }

            // Reached when no case was picked and the user could not create one.
            if (contractingCaseId is null)
            {
                return false;
            }

            // The link is written through the same DataContext that the executor supplied for this
            // action.
            await pmTaskActionManager.SetFollowupCase(dc, task.Id, contractingCaseId.Value, ct);
            return true;
        }

        /// <summary>
        /// Loads the task with its device, contract and default category, and its form and revision
        /// data, without change tracking; returns null when no task has that id.
        /// </summary>
        private static Task<PMTask?> GetPmTaskAsync(DbContext dc, long id, CancellationToken ct)
            => dc.Set<PMTask>()
                .Include(it => it.Device)
                .Include(it => it.Sr!.Contract)
                .ThenInclude(it => it.DefaultCategory)
                .Include(it => it.FormData!.Revision)
                .Include(it => it.Form!.Current)
                .AsNoTrackingWithIdentityResolution()
                .FirstOrDefaultAsync(it => it.Id == id, ct);

        /// <summary>
        /// Gathers the cases reached through the non-disabled device issues of the task's device,
        /// oldest first, with their category, state logicals, priority, devices and symptoms loaded
        /// for the list model.
        /// </summary>
        private static Task<List<SR>> GetDeviceCasesAsync(DbContext dc, ImmsTask task, CancellationToken ct)
            => dc.Set<DeviceIssue>().
                Include(it => it.Device).
                Include(it => it.Sr!.Category).
                Include(it => it.Sr!.Priority).
                Include(it => it.Sr!.State!.Logicals).
                Include(it => it.Sr!.Devices).
                ThenInclude(it => it.Symptoms).
                ThenInclude(it => it.Symptom).
                Include(it => it.Sr!.Symptoms).
                ThenInclude(it => it.Symptom).
                Where(it => !it.Disabled && it.DeviceId == task.DeviceId).
                Select(it => it.Sr).
                OrderBy(it => it!.Created).
                AsNoTrackingWithIdentityResolution().
                ToListAsync(ct)!;

        /// <summary>
        /// Finds manually created Problem categories that are linked to the given contract through
        /// SrMachines.
        /// </summary>
        private static Task<List<SRCategory>> GetSrCategoriesAsync(DbContext dc, Contract contract, CancellationToken ct)
            => dc.Set<SRCategory>().
                Where(it => it.CreatedManually
                    && it.Type == MaintenanceCategoryType.Problem
                    && it.SrMachines.Any(link => link.Contract == contract)
                ).
                AsNoTracking().
                ToListAsync(ct);
    }
}
