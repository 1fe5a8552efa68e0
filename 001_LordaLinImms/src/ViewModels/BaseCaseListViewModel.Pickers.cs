/*
 * Drives the case list's filter and sort pickers and two data helpers. Each picker method logs an
 * analytics event, opens a picker through Navigator, writes the choice into the view model's
 * filter properties, refreshes the related button title, and then starts DoFilterListAsync in the
 * background without awaiting it. The helpers find the configuration categories whose names
 * LotoCategoryResolver returns, and reload specific cases by id through LoadCaseListAsync while
 * keeping paging state unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

public abstract partial class BaseCaseListViewModel<TParameter> : ScreenViewModelWithContractFilter<TParameter>, IViewModelWithEntityDetails, IInfiniteScrollLoader, IExportableListViewModel
    where TParameter : BaseCaseListParameter, new()
{
    internal async Task DoShowDueDatePickerAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "BaseCaseListViewShowDueDatePicker", nameof(DoShowDueDatePickerAsync));
        
        var pickerItems = new List<ItemPickerListViewModel.PickerItem>
        {
            new(0, AppResources.Today),
            new(1, AppResources.PastDue),
            new(2, AppResources.All)
        };

        // Holds the single selected id. An empty selection yields 0, which the switch below maps
        // to Today.
        var gender = (await PickerFilterSelectionResolver.GetFilterSelectionsAsync(
            Navigator,
            new PickerConfig
            {
                Title = AppResources.DueDate,
                SelectedIds = new HashSet<long>{(long)DueDate},
                Items = pickerItems,
                IsSingleValue = true,
                CanClearValue = false,
                AccessibilityIdentifier = AppConstants.CaseListDueDateFilterButtonIdentifier
            },
            ct)).FirstOrDefault();
        
        // Ids 0 to 2 map back to the matching DueDate value, and any other id throws
        // ArgumentOutOfRangeException, so the item ids above and this switch must stay in step.
        DueDate = gender switch
        {
            0 => DueDate.Today,
            1 => DueDate.PastDue,
            2 => DueDate.All,
            _ => throw new ArgumentOutOfRangeException()
        };

        UpdateDueDateButtonTitle();

        // The reload is not awaited, so the picker method returns at once. It runs under
        // DisposeToken rather than ct, which ties it to the view model's lifetime instead of this
        // picker call.
        DataActionExecutor.Run(DoFilterListAsync, DisposeToken).RunAndForget(false);
    }

    internal async Task DoShowSortPickerAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "BaseCaseListViewShowSortPicker", nameof(DoShowSortPickerAsync));

        var sortItems = new List<ItemSortListViewModel.SortItem>
        {
            new("Created"),
            new("Due"),
            new("Priority"),
            new("Status"),
            new("Updated")
        };
        
        var parameter = new ItemSortListViewModel.Parameter
        {
            SelectedItem = new ItemSortListViewModel.SortSelectedItem(SortItem, SortAscending),
            Items = sortItems
        };
        
        var options = ViewPresenterOptionsProvider.GetOptions(null, AppConstants.CaseListSortButtonIdentifier);
        // A null result from Navigate skips the block, leaving the sort unchanged.
        if (await Navigator.Navigate<ItemSortViewModel, ItemSortListViewModel.Parameter>(parameter, options, ct) is { } sortViewModel)
        {
            var sort = await sortViewModel.Result;
            // A null result or a blank name counts as a cancel: the sort fields keep their values
            // and no reload starts.
            if (sort != null && !string.IsNullOrWhiteSpace(sort.Name))
            {
                SortItem = sort.Name;
                SortAscending = sort.Ascending;
                DataActionExecutor.Run(DoFilterListAsync, DisposeToken).RunAndForget(false);
            }
        }
    }

    internal async Task DoShowUpdatedOnPickerAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "BaseCaseListViewShowUpdatedOnPicker", nameof(DoShowUpdatedOnPickerAsync));

        // Item ids are day counts (1, 7, 30). long.MaxValue marks the custom-date item, whose
        // label shows the stored date when one is set, and whose callback stores the picked date.
        var pickerItems = new List<ItemPickerListViewModel.PickerItem>
        {
            new(1, AppResources.Last24Hours),
            new(7, AppResources.Last7Days),
            new(30, AppResources.Last30Days),
            new ItemPickerListViewModel.DatePickerItem(
                long.MaxValue, 
                UpdatedDaysCustomDate?.ToShortDateString() ?? AppResources.CustomDate,
                UpdatedDaysCustomDate,
                updatedDaysCustomDate => UpdatedDaysCustomDate = updatedDaysCustomDate)
        };

        var updatedOnIds = await PickerFilterSelectionResolver.GetFilterSelectionsAsync(
            Navigator,
            new PickerConfig
            {
                Title = "Updated",
                SelectedIds = UpdatedOnDays <= 0 ? [] : [UpdatedOnDays],
                Items = pickerItems,
                IsSingleValue = true,
                AccessibilityIdentifier = AppConstants.CaseListUpdatedOnFilterButtonIdentifier
            },
            ct);
        
        // A cleared selection yields 0, which turns the filter off.
        UpdatedOnDays = updatedOnIds.FirstOrDefault();
            
        // Picking any fixed range, such as 7, drops a previously chosen custom date, so only the
        // custom item keeps one.
        if (UpdatedOnDays != long.MaxValue)
            UpdatedDaysCustomDate = null;

        // Runs even when the date is null, so a cleared custom date is saved as well.
        SaveCustomUpdatedOnDate(UpdatedDaysCustomDate);
        
        SetUpdatedOnTitle();

        DataActionExecutor.Run(DoFilterListAsync, DisposeToken).RunAndForget(false);
    }

    internal async Task<HashSet<long>> GetLotoSrCategoryIdsAsync(DataContext dc, CancellationToken ct)
    {
        var instanceSetting = await InstanceSettingQueries.GetInstanceSettingAsync(dc, ct);
        // Both sides are compared in lower case, so a configured "Lockout" matches a category
        // named "LOCKOUT". Only Configuration categories with a non-null name can match.
        var lotoCategoryNames = LotoCategoryResolver.GetLotoCategoryNames(instanceSetting).Select(name => name.ToLowerInvariant()).ToHashSet();

        return await dc.Set<SRCategory>()
            .Where(category => category.Type == MaintenanceCategoryType.Configuration
                            && category.Name != null
                            && lotoCategoryNames.Contains(category.Name.ToLower()))
            .Select(category => category.Id)
            .ToHashSetAsync(ct);
    }

    internal async Task<ICollection<CaseListModel>> LoadCaseListByIdAsync(DataContext dc, ISet<long> caseIds, CancellationToken ct)
    {
        CaseListModel[]? dbModels;
        // LoadCaseListAsync runs with the paging fields of the infinite-scroll list in place. They
        // are saved here and restored in finally, so this lookup leaves CurrentPage and
        // CanLoadMore as they were, even when the load throws.
        var currentPage = CurrentPage;
        var canLoadMore = CanLoadMore;
        try
        {
            dbModels = (await LoadCaseListAsync(dc, -1, null, ct))?.Models
                .Where(model => caseIds.Contains(model.Id))
                .ToArray();
        }
        finally
        {
            CurrentPage = currentPage;
            CanLoadMore = canLoadMore;
        }
        
        // Returns an empty collection rather than null when the load gives no result.
        return dbModels ?? ArraySegment<CaseListModel>.Empty;
    }
}
