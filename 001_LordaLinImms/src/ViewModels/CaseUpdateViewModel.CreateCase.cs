/*
 * Runs the interactive case-creation flow. InitializeForCreateAsync loads the instance setting and
 * the case and upstream devices into fields that the later contract and category filters read.
 * CreateCaseAsync then either opens the form straight from a template configuration, or leads the
 * user from contract selection through configuration loading to category selection. After that it
 * hands off to the recent-cases step. Screens chain by calling the next step from each result
 * handler and pushing entries onto an immutable back stack. The isLotoCategory and
 * hasNoCommonContractsForUpstreamDevices flags are set along the way.
 */
#pragma warning disable CA1416

using System.Collections.Immutable;
using JetBrains.Annotations;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Handles the creation of Cases.
/// </summary>
public sealed partial class CaseUpdateViewModel : BaseUpdateViewModel, IViewModelMarkInitialization,
    IViewModel, ReactiveUI.IActivatableViewModel, IDisposable
{
    /// <summary>
    /// Upper bound on devices in one bulk create, enforced by CanCreateCases: 51 devices is
    /// refused, while 50 only asks for confirmation.
    /// </summary>
    private const int CaseDeviceLimit = 50;
    private bool isLotoCategory;
    private InstanceSetting? instanceSetting;
    private bool hasNoCommonContractsForUpstreamDevices;
    private readonly INetworkActionExecutor networkActionExecutor;
    private readonly INetworkStatusMonitor networkStatusMonitor;
    private readonly IFileManager fileManager;
    private readonly CaseCreateModelBuilder caseCreateModelBuilder;
    private bool initialized;
    private CaseUpdateModel? caseUpdateModel;
    private const int RecentCreatedDays = 14;

    /// <summary>
    /// Returns false after showing a message when the limit is exceeded, and true without prompting
    /// for zero or one device. For any count in between it returns the user's continue/cancel
    /// answer.
    /// </summary>
    public static async Task<bool> CanCreateCases(
        IMessagePresenter messagePresenter, int deviceCount, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(messagePresenter);

        if (deviceCount > CaseDeviceLimit)
        {
            _ = await messagePresenter.Present(
                messageText: string.Format(
                    AppResources.YouCanOnlyBulkCreateUpToXIssuesAtOneTime,
                    CaseDeviceLimit),
                ct: ct);
            return false;
        }

        if (deviceCount <= 1) return true;

        var model = await messagePresenter.PresentContinueCancel(
            messageText: string.Format(
                AppResources.YoureCreatingCasesForXSystemElements, deviceCount) +
                " " + AppResources.AreYouSure, ct: ct);

        // A null model from the presenter counts as a cancel, so creation does not proceed.
        return model is not null && await model.Result;
    }
    
    [JetBrains.Annotations.UsedImplicitly]
    private async Task InitializeForCreateAsync(
        CancellationToken ct)
    {
        // The instance setting is later passed to the category-scope query in
        // FilterContractsByCaseCategoryScopeAsync.
        instanceSetting = await DataActionExecutor.Run(GetInstanceSettingAsync, ct);

        // Devices are fetched only when ids exist; with no ids the device fields keep whatever
        // value they already hold.
        if (CaseDeviceIds.Count > 0)
        {
            caseDevices = await DataActionExecutor.Run(
                (dc, ct) => GetDevicesAsync(dc, CaseDeviceIds, ct), ct);
        }

        if (UpstreamDeviceIds.Count > 0)
        {
            upstreamDevices = await DataActionExecutor.Run(
                (dc, ct) => GetDevicesAsync(dc, UpstreamDeviceIds, ct), ct);
        }
    }

    [JetBrains.Annotations.UsedImplicitly]
    private async Task CreateCaseAsync(
        CancellationToken ct)
    {
        // Without a TemplateId, or when the builder finds no configuration for it, the flow falls
        // through to interactive contract selection.
        var caseCreateConfig = TemplateId != null
            ? await caseCreateModelBuilder.GetConfigurationForTemplateAsync(
                TemplateId.Value, ct)
            : null;

        if (caseCreateConfig != null)
        {
            // The LOTO flag must be set before the form is shown.
            UpdateIsLotoCategory(caseCreateConfig.Category);

            var model = await caseCreateModelBuilder.GetCustomFieldsModelAsync(
                caseCreateConfig.Contract, caseCreateConfig.Category, ct);

            await DoShowCaseUpdateFormAsync(caseCreateConfig, model, ct);
            return;
        }

        // Android phones carry the existing back stack into the picker chain; other devices start
        // it empty.
        var backStack = AppDeviceIdiom.IsAndroidPhone ? BackStack :
            ImmutableStack<ViewModelBackStackEntry>.Empty;

        await ShowContractSelectionIfNeededAsync(
            backStack: backStack, ct: ct);
    }

    private async Task ShowContractSelectionIfNeededAsync(
        IImmutableStack<ViewModelBackStackEntry> backStack,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // The lambda yields three outcomes: a filtered list, an empty list meaning no usable
        // contracts, or null meaning contracts exist but the user may create cases on none of
        // them.
        var contracts = (await DataActionExecutor.Run(async (dc, ct) =>
        {
            var disabledContracts = (await 
                    dc.GetVisibleContractsForCaseEditAsync(ct))
                .ToHashSet();
            // No visible contracts leads to the "no common contracts" message below.
            if (disabledContracts.Count == 0) return [];

            var enabledContracts = new HashSet<Contract>(disabledContracts);

            // Filter by contracts of selected devices.
            if (caseDevices.Count > 0)
            {
                // Example: visible contracts {1,2,3}, device A active on {1,2}, device B on {2,3};
                // the intersection leaves {2}.
                var common = FindCommonContractsForDevices(caseDevices, enabledContracts);
                // An empty intersection empties the set, so devices with no shared active
                // contract are reported as having no common contracts.
                enabledContracts.IntersectWith(common);
            }

            // Upstream devices only set the flag; they do not narrow the enabled set.
            if (upstreamDevices.Count > 0 &&
                FindCommonContractsForDevices(upstreamDevices, enabledContracts).Count == 0)
            {
                // Track this so we can show appropriate message if no contracts are found.
                hasNoCommonContractsForUpstreamDevices = true;
            }

            if (enabledContracts.Count == 0) return [];

            var validContracts = enabledContracts.ToList();
            // A missing user is treated as an invalid state and throws, which aborts the whole
            // load.
            var user = await dc.GetUserForContractsAsync(
                HasUserSession, validContracts.Select(c => c.Id).ToHashSet(), ct) ??
                    throw new InvalidOperationException("user");

            // Filter by user permissions if any.
            var list = validContracts
                .Where(contract => user.CanCreateCase(contract.Id)).ToList();
            
            // No contracts available for the user.
            if (validContracts.Count > 0 && list.Count == 0) return null;

            // if a specific contracts are specified, then filter them out.
            if ((ContractIds?.Count ?? 0) > 0)
            {
                // Explicit ids are applied after permissions, so a requested contract the user
                // cannot create on is never offered.
                list = FilterAllowedContractsByExplicitIds(list);
            }

            // Category scope is the last narrowing step and can still empty the list, which then
            // shows the no-contracts message.
            return await FilterContractsByCaseCategoryScopeAsync(dc, user, list, ct);
        }, ct)
        .WithProgressMessage(Navigator, AppResources.LoadingContracts, ct: ct));

        // Null shows the unauthorized message, and empty shows the no-common-contracts message;
        // either way this view model closes.
        if (contracts == null || contracts.Count == 0)
        {
            await Navigator.NavigateMessage(
                message: contracts == null ?
                    AppResources.UnauthorizedForCaseCreation :
                    AppResources.NoCommonContractsAvailable,
                options: GetRootViewPresenterOptions(), ct: ct);
            await Close(this, ct);
            return;
        }

        Contract? contract = null;
        // A single remaining contract skips the picker entirely.
        if (contracts.Count == 1)
        {
            contract = contracts.First();
        }

        if (contract != null)
        {
            await ShowCategorySelectionIfNeededAsync(backStack, contract, ct);
            return;
        }

        await DoShowContractSelectionAsync(backStack, contracts, ct);
    }

    /// <summary>
    /// Starts from every candidate and intersects with each device's active contracts. It returns
    /// an empty set for no devices and stops early once the set empties.
    /// </summary>
    private static HashSet<Contract> FindCommonContractsForDevices(
        List<Device> devices, ICollection<Contract> allContracts)
    {
        var common = new HashSet<Contract>();

        if (devices.Count == 0) return common;

        common = allContracts.ToHashSet();

        foreach (var device in devices)
        {
            var set = device.GetActiveContracts().ToHashSet();
            common.IntersectWith(set);

            if (common.Count == 0) break; // No need to check further if there are no common contracts
        }

        return common;
    }

    private List<Contract> FilterAllowedContractsByExplicitIds(
        IEnumerable<Contract> allowedContracts)
    {
        var list = allowedContracts.ToList();
        var allowedSet = list.GetIdsSet();

        // When some requested id is not among the allowed contracts and this option is set, the
        // whole allowed list is kept rather than narrowed to the requested ids.
        if (OnlyFilterSelectedContractsIfAllExist && !ContractIds!.All(allowedSet.Contains))
        {
            return list;
        }

        // Example: allowed {1,2,3} and requested {2,5}. With OnlyFilterSelectedContractsIfAllExist
        // set, id 5 is missing, so all three are kept; without it, only {2} is returned.
        return list.Where(contract => ContractIds!.Contains(contract.Id)).ToList();
    }

    private async Task DoShowContractSelectionAsync(
        IImmutableStack<ViewModelBackStackEntry> backStack,
        IList<Contract> contracts,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // Contracts whose sync id is already loaded for the session are listed separately as top
        // items; a missing sync id is compared as its default value.
        var currentlySelectedContractSyncIds =
            HasUserSession.GetDataLoaderTypeContractSyncIds();

        var items = contracts
            .Where(it => !currentlySelectedContractSyncIds
                .Contains(it.SyncId.GetValueOrDefault()))
            .OrderBy(it => it.Name)
            .Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name))
            .ToList();
        var topItems = contracts
            .Where(it => currentlySelectedContractSyncIds
                .Contains(it.SyncId.GetValueOrDefault()))
            .OrderBy(it => it.Name)
            .Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name))
            .ToList();

        // The show more/less toggle appears only when both groups have entries.
        var parameter = new ItemPickerListViewModel.Parameter
        {
            Title = AppResources.Contracts,
            SelectedIds = [],
            Items = items,
            TopItems = topItems,
            ItemsTitle = AppResources.OtherContracts,
            TopItemsTitle = AppResources.LoadedContracts,
            IsSingleValue = true,
            ShowSelectButtonIfItemPreselected = true,
            BackStack = backStack,
            IsUsingShowMoreLess = topItems.Count > 0 && items.Count > 0,
        };

        // Duplicates are allowed because this picker can be pushed again from its own result
        // handler.
        var options = ViewPresenterOptionsProvider.GetOptions(
            duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow);
        var request = new ViewModelRequest(
            typeof(CaseUpdateItemPickerListViewModel), parameter, options);

        await new BaseEntityUpdateNavigator<CaseUpdateItemPickerListViewModel, HashSet<long>>
        {
            Request = request,
            ResultAction = (async (selectedIds, caseActivityNavigator, viewModel, ct) =>
            {
                // A null result, or an empty selection on a phone, closes the picker. On other
                // devices an empty selection shows a prompt and reopens the picker.
                if (selectedIds == null || (selectedIds.Count == 0 && AppDeviceIdiom.IsPhone))
                {
                    await Close(viewModel, ct);
                    return;
                }

                if (selectedIds.Count == 0)
                {
                    await Navigator.NavigateMessage(
                        AppResources.PleaseSelectAContractForTheCaseToBeCreatedUnder,
                        options: GetRootViewPresenterOptions(), ct: ct);
                    await DoShowContractSelectionAsync(backStack, contracts, ct);
                    return;
                }

                // The selected id must come from the offered contracts; otherwise this throws.
                var selectedContract = contracts.FirstOrDefault(it => it.Id == selectedIds.First()) ??
                    throw new InvalidOperationException();

                // If configuration fails to load, the picker is shown again rather than continuing
                // with an unconfigured contract.
                var isConfigured = await DoGetContractConfigurationAsync(selectedContract, ct);

                // If data is not loaded, then show contract selection again.
                if (!isConfigured)
                {
                    await DoShowContractSelectionAsync(backStack, contracts, ct);
                    return;
                }

                // Pushing the picker request lets back navigation from the category step return to
                // this picker; the captured backStack variable is replaced here.
                backStack = backStack.Push(new ViewModelBackStackEntry(request, (nav, ct) =>
                    caseActivityNavigator.Navigate(nav, ct)));

                await ShowCategorySelectionIfNeededAsync(backStack, selectedContract, ct);
            })
        }.Navigate(Navigator, ct);
    }

    /// <summary>
    /// Returns true at once when the contract's sync id is already loading for the session.
    /// Otherwise it runs the configuration loader under a progress display and reports its success.
    /// </summary>
    [MustUseReturnValue]
    private async Task<bool> DoGetContractConfigurationAsync(
        Contract contract, CancellationToken ct)
    {
        // A contract without a sync id cannot be loaded and throws.
        var contractSyncId = contract.SyncId ??
            throw new InvalidOperationException(nameof(contract.SyncId));

        var loadingContractSyncIds = HasUserSession.GetLoadingContractSyncIds();
        if (loadingContractSyncIds?.Contains(contractSyncId) is true) return true;

        ContractConfigurationDataLoader.Result? result;
        await using (var pc = await Navigator.DisplayProgressAsync(
            GetRootViewPresenterOptions(), ct))
        {
            // The loader uses the progress view model's token, so dismissing the progress view
            // cancels the load.
            result = await new ContractConfigurationDataLoader(
                networkActionExecutor, networkStatusMonitor,
                DataActionExecutor, HasUserSession, pc.ViewModel.Progress,
                    new HashSet<long> { contractSyncId })
                .LoadDataAsync(pc.ViewModel.GetCancellationToken());
        }

        if (result == null) return false;

        // A failure with a message waits for the user to dismiss it; a failure without a message
        // returns false silently.
        if (!result.Success && !string.IsNullOrWhiteSpace(result.Message))
        {
            var model = await MessagePresenter.Present(
                messageText: result.Message, options: GetRootViewPresenterOptions(), ct: ct);
            if (model != null) await model.Result;
            return false;
        }

        return result.Success;
    }

    /// <summary>
    /// Resolves the category automatically where possible, and otherwise shows a category picker or
    /// an error path.
    /// </summary>
    private async Task ShowCategorySelectionIfNeededAsync(
        IImmutableStack<ViewModelBackStackEntry> backStack,
        Contract contract, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var categories = (await DataActionExecutor.Run(async (dc, ct) =>
        {
            var user = await dc.GetUserForContractAsync(HasUserSession, contract.Id, ct) ??
                throw new InvalidOperationException("user");

            // Categories are limited to those available for the devices' type ids, then narrowed
            // by the scope settings.
            var categories = await CaseCategoryAvailabilityQuery.GetAvailableManualCaseCategoriesAsync(dc,
                user, contract.Id, caseDevices.Select(it => it.TypeId), ct);

            return ApplyCaseCategoryScopes(categories);
        }, ct)).ToList();

        // No categories available.
        if (categories.Count == 0)
        {
            // With several devices there is no way forward, so the view model closes. With one or
            // no device, the picker reopens with this contract alone and an empty back stack.
            if (caseDevices.Count > 1)
            {
                await Navigator.NavigateMessage(
                    AppResources.NoCommonCaseCategoriesForSelectedItems, ct: ct);
                await Close(this, ct);
                return;
            }

            await ShowNoCategoriesMessageAsync(contract, ct);
            await DoShowContractSelectionAsync(
                ImmutableStack<ViewModelBackStackEntry>.Empty, contracts: [contract], ct);
            return;
        }

        // We only have one category, use it.
        SRCategory? category = null;
        // A single category is used even when ForceShowCategoriesIfPreselected is set.
        if (categories.Count == 1)
        {
            category = categories.First();
        }
        // Check for pre-selected category.
        // Unless we're forcing the user to select a category.
        else if (CategoryId != null && !ForceShowCategoriesIfPreselected)
        {
            // A preselected CategoryId that is not among the available categories gives null here
            // and falls through to the picker.
            category = categories.FirstOrDefault(it => it.Id == CategoryId);
        }

        if (category != null)
        {
            UpdateIsLotoCategory(category);

            await ShowRecentCasesIfNeededAsync(
                backStack, contract, category, ct);
        }
        else
        {
            await DoShowCategorySelectionAsync(backStack, contract, categories, ct);
        }
    }

    /// <summary>
    /// Returns the list unchanged when no scope applies or the list is empty. Otherwise it keeps
    /// only contracts the query reports as having at least one manual category within scope.
    /// </summary>
    private async Task<List<Contract>> FilterContractsByCaseCategoryScopeAsync(
        DbContext dc, User user, IEnumerable<Contract> contracts, CancellationToken ct)
    {
        var contractList = contracts.ToList();
        if (!HasCaseCategoryScope() || contractList.Count == 0) return contractList;

        // Device type ids let the query apply the same per-device category availability used in
        // ShowCategorySelectionIfNeededAsync.
        var deviceTypeIds = caseDevices.Select(static device => device.TypeId).ToArray();
        var eligibleContractIds =
            await CaseCategoryAvailabilityQuery.GetContractIdsWithAvailableManualCaseCategoryInScopeAsync(dc,
                user,
                contractList.Select(static contract => contract.Id),
                deviceTypeIds,
                CaseCategoryScope,
                AllowedManualCaseCategoryIds,
                ExcludedManualCaseCategoryIds,
                instanceSetting,
                ct);

        return contractList
            .Where(contract => eligibleContractIds.Contains(contract.Id))
            .ToList();
    }

    /// <summary>
    /// A non-null but empty allowed set counts as a scope, while an empty excluded set does not.
    /// </summary>
    private bool HasCaseCategoryScope()
    {
        return CaseCategoryScope != CaseCategoryScope.All ||
            AllowedManualCaseCategoryIds != null ||
            ExcludedManualCaseCategoryIds is { Count: > 0 };
    }

    /// <summary>
    /// Applies the base scope, then the allowed ids, then the exclusions. A non-null empty allowed
    /// set therefore yields no categories.
    /// </summary>
    private List<SRCategory> ApplyCaseCategoryScopes(IEnumerable<SRCategory> categories)
    {
        var list = ApplyCaseCategoryScope(categories);

        if (AllowedManualCaseCategoryIds != null)
        {
            list = list
                .Where(category => AllowedManualCaseCategoryIds.Contains(category.Id))
                .ToList();
        }

        if (ExcludedManualCaseCategoryIds is { Count: > 0 })
        {
            list = list
                .Where(category => !ExcludedManualCaseCategoryIds.Contains(category.Id))
                .ToList();
        }

        return list;
    }
}
