/*
 * Drives the filter pickers of the device task list and keeps their button titles in step with the
 * filter fields. Each Show method posts an analytics event, opens a picker with the current
 * selection, and stores the result in a filter field. It then calls OnFilterInputChanged so paging
 * stops and the selectable ids clear, refreshes the button title and reloads the list from page 0.
 * Some pickers go through shared base helpers, while the user and status pickers call the
 * navigator directly and start the reload fire-and-forget. Mapping helpers translate between
 * picker Ids and the FormFilter and TaskStatus values, and UpdateAllButtons recomputes every title
 * after filters are restored or reset.
 */
using System.ComponentModel;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.ViewModels;

public sealed partial class DeviceTaskListViewModel
{
    /// <summary>
    /// Clearing the selectable ids and setting CanLoadMore to false stops LoadMoreAsync from
    /// appending a page of the old result while the page 0 reload for the new filter runs.
    /// </summary>
    private void OnFilterInputChanged()
    {
        ((IIsSelectable)this).UpdateAllSelectableIds([]);
        CanLoadMore = false;
    }

    private Task DoShowContractPickerAsync(CancellationToken ct)
        => ShowPickerWithDbQueryAsync<Contract>(
            analyticsEvent: "DeviceTaskListViewShowContractPicker"
            , titleKey: "Contract"
            , pluralLabel: AppResources.Contracts
            , accessibilityId: AppConstants.DeviceTaskListContractFilterButtonIdentifier
            , currentSelection: ContractIds
            , getItems: async (_, ct2) =>
            {
                // An empty contract list is logged and yields an empty picker instead of an error.
                var contracts = await DoGetContractsAsync(ct2);
                if (contracts.Count == 0)
                {
                    Logger.LogWarning("Contracts not found");
                    return [];
                }

                // Contracts are sorted by name before they become (Id, Name) picker items.
                return contracts.OrderBy(it => it.Name).Distinct().Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name)).ToList();
            }
            , updateSelection: ids => ContractIds = ids
            , updateButtonTitle: title => ContractButtonTitle = title
            , refreshList: (dc, ct2) => DoFilterListAsync(dc, 0, ct2)
            , postSelectionAction: OnFilterInputChanged
            , isSingleValue: true
            , defaultIds: DefaultContractIds
            , ct: ct);

    private Task DoShowLocationPickerAsync(CancellationToken ct)
        => ShowHierarchicalPickerAsync<LocationPickerViewModel, Location>(
            analyticsEvent: "BaseTaskListViewShowLocationPicker"
            , titleKey: "Location"
            , pluralLabel: AppResources.Locations
            , accessibilityId: AppConstants.DeviceTaskListLocationFilterButtonIdentifier
            , currentSelection: locationIds
            , pickerContext: null
            , updateSelection: ids =>
            {
                // Unlike the contract picker, this one clears paging inside updateSelection itself
                // instead of passing a postSelectionAction.
                locationIds = ids;
                OnFilterInputChanged();
            }
            , updateButtonTitle: title => LocationButtonTitle = title
            , refreshList: (dc, ct2) => DoFilterListAsync(dc, 0, ct2)
            , ct: ct);

    /// <summary>
    /// A single-value user picker; a selection is applied before the title and list reload, which
    /// run in the background.
    /// </summary>
    private async Task DoShowUpdatedByPickerAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "DeviceTaskListViewShowUpdatedByPicker");

        var users = await DataActionExecutor.Run((dc, ct2) => dc.GetUsersForItemPickerListAsync(ct2), ct);

        var selectedIds = await Navigator.GetFilterSelectionsAsync(new PickerConfig
        {
            Title = "Updated By",
            SelectedIds = updatedByIds,
            Items = users,
            IsSingleValue = true,
            AccessibilityIdentifier = AppConstants.DeviceTaskListUpdatedByFilterButtonIdentifier
        }, ct);

        // The field is assigned before the background work starts, so the reload reads the new
        // selection.
        updatedByIds = selectedIds;
        OnFilterInputChanged();
        // Runs under DisposeToken, not the command's token, and is not awaited, so the command
        // finishes while the title lookup and the reload continue for the view model's lifetime.
        DataActionExecutor.Run(async (dc, ct) =>
        {
            // With no user the title is "Updated By"; with one user it is that user's name; with
            // three users it is "3" followed by the Assignees resource text.
            UpdatedByButtonTitle = await GetUpdatedButtonTitle<User>(dc, updatedByIds, "Updated By", AppResources.Assignees, ct);
            await DoFilterListAsync(dc, 0, ct);
        }, DisposeToken).RunAndForget();
    }

    /// <summary>
    /// Mirrors the updated-by picker but writes completedByIds and the completed-by title.
    /// </summary>
    private async Task DoShowCompletedByPickerAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "DeviceTaskListViewShowCompletedByPicker");

        var users = await DataActionExecutor.Run((dc, ct2) => dc.GetUsersForItemPickerListAsync(ct2), ct);

        var selectedIds = await Navigator.GetFilterSelectionsAsync(new PickerConfig
        {
            Title = "Completed By",
            SelectedIds = completedByIds,
            Items = users,
            IsSingleValue = true,
            AccessibilityIdentifier = AppConstants.DeviceTaskListCompletedByFilterButtonIdentifier
        }, ct);

        completedByIds = selectedIds;
        OnFilterInputChanged();

        DataActionExecutor.Run(async (dc, ct) =>
        {
            CompletedByButtonTitle = await GetUpdatedButtonTitle<User>(dc, completedByIds, "Completed By", AppResources.Assignees, ct);
            await DoFilterListAsync(dc, 0, ct);
        }, DisposeToken).RunAndForget();
    }

    /// <summary>
    /// A multi-select picker, since IsSingleValue is not set, whose items are limited to statuses
    /// present in local data.
    /// </summary>
    private async Task DoShowStatePickerAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "DeviceTaskListViewShowStatePicker");

        var items = await GetTaskStatesAsync(ct);

        var config = new PickerConfig
        {
            Title = "Status",
            SelectedIds = GetSelectedStateIds(), 
            Items = items,
            AccessibilityIdentifier = AppConstants.DeviceTaskListStateFilterButtonIdentifier
        };

        var selectedIds = await Navigator.GetFilterSelectionsAsync(config, ct);

        // Unknown picker Ids throw here, but the items come only from GetTaskStates, so a returned
        // Id is one of the five it defines.
        taskStateIds = SetSelectedStateIds(selectedIds);
        // The status title is computed locally, so unlike the user pickers it needs no database
        // context.
        SetStateButtonTitle();
        OnFilterInputChanged();

        // Only the reload needs the database; it runs fire-and-forget under DisposeToken.
        DataActionExecutor.Run((dc, ct) => DoFilterListAsync(dc, 0, ct), DisposeToken).RunAndForget();
    }

    private Task DoShowTemplatePickerAsync(CancellationToken ct)
        => ShowPickerWithDbQueryAsync<TaskTemplateType>(
            analyticsEvent: "DeviceTaskListViewShowTemplatePicker"
            , titleKey: "Task Template"
            , pluralLabel: AppResources.TaskTemplates
            , accessibilityId: AppConstants.DeviceTaskListTemplateFilterButtonIdentifier
            , currentSelection: taskTemplateTypeIds
            , getItems: (dc, ct2) => dc.GetDeviceTaskTemplateTypesForItemPickerListAsync(ct2)
            , updateSelection: ids => taskTemplateTypeIds = ids
            , updateButtonTitle: title => TemplateButtonTitle = title
            , refreshList: (dc, ct2) => DoFilterListAsync(dc, 0, ct2)
            , postSelectionAction: OnFilterInputChanged
            , defaultIds: null
            , ct: ct);

    /// <summary>
    /// Single-value picker for a completion window; its selection Id is a day count, or
    /// long.MaxValue for a custom date.
    /// </summary>
    private Task DoShowCompletedOnPickerAsync(CancellationToken ct)
        => ShowPickerWithLocalDataAsync(
            analyticsEvent: "DeviceTaskListViewShowCompletedOnPicker"
            , titleKey: "Completed On"
            , accessibilityId: AppConstants.DeviceTaskListCompletedOnFilterButtonIdentifier
            , currentSelection: completedOnDays <= 0L ? new HashSet<long>() : new HashSet<long> {completedOnDays}
            , getItems: () => new List<ItemPickerListViewModel.PickerItem>(4)
            {
                new(1L, AppResources.Last24Hours)
                , new(7L, AppResources.Last7Days)
                , new(30L, AppResources.Last30Days)
                , new ItemPickerListViewModel.DatePickerItem(long.MaxValue, completedDaysCustomDate?.ToShortDateString() ?? AppResources.CustomDate, completedDaysCustomDate, updatedDate => completedDaysCustomDate = updatedDate)
            }
            , updateSelection: ids =>
            {
                // An empty selection gives 0, which SetCompletedOnTitle shows as "Completed On".
                completedOnDays = ids.FirstOrDefault();

                // Any choice other than the custom item drops the custom date, and the null is
                // then saved, which clears it in the session as well.
                if (completedOnDays != long.MaxValue)
                    completedDaysCustomDate = null;

                SaveCustomCompletedOnDate(completedDaysCustomDate);
            }
            , updateButtonTitle: SetCompletedOnTitle
            , refreshList: (dc, ct2) =>
            {
                // This helper takes no postSelectionAction, so paging is cleared here just before
                // the reload.
                OnFilterInputChanged();
                return DoFilterListAsync(dc, 0, ct2);
            }
            , isSingleValue: true
            , ct: ct);

    /// <summary>
    /// Ids 0, 1 and 2 match the numeric values of FormFilter.All, Forms and NoForms.
    /// </summary>
    private Task DoShowFormFilterPickerAsync(CancellationToken ct)
        => ShowPickerWithLocalDataAsync(
            analyticsEvent: "DeviceTaskListViewShowFormPicker"
            , titleKey: "All Tasks"
            , accessibilityId: AppConstants.DeviceTaskListFormFilterButtonIdentifier
            , currentSelection: GetSelectedFormFilter()
            , getItems: () => new List<ItemPickerListViewModel.PickerItem>(3)
            {
                new(0L, AppResources.All)
                , new(1L, AppResources.Forms)
                , new(2L, AppResources.NoForms)
            }
            , updateSelection: ids => formFilter = SetSelectedFormFilter(ids)
            , updateButtonTitle: SetFormTypeButtonTitle
            , refreshList: (dc, ct2) =>
            {
                OnFilterInputChanged();
                return DoFilterListAsync(dc, 0, ct2);
            }
            , isSingleValue: true
            , ct: ct);

    private Task DoShowSystemPickerAsync(CancellationToken ct)
        => ShowHierarchicalPickerAsync<SystemPickerViewModel, Device>(
            analyticsEvent: "DeviceTaskListViewShowSystemPicker"
            , titleKey: "System"
            , pluralLabel: AppResources.Systems
            , accessibilityId: AppConstants.DeviceTaskListSystemFilterButtonIdentifier
            , currentSelection: systemIds
            , pickerContext: null
            , updateSelection: ids =>
            {
                systemIds = ids;
                OnFilterInputChanged();
            }
            , updateButtonTitle: title => SystemButtonTitle = title
            , refreshList: (dc, ct2) => DoFilterListAsync(dc, 0, ct2)
            , ct: ct);

    /// <summary>
    /// Always returns a set of one element; a FormFilter value outside the three known ones throws.
    /// </summary>
    private HashSet<long> GetSelectedFormFilter()
        => new()
        {
            formFilter switch
            {
                FormFilter.All => 0,
                FormFilter.Forms => 1,
                FormFilter.NoForms => 2,
                _ => throw new InvalidEnumArgumentException("taskStateIds.state")
            }
        };

    /// <summary>
    /// Only the first Id counts, which is enough because the picker is single-value; an empty
    /// selection means All, and any Id other than 0, 1 or 2 throws.
    /// </summary>
    private static FormFilter SetSelectedFormFilter(ISet<long> selectedIds)
    {
        ArgumentNullException.ThrowIfNull(selectedIds, nameof(selectedIds));

        if (!selectedIds.Any())
            return FormFilter.All;
        
        return selectedIds.First() switch
        {
            0 => FormFilter.All,
            1 => FormFilter.Forms,
            2 => FormFilter.NoForms,
            _ => throw new InvalidOperationException("selectedIds.selectedId")
        };
    }

    /// <summary>
    /// Maps each stored status to its picker Id; it covers eight statuses, and any other value
    /// throws.
    /// </summary>
    private HashSet<long> GetSelectedStateIds()
    {
        var selectedIds = new HashSet<long>();

        foreach (var state in taskStateIds)
            selectedIds.Add(state switch
            {
                TaskStatus.Completed => 4L
                , TaskStatus.Open => 0L
                , TaskStatus.InProgress => 1L
                , TaskStatus.Paused => 2L
                , TaskStatus.UnableToPerform => 7L
                , TaskStatus.PendingApproval => 3L,
                TaskStatus.Approved => 5L,
                TaskStatus.Rejected => 6L,
                _ => throw new InvalidEnumArgumentException("taskStateIds.state")
            });

        return selectedIds;
    }

    /// <summary>
    /// An empty selection returns an empty set, meaning no status filter; only Ids 4, 0, 1, 2 and 7
    /// are accepted, and any other throws.
    /// </summary>
    private static HashSet<TaskStatus> SetSelectedStateIds(ISet<long> selectedIds)
    {
        ArgumentNullException.ThrowIfNull(selectedIds, nameof(selectedIds));

        if (!selectedIds.Any())
            return [];

        var taskStates = new HashSet<TaskStatus>();

        foreach (var selectedId in selectedIds)
            taskStates.Add(selectedId switch
            {
                4 => TaskStatus.Completed
                , 0 => TaskStatus.Open
                , 1 => TaskStatus.InProgress
                , 2 => TaskStatus.Paused
                , 7 => TaskStatus.UnableToPerform
                , _ => throw new InvalidOperationException("selectedIds.selectedId")
            });

        return taskStates;
    }

    /// <summary>
    /// Builds a filter button title from the selected ids. No ids gives emptyTitle; two or more
    /// give the count with the plural label, for example "2 Assignees". Exactly one triggers a
    /// database lookup of that entity's name, which throws if the entity is gone.
    /// </summary>
    private static async Task<string> GetUpdatedButtonTitle<TEntity>(DbContext dc
        , HashSet<long> selectedIds
        , string emptyTitle
        , string multipleSelectionTitle
        , CancellationToken ct = default)
        where TEntity : DataEntity, INamed
    {
        ArgumentNullException.ThrowIfNull(selectedIds, nameof(selectedIds));
        ArgumentNullException.ThrowIfNull(emptyTitle, nameof(emptyTitle));
        ArgumentNullException.ThrowIfNull(multipleSelectionTitle, nameof(multipleSelectionTitle));

        switch (selectedIds.Count)
        {
            case 0:
                return emptyTitle;
            case > 1:
                return $"{selectedIds.Count} {multipleSelectionTitle}";
        }

        var entity = await GetDataEntityAsync<TEntity>(dc, selectedIds.First(), ct);
        return entity?.Name ?? throw new InvalidOperationException(nameof(entity));
    }

    private void SetStateButtonTitle()
    {
        // No statuses shows "Status", one shows its readable name, and for example three shows "3"
        // followed by the TaskStatuses resource text.
        StateButtonTitle = taskStateIds.Count switch
        {
            0 => "Status",
            1 => taskStateIds.First().ToReadableString(),
            _ => $"{taskStateIds.Count} {AppResources.TaskStatuses}"
        };
    }

    private void SetCompletedOnTitle()
    {
        // A value of 0 means no window; long.MaxValue shows the custom date only when one is set.
        switch (completedOnDays)
        {
            case 0:
                CompletedOnButtonTitle = "Completed On";
                return;
            case long.MaxValue when completedDaysCustomDate is { } value:
                CompletedOnButtonTitle = value.ToShortDateString();
                return;
        }

        var completedOnTimeSpan = TimeSpanToString(completedOnDays);
        // When the value matches no known window (for example long.MaxValue without a date), the
        // previous title is kept instead of being blanked.
        CompletedOnButtonTitle = string.IsNullOrEmpty(completedOnTimeSpan) ? CompletedOnButtonTitle : completedOnTimeSpan;
    }

    /// <summary>
    /// Only 1, 7 and 30 have labels; every other value yields an empty string, which callers treat
    /// as no label.
    /// </summary>
    private static string TimeSpanToString(long timeSpan)
    {
        return timeSpan switch
        {
            1 => AppResources.Last24Hours,
            7 => AppResources.Last7Days,
            30 => AppResources.Last30Days,
            _ => string.Empty
        };
    }

    /// <summary>
    /// A FormFilter outside the three defined values throws.
    /// </summary>
    private void SetFormTypeButtonTitle()
    {
        FormTypeButtonTitle = formFilter switch
        {
            FormFilter.All => AppResources.All,
            FormFilter.Forms => AppResources.Forms,
            FormFilter.NoForms => AppResources.NoForms,
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    /// <summary>
    /// Recomputes every filter title after restore or reset: the local ones first, then the
    /// database-backed ones one after another on the same context, since each awaits a lookup.
    /// </summary>
    private async Task UpdateAllButtons(DataContext dc, CancellationToken ct = default)
    {
        SetCompletedOnTitle();
        SetStateButtonTitle();
        SetFormTypeButtonTitle();

        CompletedByButtonTitle = await PickerTitleResolver.GetButtonTitle<User>(dc, completedByIds, "Completed By", AppResources.CompletedBy, false, ct);
        UpdatedByButtonTitle = await PickerTitleResolver.GetButtonTitle<User>(dc, updatedByIds, "Updated By", AppResources.UpdatedBy, false, ct);
        ContractButtonTitle = await PickerTitleResolver.GetButtonTitle<Contract>(dc, ContractIds, "Contract", AppResources.Contracts, false, ct);
        TemplateButtonTitle = await PickerTitleResolver.GetButtonTitle<TaskTemplateType>(dc, taskTemplateTypeIds, "Task Template", AppResources.TaskTemplates, false, ct);
        LocationButtonTitle = await PickerTitleResolver.GetButtonTitle<Location>(dc, locationIds, "Location", AppResources.Locations, false, ct);
        SystemButtonTitle = await PickerTitleResolver.GetButtonTitle<Device>(dc, systemIds, "System", AppResources.Systems, false, ct);
    }
}
