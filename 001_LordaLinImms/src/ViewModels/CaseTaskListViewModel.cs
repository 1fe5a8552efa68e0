/*
 * Task list scoped to one case. Its parameters supply the case id and an optional sync id. Pages
 * of tasks are loaded through GetEntityTaskListModelAction, using the case id, the current
 * filters, the sort order and the search query. ShowFullListAsync opens another instance of this
 * view model as the center-frame full list, and that instance asks the action to include all
 * tasks. Externally changed tasks cause a refresh only when they belong to this case or to one of
 * its selected work tickets.
 */
using System.Threading;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.ViewModels;

public partial class CaseTaskListViewModel(
    IDataActionExecutor dataActionExecutor,
    IHasUserSession hasUserSession,
    IViewModelNavigator navigator,
    IEventBus eventBus,
    IRecentScreenManager recentScreenManager,
    IFavoriteScreenManager favoriteScreenManager) :
    BaseTaskListViewModel(dataActionExecutor, hasUserSession, navigator, eventBus, recentScreenManager,
        favoriteScreenManager), IDeferredInitializationViewModel
{
    private long caseId;
    /// <summary>
    /// May be null until ShowFullListAsync looks it up from the case's database row.
    /// </summary>
    private long? caseSyncId;

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);
        caseId = parameter.CaseId;
        caseSyncId = parameter.CaseSyncId;
        // Marks the screen parameter so the shared base logic treats this as a case task list.
        ScreenParameter.TaskListType = TaskListType.CaseTaskList;
    }

    protected override async Task ShowFullListAsync(CancellationToken ct)
    {
        // Because of ??=, the query runs only when no sync id was passed in. If no case row
        // matches, the default value is assigned instead.
        caseSyncId ??= await DataActionExecutor.Run(async (dc, ct) =>
            await dc.Set<SR>().Where(it => it.Id == caseId).Select(it => it.SyncId).FirstOrDefaultAsync(ct), ct);
        // On phones the new screen reuses this screen's back stack; elsewhere it uses the center
        // view model's back stack. Apple phones present it in the "RightFrame" tag, all other
        // devices in "CenterFrame", and an existing instance is returned rather than duplicated.
        await Navigator.Navigate(new ViewModelRequest(typeof(CaseTaskListViewModel),
            new Parameter
            {
                CaseId = caseId, CaseSyncId = caseSyncId,
                BackStack = AppDeviceIdiom.IsPhone ? BackStack : GetCenterViewModel()?.ToBackStack(),
                SidebarBackStack = Navigator.ViewPresenter.FindBackStackByTag("RightFrame"),
                IsCenterFrame = true
            },
            new ViewPresenterOptions
            {
                Tag = AppDeviceIdiom.IsApplePhone ? "RightFrame" : "CenterFrame",
                DuplicateViewModelPolicy = DuplicateViewModelPolicy.ReturnExisting
            }), ct);
        await base.ShowFullListAsync(ct);
    }

    protected override async Task<EntityTaskListModel> GetModelAsync(DataContext dc, int page,
        CancellationToken ct)
    {
        // The flag is cleared in finally, so a failed action does not leave the list stuck in its
        // loading state.
        IsLoadingMore = true;
        try
        {
            // IncludeAll follows IsCenterFrame, so only the full-list instance opened by
            // ShowFullListAsync requests every task.
            var model = await new GetEntityTaskListModelAction(
                WorkTicketIds,
                SystemIds,
                LocationIds,
                AssigneeIds,
                TaskStateIds,
                FormTypeIds,
                DueDateDays,
                UpdatedOnDays,
                SortItem,
                SortAscending
            )
            {
                CaseId = caseId,
                UserId = HasUserSession.UserSession.UserId,
                IncludeAll = IsCenterFrame,
                Page = page,
                PageSize = PageSize,
                SearchQuery = SearchQuery,
            }.Execute(dc, ct);
            CurrentPage = page;
            // A full page suggests more rows may exist. With PageSize 20, a page of 20 tasks sets
            // CanLoadMore to true, while a page of 13 sets it to false.
            CanLoadMore = model.TaskModels.Count == PageSize;
            return model;
        }
        finally
        {
            IsLoadingMore = false;
        }
    }

    protected override async Task RefreshIfEntityHasTasksAsync(ICollection<long> taskIds,
        CancellationToken ct = default)
    {
        await DataActionExecutor.Run(async (dc, ct) =>
        {
            // When WorkTicketIds is empty, the work-ticket branch is skipped, so only tasks
            // directly on this case can trigger the refresh.
            if (await dc.Set<ImmsTask>().AnyAsync(it => taskIds.Contains(it.Id) &&
                                                        (it.Sr.Id == caseId ||
                                                         (WorkTicketIds.Any() &&
                                                          it.Wts.Any(taskWt => WorkTicketIds.Contains(taskWt.Wt.Id)))
                                                        ), ct))
            {
                await RefreshModelsAsync(dc, ct);
            }
        }, ct);
    }

    protected override async Task UpdateEntityFilterAsync(DataContext dc, CancellationToken ct)
    {
        var @case = await GetCaseAsync(dc, caseId, ct);
        // Id 0, the case entry, is added before the null check, so the case remains selected even
        // when the case is not found.
        EntityIds.Add(0);
        if (@case is null)
        {
            return;
        }

        SetEntityButtonTitle(@case);
    }

    /// <summary>
    /// Passes this case's id to the overload that loads task states.
    /// </summary>
    protected override async Task<List<ItemPickerListViewModel.PickerItem>> GetTaskStatesAsync(CancellationToken ct)
    {
        return await GetTaskStatesAsync(caseId, ct);
    }
}
