/*
 * Runs the case list's created-date and priority filter pickers, the user picker data, the case
 * creation form and exports. Each filter picker posts an analytics event, builds its items, awaits
 * the user's choice through PickerFilterSelectionResolver, and stores it in CreatedDays,
 * CreatedDaysCustomDate or PriorityIds. It then reloads the list through DoFilterListAsync without
 * awaiting the reload. Export picks its model from the runtime type of the configuration.
 */
using System.Collections.Immutable;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;

namespace LordaLin.Imms.ViewModels;

public abstract partial class BaseCaseListViewModel<TParameter> : ScreenViewModelWithContractFilter<TParameter>, IViewModelWithEntityDetails, IInfiniteScrollLoader, IExportableListViewModel
    where TParameter : BaseCaseListParameter, new()
{
    /// <summary>
    /// Yields enabled users who hold the CaseCanBeAssigned read permission for the effective
    /// contracts, as picker items ordered by full name.
    /// </summary>
    private async Task<List<ItemPickerListViewModel.PickerItem>> GetUserPickerItems(DataContext dc, CancellationToken ct = default)
    {
        // The set drops duplicate ids, so ids 5, 3, 5 produce the same key suffix "3,5" as ids 3,
        // 5.
        ICollection<long> contractIds = new HashSet<long>(GetEffectiveContractIds());
        // The cache key includes the contract ids, so a computed list is reused for later calls
        // only while the same contracts are in effect, until the entry expires.
        var cacheKey = "__BaseCase_UserPickerItems_" + string.Join(",", contractIds.OrderBy(id => id));
        var result = await SessionMemoryCache.Default.GetOrCreateAsync(cacheKey, async entry =>
        {
            entry.WithProlongedExpiration();
            // All enabled users are loaded with their permissions and contracts, and the
            // permission check runs in memory afterwards.
            var orderedUsers = await dc.Set<User>()
                .Include(it => it.Permissions)
                .ThenInclude(it => it.Contracts)
                .Where(it => it.Status == UserStatus.Enabled)
                .OrderBy(it => it.FullName)
                .AsNoTracking()
                .ToListAsync(ct);

            // Filtering after the database sort keeps the full-name order in the resulting list.
            return orderedUsers
                .Where(it => it.Permissions.Any(UserExtensions.GetHasPermissionPredicate(PermissionTypes.CaseCanBeAssigned, PermissionMode.Read, contractIds)))
                .Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.FullName))
                .ToList();
        });

        // A null cached value is returned as an empty list.
        return result ?? [];
    }

    private async Task DoShowCreatedPickerAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "BaseCaseListViewShowCreatedPicker");
        // Item ids are day counts, and long.MaxValue marks the custom date item, whose callback
        // writes the chosen date into CreatedDaysCustomDate.
        var daysItems = new List<ItemPickerListViewModel.PickerItem>()
        {
            new(1, AppResources.Last24Hours),
            new(7, AppResources.Last7Days),
            new(30, AppResources.Last30Days),
            new ItemPickerListViewModel.DatePickerItem(long.MaxValue, (CreatedDaysCustomDate ?? DateTime.Now).ToString("MMM dd, yyyy"), CreatedDaysCustomDate, createdDaysCustomDate =>
            {
                CreatedDaysCustomDate = createdDaysCustomDate;
            })
        };
        var parameter = new PickerConfig()
        {
            Title = "Created",
            SelectedIds = CreatedDays > 0 ? [CreatedDays] : [],
            Items = daysItems,
            IsSingleValue = true,
            AccessibilityIdentifier = AppConstants.CaseListCreatedFilterButtonIdentifier,
        };
        var result = await PickerFilterSelectionResolver.GetFilterSelectionsAsync(Navigator, parameter, ct);
        // FirstOrDefault gives 0 when nothing is chosen, which clears the created filter.
        CreatedDays = result.FirstOrDefault();
        // Any choice other than the custom item drops the stored date, so picking 7 days clears a
        // previously chosen custom date.
        if (CreatedDays != long.MaxValue)
            CreatedDaysCustomDate = null;
        SaveCustomCreatedDate(CreatedDaysCustomDate);
        SetCreatedTitle();
        // The reload runs in the background, so this method returns without waiting for filtering
        // to finish.
        DataActionExecutor.Run(DoFilterListAsync, DisposeToken).RunAndForget(false);
    }

    protected virtual async Task DoDisplayCaseCreationForm(CancellationToken ct = default)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "BaseCaseListViewShowCaseCreationForm");

        var viewOptions = ViewPresenterOptionsProvider.GetOptions();
        await Navigator.Navigate<CaseUpdateViewModel, BaseUpdateViewModel.Parameter>(new BaseUpdateViewModel.Parameter
        {
            BackStack = AppDeviceIdiom.IsAndroidPhone
                ? ToBackStack()
                : ImmutableStack<ViewModelBackStackEntry>.Empty,
            AllowedManualCaseCategoryIds = AllowedManualCaseCategoryIds,
            ExcludedManualCaseCategoryIds = ExcludedManualCaseCategoryIds,
        }, viewOptions, ct).AwaitInitialization();
    }

    public async Task<BaseExportModel> DoExportItemsAsync(DataContext dc, ExportConfiguration config, CancellationToken ct = default)
    {
        switch (config)
        {
            // CSV export holds the exportable cases as an array under the Cases title.
            case CsvExportConfiguration:
            {
                var csvExport = new CsvExportModel
                {
                    Title = AppResources.Cases,
                };
                var cases = await GetExportableCasesAsync(dc, config, ct);
                csvExport.Items = cases.ToArray();
                return csvExport;
            }
            // PDF export builds its drawing model from a snapshot taken with this configuration
            // before the action executes.
            case PdfExportConfiguration pdfConfig:
            {
                var pdfExport = new PdfExportModel();
                var action = new GetDrawingExportModelAction
                {
                    DrawingModel = DrawingModel,
                    HasUserSession = HasUserSession,
                    ObjectSelectionManager = objectSelectionManager,
                    DrawingSnapshot = await drawingSnapshotProvider.Snapshot(pdfConfig, ct),
                    PdfExportConfiguration = pdfConfig,
                    VersionTracking = versionTracking,
                };
                pdfExport.DrawingExport = await action.Execute(dc, ct);
                return pdfExport;
            }
            default:
                // Any other configuration type raises an exception.
                throw new ArgumentOutOfRangeException(nameof(config));
        }
    }

    /// <summary>
    /// Shows the priority filter picker the way the state picker does, then reloads through
    /// DoSelectPriority without keeping the picker open.
    /// </summary>
    private async Task DoShowPriorityPickerAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "BaseCaseListViewShowPriorityPicker", nameof(DoShowPriorityPickerAsync));
        var items = new List<ItemPickerListViewModel.PickerItem>();
        await DataActionExecutor.Run(async (dc, ct) =>
        {
            // Item ids are priority ids, loaded for ContractIds inside a data action.
            items = [.. (await GetPrioritiesAsync(dc, ContractIds, ct)).Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name))];
        }, ct);
        // The current PriorityIds are preselected, and the picker's result replaces them.
        PriorityIds = await PickerFilterSelectionResolver.GetFilterSelectionsAsync(Navigator, new PickerConfig
        {
            Title = "Priority", SelectedIds = PriorityIds,
            Items = items, AccessibilityIdentifier = AppConstants.CaseListPriorityFilterButtonIdentifier
        }, ct);
        DoSelectPriority().RunAndForget(false);
    }

    private async Task DoSelectPriority()
    {
        await DataActionExecutor.Run(async (dc, ct2) =>
        {
            // The button title is recomputed from the new ids before the reload, so the title and
            // the list reflect the same selection.
            PriorityButtonTitle = await PickerTitleResolver.GetButtonTitle<Priority>(dc, PriorityIds, "Priority", AppResources.Priorities, false, ct2);
            await DoFilterListAsync(dc, ct2);
        });
    }
}
