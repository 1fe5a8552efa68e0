/*
 * Base for pageable list screens that narrows their data to a set of contracts and opens selection
 * pickers. Initialization awaits the base setup, then works out which contract ids the user's
 * loaded data covers, then derives default contract ids from the device's system or, failing that,
 * from a single available contract. GetEffectiveContractIds prefers explicitly chosen ContractIds
 * over those defaults. The picker helpers share one pattern: post an analytics event, await the
 * user's choice, hand it to a callback, then refresh the button title and list in a run started
 * without awaiting.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.ViewModels
{
    public abstract class ScreenViewModelWithContractFilter<TParameter> : PageableListViewModel<TParameter>
        where TParameter : BaseScreenParameter, new()
    {
        protected HashSet<long> ContractIds { get; set; } = [];
        protected HashSet<long> DefaultContractIds { get; set; } = [];
        /// <summary>
        /// Task template ids of the relevant production cell, filled by UpdateProductionCellFilter;
        /// empty when no cell is known or the screen was opened from the home screen.
        /// </summary>
        protected HashSet<long> ProductionCellTaskTemplateIds { get; private set; } = [];

        /// <summary>
        /// Ids of the contracts the user's data load covers; an empty set means no restriction, so
        /// query results pass through unfiltered.
        /// </summary>
        private HashSet<long> loadedContractIds = [];

        protected ScreenViewModelWithContractFilter(IViewModelNavigator navigator,
            IRecentScreenManager recentScreenManager,
            IDataActionExecutor dataActionExecutor,
            IEventBus eventBus,
            IFavoriteScreenManager favoriteScreenManager,
            IHasUserSession hasUserSession) : base(navigator, recentScreenManager,
            dataActionExecutor, eventBus, favoriteScreenManager, hasUserSession)
        {
        }

        /// <summary>
        /// Returns the live set itself, not a copy, so a caller that modifies it changes the filter
        /// state. Example: ContractIds {} and DefaultContractIds {5} yields {5}.
        /// </summary>
        protected HashSet<long> GetEffectiveContractIds()
        {
            return ContractIds.Count > 0 ? ContractIds : DefaultContractIds;
        }

        /// <summary>
        /// Fallback contract source, used by DoGetContractsAsync when no valid system is set or the
        /// system has no contracts.
        /// </summary>
        protected abstract Task<List<Contract>> GetContractsAsync(DbContext dc, CancellationToken ct);

        /// <summary>
        /// Order matters: loadedContractIds must be set before DoSetContractFilterAsync runs,
        /// because the defaults are intersected with it.
        /// </summary>
        protected override async Task InitializeViewModelAsync(DataContext dc, CancellationToken ct = default)
        {
            await base.InitializeViewModelAsync(dc, ct);
            await SetLoadedContractIdsAsync(dc, ct);
            await DoSetContractFilterAsync(dc, ct);
        }

        /// <summary>
        /// Runs in its own data action. It prefers the contracts attached to the device's system
        /// and calls GetContractsAsync only when that gives none. The fallback is decided before
        /// filtering, so system contracts that all lie outside loadedContractIds give an empty list
        /// rather than the fallback. Example: system contracts {1,2,3} with loaded ids {2,9} give
        /// {2}.
        /// </summary>
        protected Task<List<Contract>> DoGetContractsAsync(CancellationToken ct)
        {
            return DataActionExecutor.Run(async (dc, ct) =>
                {
                    var contracts = new List<Contract>();
                    var deviceContainer = ScreenParameter.DeviceContainer;
                    if (deviceContainer.IsValidSystem && deviceContainer.SystemId.HasValue)
                    {
                        contracts = await DeviceContractQueries.GetContractsAsync(dc, deviceContainer.SystemId.Value, ct);
                    }

                    if (contracts.Count == 0)
                    {
                        contracts = await GetContractsAsync(dc, ct);
                    }

                    return loadedContractIds.Count > 0
                        ? contracts.Where(it => loadedContractIds.Contains(it.Id)).ToList()
                        : contracts;
                },
                ct);
        }

        /// <summary>
        /// Uses the passed cell, or else the session's current cell. Template ids are loaded only
        /// for a known cell when the screen was not opened from the home screen; otherwise the set
        /// is cleared. The home-screen flag is reset afterwards, so a later call with the same
        /// parameter does load the templates.
        /// </summary>
        protected async Task UpdateProductionCellFilter(DataContext dc, ProductionCellModel? model = null, CancellationToken ct = default)
        {
            var productionCellId = model?.Id ?? HasUserSession.GetCurrentProductionCellId();
            if (productionCellId != null && ScreenParameter is { NavigatedFromHomeScreen: false })
            {
                var productionCellTaskTemplates = await ProductionCellQueries.GetProductionCellTaskTemplateIds(dc, productionCellId.Value, ct);
                ProductionCellTaskTemplateIds = productionCellTaskTemplates.ToHashSet();
            }
            else
            {
                ProductionCellTaskTemplateIds = [];
            }

            if (ScreenParameter is { NavigatedFromHomeScreen: true })
            {
                ScreenParameter.NavigatedFromHomeScreen = false;
            }
        }

        /// <summary>
        /// Answers false only when the top entry of the back stack tagged RightFrame carries a
        /// DeviceDetailsContainerViewModel parameter marked as a barcode result. An empty stack, a
        /// missing request or any other parameter type gives true.
        /// </summary>
        protected bool CanUpdateEntityDetails()
        {
            var navigationStack = Navigator.ViewPresenter.FindBackStackByTag("RightFrame");
            if (navigationStack.IsEmpty)
            {
                return true;
            }

            var entry = navigationStack.Peek();
            return (entry.Request?.Parameter as DeviceDetailsContainerViewModel.Parameter)?.IsBarcodeResult != true;
        }

        /// <summary>
        /// Leaves the set empty, meaning unrestricted, when no user is found,
        /// MobileSustainmentLoadType() is true for the user, or the session has no contract sync
        /// ids; otherwise the sync ids are mapped to contract ids.
        /// </summary>
        private async Task SetLoadedContractIdsAsync(DataContext dc, CancellationToken ct)
        {
            var user = await UserQueries.GetUserAsync(dc, HasUserSession, ct);
            if (user is null || user.MobileSustainmentLoadType())
            {
                loadedContractIds = [];
                return;
            }

            var syncIds = HasUserSession.GetDataLoaderTypeContractSyncIds();
            if (syncIds is null)
            {
                loadedContractIds = [];
                return;
            }

            loadedContractIds = await ContractQueries.GetContractIdsBySyncIdsAsync(dc, syncIds, ct);
        }

        /// <summary>
        /// When the system has contract ids, they become the defaults after intersecting with
        /// loadedContractIds, and the method returns even if that intersection is empty. Otherwise
        /// a default is chosen only when exactly one contract is available: one contract with id 7
        /// gives {7}, while zero or several give an empty set.
        /// </summary>
        private async Task DoSetContractFilterAsync(DataContext dc, CancellationToken ct)
        {
            if (ScreenParameter.DeviceContainer is { IsValidSystem: true, SystemId: { } systemId })
            {
                var systemContractIds = await DeviceContractQueries.GetContractIdsAsync(dc, systemId, ct);
                if (systemContractIds.Count > 0)
                {
                    systemContractIds = loadedContractIds.Count > 0
                        ? systemContractIds.Where(id => loadedContractIds.Contains(id)).ToHashSet()
                        : systemContractIds;
                    // ToHashSet makes a new set, so DefaultContractIds does not share the instance
                    // the query returned.
                    DefaultContractIds = systemContractIds.ToHashSet();
                    return;
                }
            }

            var contracts = await DoGetContractsAsync(ct);
            contracts = loadedContractIds.Count > 0
                ? contracts.Where(it => loadedContractIds.Contains(it.Id)).ToList()
                : contracts;

            if (contracts.Count == 1)
            {
                DefaultContractIds = [contracts.First().Id];
            }
            else
            {
                DefaultContractIds = [];
            }
        }

        /// <summary>
        /// Posts the analytics event, then inside one data action loads the items, awaits the
        /// picker and passes the chosen ids to updateSelection. postSelectionAction runs only after
        /// that action completes. The title lookup and list refresh are started without awaiting,
        /// using DisposeToken instead of ct, so this method returns before they finish.
        /// </summary>
        protected async Task ShowPickerWithDbQueryAsync<TEntity>(
            string analyticsEvent,
            string titleKey,
            string pluralLabel,
            string accessibilityId,
            HashSet<long> currentSelection,
            Func<DataContext, CancellationToken, Task<List<ItemPickerListViewModel.PickerItem>>> getItems,
            Action<HashSet<long>> updateSelection,
            Action<string> updateButtonTitle,
            Func<DataContext, CancellationToken, Task> refreshList,
            Action? postSelectionAction = null,
            bool isSingleValue = false,
            bool canClearValue = true,
            bool selectOnClose = true,
            HashSet<long>? defaultIds = null,
            CancellationToken ct = default) where TEntity : DataEntity
        {
            // Captured by both lambdas: the first overwrites it with the picker's result, and the
            // second uses that result to build the button title.
            var selectedIds = currentSelection;
            await EventBus.PostAnalyticsEvent(GetType(), analyticsEvent);

            await DataActionExecutor.Run(async (dc, ct) =>
            {
                var items = await getItems(dc, ct);
                var config = new PickerConfig
                {
                    Title = titleKey,
                    SelectedIds = currentSelection,
                    Items = items,
                    AccessibilityIdentifier = accessibilityId,
                    IsSingleValue = isSingleValue,
                    CanClearValue = canClearValue,
                    SelectOnClose = selectOnClose,
                    DefaultIds = defaultIds
                };
                selectedIds = await PickerFilterSelectionResolver.GetFilterSelectionsAsync(Navigator, config, ct);
                updateSelection(selectedIds);
            }, ct);

            postSelectionAction?.Invoke();

            DataActionExecutor.Run(async (dc, ct) =>
            {
                var buttonTitle = await PickerTitleResolver.GetButtonTitle<TEntity>(dc, selectedIds, titleKey, pluralLabel,
                                                                                    false, ct);
                updateButtonTitle(buttonTitle);
                await refreshList(dc, ct);
            }, DisposeToken).RunAndForget();
        }

        /// <summary>
        /// Same flow as ShowPickerWithDbQueryAsync, but the items are built in memory and the
        /// picker is not wrapped in a data action. updateButtonTitle takes no text, so the caller
        /// builds the title from its own state.
        /// </summary>
        protected async Task ShowPickerWithLocalDataAsync(
            string analyticsEvent,
            string titleKey,
            string accessibilityId,
            HashSet<long> currentSelection,
            Func<List<ItemPickerListViewModel.PickerItem>> getItems,
            Action<HashSet<long>> updateSelection,
            Action updateButtonTitle,
            Func<DataContext, CancellationToken, Task> refreshList,
            bool isSingleValue = false,
            bool canClearValue = true,
            bool selectOnClose = true,
            CancellationToken ct = default)
        {
            await EventBus.PostAnalyticsEvent(GetType(), analyticsEvent);

            var items = getItems();
            var config = new PickerConfig
            {
                Title = titleKey,
                SelectedIds = currentSelection,
                Items = items,
                AccessibilityIdentifier = accessibilityId,
                IsSingleValue = isSingleValue,
                CanClearValue = canClearValue,
                SelectOnClose = selectOnClose
            };
            var selectedIds = await PickerFilterSelectionResolver.GetFilterSelectionsAsync(Navigator, config, ct);
            updateSelection(selectedIds);

            updateButtonTitle();

            // The refresh is started without awaiting, so this method returns once the selection
            // and title are updated.
            DataActionExecutor.Run(refreshList, DisposeToken).RunAndForget();
        }

        /// <summary>
        /// Navigates to a hierarchical picker of type TViewModel, which is told to select on close,
        /// and awaits its Result. A null view model from navigation ends the method, and a null
        /// result leaves the selection, title and list unchanged.
        /// </summary>
        protected async Task ShowHierarchicalPickerAsync<TViewModel, TEntity>(
            string analyticsEvent,
            string titleKey,
            string pluralLabel,
            string accessibilityId,
            HashSet<long> currentSelection,
            object pickerContext,
            Action<HashSet<long>> updateSelection,
            Action<string> updateButtonTitle,
            Func<DataContext, CancellationToken, Task> refreshList,
            CancellationToken ct = default) where TViewModel : class, IViewModel, IViewModelWithParameter<ItemHierarchicalPickerListViewModel.Parameter>, IViewModelWithResult<HashSet<long>>
            where TEntity : DataEntity
        {
            await EventBus.PostAnalyticsEvent(GetType(), analyticsEvent);

            var parameter = new ItemHierarchicalPickerListViewModel.Parameter
            {
                Title = titleKey,
                SelectedIds = currentSelection,
                SelectOnClose = true,
                Context = pickerContext
            };
            var options = ViewPresenterOptionsProvider.GetOptions(null, accessibilityId,
                DuplicateViewModelPolicy.Allow);

            var vm = await Navigator.Navigate<TViewModel, ItemHierarchicalPickerListViewModel.Parameter>(
                parameter, options, ct);

            if (vm is null) return;

            var result = await vm.Result;
            if (result is not null)
            {
                updateSelection(result);
                DataActionExecutor.Run(async (dc, ct) =>
                {
                    var buttonTitle = await PickerTitleResolver.GetButtonTitle<TEntity>(dc, result, titleKey, pluralLabel, false, ct);
                    updateButtonTitle(buttonTitle);
                    await refreshList(dc, ct);
                }, DisposeToken).RunAndForget();
            }
        }
    }
}
