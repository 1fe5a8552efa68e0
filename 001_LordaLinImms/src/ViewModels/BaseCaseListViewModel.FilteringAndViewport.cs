/*
 * Loads the case list through a data context and keeps two lists: cachedAllCases holds every
 * loaded case and filteredCases holds the rows on show. In a secondary view a viewport index
 * narrows the shown rows to the cases inside the current SKRect viewport. Each filter or refresh
 * first cancels the previous one through the shared filterCancellationTokenSource, linked with the
 * caller's token. A refresh reloads as many pages as are already loaded and keeps the current row
 * order. Filters are restored from the screen parameter or set to defaults, while grouping and
 * custom dates go through the user session.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using DynamicData;
using SkiaSharp;
using DataLoader = LordaLin.Imms.Utilities.DataLoader;

namespace LordaLin.Imms.ViewModels;

public abstract partial class BaseCaseListViewModel<TParameter> : ScreenViewModelWithContractFilter<TParameter>, IViewModelWithEntityDetails, IInfiniteScrollLoader, IExportableListViewModel
where TParameter : BaseCaseListParameter, new()
{
    /// <summary>
    /// Collects right-frame view models whose back-stack parameter is a case-details parameter and
    /// closes those judged stale. Example: frames P (entity 5, the kept parameter), B (entity 5)
    /// and C (entity 7) with entityIdToKeep 5. By default only C closes; with closeMatchingEntity
    /// set and P present, B and C both close. Frames are closed in descending metadata Id order.
    /// </summary>
    private async Task CloseStaleCaseDetailsViewModelsAsync(
        long entityIdToKeep,
        CaseDetailsTabContainerViewModel.Parameter? parameterToKeep = null,
        bool closeMatchingEntity = false)
    {
        var rightFrameDetailsViewModels = Navigator.ViewPresenter.ViewModelStore
            .OfType<IViewModelWithBackStack>()
            .Where(it => it.Metadata.Presentation?.Tag == "RightFrame")
            .Select(it => new { ViewModel = it, Parameter = it.ToBackStackEntry().Request.Parameter as CaseDetailsTabContainerViewModel.Parameter })
            .Where(it => it.Parameter != null)
            .ToList();
        // Closing same-entity frames is allowed only when the kept parameter instance is really
        // among the frames; otherwise those frames survive even when requested.
        var closeMatching = closeMatchingEntity && rightFrameDetailsViewModels.Any(it => ReferenceEquals(it.Parameter, parameterToKeep));

        var stale = rightFrameDetailsViewModels
            .Where(it =>
                !ReferenceEquals(it.Parameter, parameterToKeep) &&
                (closeMatching || it.Parameter!.EntityId != entityIdToKeep))
            .OrderByDescending(it => it.ViewModel.Metadata.Id)
            .Select(it => it.ViewModel)
            .ToList();

        foreach (var viewModel in stale)
        {
            // Closes are awaited one by one, so each finishes before the next starts.
            await Navigator.Close(viewModel);
        }
    }

    /// <summary>
    /// Reapplies the viewport to filteredCases. With no argument it reuses LastViewport, and if no
    /// viewport was ever given it does nothing.
    /// </summary>
    protected virtual void UpdateVisibleCaseList(SKRect? viewport = null)
    {
        // The scope is held for the whole method and is shared with SetVisibleCases and
        // ReconcileVisibleCases, so the applied-viewport fields always match what filteredCases
        // holds.
        using var viewportScope = viewportApplicationLock.EnterScope();

        if (viewport.HasValue)
        {
            LastViewport = viewport;
        }

        var currentViewport = LastViewport;
        if (!currentViewport.HasValue)
        {
            return;
        }

        // Skips the work only when both the viewport and the index generation are unchanged, so a
        // rebuilt index forces a reapply even for the same rectangle.
        if (lastAppliedViewport == currentViewport &&
            lastAppliedViewportIndexGeneration == caseViewportIndex.Generation)
        {
            return;
        }

        // The generation reported by this query is the one recorded, not one read separately, so
        // the marker matches the data actually applied.
        var visibleCases = caseViewportIndex.GetCases(currentViewport.Value, out var indexGeneration);
        filteredCases.Set(visibleCases);
        MarkViewportApplied(currentViewport.Value, indexGeneration);
    }

    /// <summary>
    /// Runs a fresh first-page load (page -1 in a secondary view) and replaces both lists. A null
    /// load result returns null and leaves the lists, the texts and Loaded untouched.
    /// </summary>
    protected virtual async Task<CaseListDataModel?> DoFilterListAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        // Cancelling the earlier source cancels the linked token of any filter still running, so
        // only the newest load goes on to set state.
        CancelAndDisposeFilterToken();
        filterCancellationTokenSource = new CancellationTokenSource();

        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, filterCancellationTokenSource.Token);

        var model = await LoadCaseListAsync(dc, IsSecondaryView ? -1 : 0, config: null, cts.Token);
        if (model == null) return null;

        var hasNoCases = model.Models.Count == 0;
        SummaryBarModel = model.SummaryBarModel;
        // Example: an empty result with HiddenByFiltersItemsCount 3 joins both messages with ". ".
        // An empty result with a count of 0 or no summary shows the first message only. Any
        // non-empty result gives an empty string.
        NoCasesText = hasNoCases
            ? model.SummaryBarModel is { HiddenByFiltersItemsCount: > 0 }
                ? $"{AppResources.NoCasesMatchFilteringCriteria}. {AppResources.UpdateFiltersToViewMore}"
                : AppResources.NoCasesMatchFilteringCriteria
            : string.Empty;
        HasNoCases = hasNoCases;

        cachedAllCases.Set(model.Models);
        // The index is rebuilt before the visible rows are chosen, so the secondary-view branch
        // below reads the new cases.
        RebuildCaseViewportIndex();

        // A secondary view with a known viewport shows only the cases the index finds. Otherwise
        // every loaded model is shown.
        if (IsSecondaryView && LastViewport is { } secondaryViewport)
        {
            SetVisibleCases(secondaryViewport);
        }
        else
        {
            filteredCases.Set(model.Models);
        }

        // ToggleFavoriteIfNeeded runs only on reloads after the first successful load, because
        // Loaded becomes true just after.
        if (Loaded)
        {
            ToggleFavoriteIfNeeded();
        }
            
        Loaded = true;

        return model;
    }

    protected virtual async Task RefreshLoadedCaseListPreservingOrderAsync(DataContext dc, CancellationToken ct = default)
    {
        await RefreshLoadedCaseListPreservingOrderAsync(dc, replacementIds: null, ct);
    }

    /// <summary>
    /// Reloads the pages already shown, adds any replacement cases the pages no longer hold, and
    /// updates both lists without reordering the rows that stay. If nothing is loaded yet, it falls
    /// back to a plain filter load.
    /// </summary>
    private async Task RefreshLoadedCaseListPreservingOrderAsync(
        DataContext dc,
        ISet<long>? replacementIds,
        CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        // The larger of the two counts is used, so a shown list longer than the cache still gets
        // enough pages reloaded.
        var loadedItemCount = Math.Max(cachedAllCases.Count, filteredCases.Count);
        if (loadedItemCount == 0)
        {
            await DoFilterListAsync(dc, ct);
            return;
        }

        CancelAndDisposeFilterToken();
        filterCancellationTokenSource = new CancellationTokenSource();

        CaseListDataModel? model;
        using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, filterCancellationTokenSource.Token))
        {
            model = await LoadLoadedCasePagesAsync(dc, loadedItemCount, cts.Token);
            // A null load returns early, leaving the lists, the texts and Loaded as they were.
            if (model == null) return;

            await AddMissingReplacementCasesAsync(dc, model, replacementIds, cts.Token);

            var hasNoCases = model.Models.Count == 0;
            SummaryBarModel = model.SummaryBarModel;
            NoCasesText = hasNoCases
                ? model.SummaryBarModel is { HiddenByFiltersItemsCount: > 0 }
                    ? $"{AppResources.NoCasesMatchFilteringCriteria}. {AppResources.UpdateFiltersToViewMore}"
                    : AppResources.NoCasesMatchFilteringCriteria
                : string.Empty;
            HasNoCases = hasNoCases;

            // The replacement ids are passed on so those entries can take the place of their old
            // rows while the rest keep their order.
            cachedAllCases.SetPreservingCurrentOrder(model.Models, replacementIds);
            RebuildCaseViewportIndex();

            if (IsSecondaryView && LastViewport is { } secondaryViewport)
            {
                // The visible rows are edited in place rather than reset, which keeps unchanged
                // rows where they are.
                ReconcileVisibleCases(secondaryViewport);
            }
            else
            {
                filteredCases.SetPreservingCurrentOrder(model.Models, replacementIds);
            }

            if (Loaded)
            {
                ToggleFavoriteIfNeeded();
            }

            Loaded = true;
        }
    }

    /// <summary>
    /// Gathers the replacement ids that either list reports missing from the reloaded models, then
    /// loads those cases by id. Only returned models whose id was asked for are appended. With no
    /// missing ids, or nothing loaded, the model stays as it was.
    /// </summary>
    private async Task AddMissingReplacementCasesAsync(
        DataContext dc,
        CaseListDataModel model,
        ISet<long>? replacementIds,
        CancellationToken ct)
    {
        var missingReplacementIds = cachedAllCases.GetMissingReplacementIds(model.Models, replacementIds);
        missingReplacementIds.UnionWith(filteredCases.GetMissingReplacementIds(model.Models, replacementIds));
        if (missingReplacementIds.Count == 0)
        {
            return;
        }

        var replacementModels = await LoadCaseListModelsByIdsAsync(dc, missingReplacementIds, ct);
        if (replacementModels.Count == 0)
        {
            return;
        }

        model.Models = model.Models.Concat(
            replacementModels.Where(replacementModel => missingReplacementIds.Contains(replacementModel.Id)))
            .ToArray();
    }

    private async Task<CaseListDataModel?> LoadLoadedCasePagesAsync(DataContext dc, int loadedItemCount, CancellationToken ct)
    {
        // Example: with PageSize 50, 120 loaded items and CurrentPage 1, Ceiling(2.4) is 3 and
        // Max(2, 3) is 3, so pages 0 to 2 are reloaded. A secondary view makes a single load with
        // page -1.
        var pageCount = IsSecondaryView
            ? 1
            : Math.Max(
                CurrentPage + 1,
                Math.Max(1, (int)Math.Ceiling(loadedItemCount / (double)PageSize)));
        var refreshedModels = new List<CaseListModel>();
        CaseListDataModel? firstModel = null;

        for (var page = 0; page < pageCount; page++)
        {
            var pageModel = await LoadCaseListAsync(dc, IsSecondaryView ? -1 : page, config: null, ct);
            if (pageModel == null) return null;

            firstModel ??= pageModel;
            refreshedModels.AddRange(pageModel.Models);

            // A page shorter than PageSize means no more data, so the loop stops early instead of
            // asking for empty pages.
            if (IsSecondaryView || pageModel.Models.Count < PageSize)
            {
                break;
            }
        }

        // The first page's model keeps its summary, and its Models are replaced by the rows of all
        // loaded pages in page order.
        if (firstModel != null)
        {
            firstModel.Models = refreshedModels;
        }
        return firstModel;
    }

    /// <summary>
    /// The viewport index is rebuilt from the cache only in a secondary view; in a primary view it
    /// is left as it was.
    /// </summary>
    private void RebuildCaseViewportIndex()
    {
        if (IsSecondaryView)
        {
            caseViewportIndex.Rebuild(cachedAllCases.Items);
        }
    }

    /// <summary>
    /// Replaces filteredCases wholesale with the index hits, under the same lock scope as
    /// UpdateVisibleCaseList.
    /// </summary>
    private void SetVisibleCases(SKRect viewport)
    {
        using var viewportScope = viewportApplicationLock.EnterScope();
        var visibleCases = caseViewportIndex.GetCases(viewport, out var indexGeneration);
        filteredCases.Set(visibleCases);
        MarkViewportApplied(viewport, indexGeneration);
    }

    /// <summary>
    /// Brings filteredCases to the index's result for the viewport through in-place edits. Example:
    /// rows [A, B, C] with visible cases [C, A]. The first pass drops B, giving [A, C]. At position
    /// 0, C is moved ahead of A, giving [C, A]. At position 1, A already matches.
    /// </summary>
    private void ReconcileVisibleCases(SKRect viewport)
    {
        using var viewportScope = viewportApplicationLock.EnterScope();
        var visibleCases = caseViewportIndex.GetCases(viewport, out var indexGeneration);
        var visibleCaseIds = new HashSet<long>(visibleCases.Count);
        foreach (var visibleCase in visibleCases)
        {
            visibleCaseIds.Add(visibleCase.Id);
        }

        filteredCases.Edit(list =>
        {
            // Removal runs from the end, so removing a row never shifts the rows still to be
            // checked.
            for (var index = list.Count - 1; index >= 0; index--)
            {
                if (!visibleCaseIds.Contains(list[index].Id))
                {
                    list.RemoveAt(index);
                }
            }

            // After the removals, position by position either keep the matching row (swapping in
            // the new instance if it differs) or move the visible case there (taking out any later
            // row with its id), so the list follows the index's order with as few change
            // notifications as possible.
            for (var index = 0; index < visibleCases.Count; index++)
            {
                var visibleCase = visibleCases[index];
                if (index < list.Count && list[index].Id == visibleCase.Id)
                {
                    if (!ReferenceEquals(list[index], visibleCase))
                    {
                        list[index] = visibleCase;
                    }
                }
                else
                {
                    // The search starts after index because earlier positions already hold their
                    // final cases.
                    for (var laterIndex = index + 1; laterIndex < list.Count; laterIndex++)
                    {
                        if (list[laterIndex].Id == visibleCase.Id)
                        {
                            list.RemoveAt(laterIndex);
                            break;
                        }
                    }

                    list.Insert(index, visibleCase);
                }
            }
        });
        MarkViewportApplied(viewport, indexGeneration);
    }

    /// <summary>
    /// Records what was applied so UpdateVisibleCaseList can skip an identical reapply.
    /// </summary>
    private void MarkViewportApplied(SKRect viewport, int indexGeneration)
    {
        lastAppliedViewport = viewport;
        lastAppliedViewportIndexGeneration = indexGeneration;
    }

    /// <summary>
    /// Inside one data action it resets grouping, sorting, paging and every filter to their
    /// defaults, then refreshes the case-state filter, the buttons and the production-cell filter,
    /// and reloads the list. If no user is found, nothing changes.
    /// </summary>
    private async Task DoResetFiltersToDefaultAsync(CancellationToken ct = default)
    {
        await DataActionExecutor.Run(async (dc, ct) =>
        {
            var user = await dc.GetUserAsync(HasUserSession, ct);
            if (user == null) return;

            Grouping = GetDefaultGrouping(user);
            // The default grouping is written to the session only when PersistGroupingSelection is
            // set.
            SaveGroupingIfPersistent(Grouping);

            ScreenParameter.FilterByCurrentUserUpdates = false;
            SortItem = "Due";
            SortAscending = true;
            CurrentPage = 0;

            // Reset defaults
            ContractIds = DefaultContractIds;
            SrCategoryIds = [];
            PriorityIds = [];
            SymptomIds = [];
            SystemIds = [];
            LocationIds = [];
            AssigneeIds = [];
            CreatedDays = 0;
            UpdatedOnDays = 0;
            DueDate = DueDate.All;

            // These updates run after the values are reset so they see the defaults, and the
            // reload runs last so it uses all of them.
            await UpdateCaseStateFilterAsync(dc, ct);
            await UpdateAllButtonsAsync(dc, ct);

            await UpdateProductionCellFilter(dc, ct: ct);

            // Reload DB
            await DoFilterListAsync(dc, ct);
        }, ct);
    }

        /// <summary>
        /// Posts an analytics event, then runs a UserCases data load under the authentication
        /// handler with the current session.
        /// </summary>
        private async Task DoSynchronizeUserCasesAsync(CancellationToken ct = default)
        {
            await EventBus.PostAnalyticsEvent(GetType(), "SynchronizeUserCases", nameof(DoSynchronizeUserCasesAsync));

            var config = new DataLoadConfiguration
            {
                DataLoaderType = DataLoader.DataLoaderType.UserCases,
                HasUserSession = HasUserSession
            };

            await DataLoadExecutor.RunWithAuthenticationHandler(config, ct);
        }

        /// <summary>
        /// Does nothing when there is no source or it is already cancelled. Otherwise it cancels,
        /// disposes and clears the source, so the next filter creates a new one.
        /// </summary>
        private void CancelAndDisposeFilterToken()
        {
            if (filterCancellationTokenSource == null || filterCancellationTokenSource.IsCancellationRequested)
            {
                return;
            }
            
            filterCancellationTokenSource.Cancel();
            filterCancellationTokenSource.Dispose();
            filterCancellationTokenSource = null;
        }

    /// <summary>
    /// Grouping and custom dates are first read from the user session. Saved screen-parameter
    /// filters then override them; without saved filters, the default contracts and a system name
    /// from the device container are used. Selection, sorting and buttons are set last in either
    /// case.
    /// </summary>
    protected virtual async Task RestoreFiltersFromParameterAsync(DataContext dc, CancellationToken ct)
    {
        RestoreGrouping();
        RestoreCustomCreatedDate();
        RestoreCustomUpdatedOnDate();

        //NOTE: Need to restore whatever is saved in the ScreenParameter, not what is in the UserSession
        if (ScreenParameter.Filters.Any())
        {
            // A saved Grouping entry overrides the value just read from the session; without one,
            // the session value stays.
            var grouping = ScreenParameter.Filters.GetOrDefault("Grouping", _ => null)?.FirstOrDefault();
            if (grouping != null)
            {
                Grouping = (EntityGrouping)grouping;
            }

            ContractIds = await ScreenParameter.GetIdsForKey<Contract>(dc, "Contract", ct);
            SrCategoryIds = await ScreenParameter.GetIdsForKey<SRCategory>(dc, "Category", ct);
            SrStateIds = await ScreenParameter.GetIdsForKey<SRState>(dc, "Status", ct);
            PriorityIds = await ScreenParameter.GetIdsForKey<Priority>(dc, "Priority", ct);
            SymptomIds = await ScreenParameter.GetIdsForKey<Symptom>(dc, "Issue", ct);
            SystemIds = await ScreenParameter.GetIdsForKey<Device>(dc, "System", ct);
            LocationIds = await ScreenParameter.GetIdsForKey<Location>(dc, "Location", ct);
            AssigneeIds = await ScreenParameter.GetIdsForKey<User>(dc, "Assignee", ct);

            // A missing key yields an empty set, so FirstOrDefault gives 0, the same value the
            // reset uses.
            CreatedDays = ScreenParameter.Filters.GetOrDefault("Created", _ => new HashSet<long>()).FirstOrDefault();
            UpdatedOnDays = ScreenParameter.Filters.GetOrDefault("Updated", _ => new HashSet<long>()).FirstOrDefault();
            var dueDate = ScreenParameter.Filters.GetOrDefault("Due", _ => null)?.FirstOrDefault();
            if (dueDate != null)
            {
                DueDate = (DueDate)dueDate;
            }

            // A blank title or one equal to "System" falls back to the all-systems text, which is
            // passed to the resolver.
            var systemName = string.IsNullOrWhiteSpace(SystemButtonTitle) || string.Equals(SystemButtonTitle, "System")
                ? AppResources.AllSystemsInternal
                : SystemButtonTitle;

            // The result goes to the systemName field, not to the local of the same name declared
            // above.
            this.systemName = await PickerTitleResolver.GetHierarchicalEntityName<Device>(dc, SystemIds, systemName, ct);
        }
        else
        {
            ContractIds = DefaultContractIds;
            // A valid device container with a system id supplies its short name; any other
            // container gives the default menu text.
            systemName = $"{(ScreenParameter.DeviceContainer is { IsValidSystem: true, SystemId: not null }
                ? ScreenParameter.DeviceContainer.ShortName
                : AppResources.MenuDefaultDeviceContainer)}";
            
            await UpdateCaseStateFilterAsync(dc, ct);
        }

        SelectedEntityId = await GetSelectedEntityId<SR>(dc, ScreenParameter.SidebarId, ct);

        // Without saved sorting, the list sorts by "Due" ascending; saved sorting with no name
        // also uses "Due".
        if (ScreenParameter.Sorting != null)
        {
            SortItem = ScreenParameter.Sorting.Name ?? "Due";
            SortAscending = ScreenParameter.Sorting.Ascending;
        }
        else
        {
            SortItem = "Due";
            SortAscending = true;
        }

        await UpdateAllButtonsAsync(dc, ct);
    }

    protected virtual void RestoreCustomCreatedDate()
    {
        CreatedDaysCustomDate = HasUserSession.GetCaseListingCustomCreatedDateValue();
    }

    protected virtual void SaveCustomCreatedDate(DateTime? customCreatedDate)
    {
        HasUserSession.SetCaseListingCustomCreatedDateValue(customCreatedDate);
    }

    protected virtual void RestoreCustomUpdatedOnDate()
    {
        UpdatedDaysCustomDate = HasUserSession.GetCaseListingCustomUpdatedDateValue();
    }

    protected virtual void SaveCustomUpdatedOnDate(DateTime? customUpdatedOnDate)
    {
        HasUserSession.SetCaseListingCustomUpdatedDateValue(customUpdatedOnDate);
    }

    protected virtual void RestoreGrouping()
    {
        Grouping = HasUserSession.GetCaseListingGroupingValue();
    }

    protected virtual void SaveGrouping(EntityGrouping grouping)
    {
        HasUserSession.SetCaseListingGroupingValue(grouping);
    }

    /// <summary>
    /// Writes the grouping to the session only when the view keeps its grouping choice; otherwise
    /// the choice lasts for this view alone.
    /// </summary>
    protected void SaveGroupingIfPersistent(EntityGrouping grouping)
    {
        if (PersistGroupingSelection)
        {
            SaveGrouping(grouping);
        }
    }

    protected virtual bool IsGroupingSet()
    {
        return HasUserSession.IsCaseListingGroupingValueSet();
    }
}
