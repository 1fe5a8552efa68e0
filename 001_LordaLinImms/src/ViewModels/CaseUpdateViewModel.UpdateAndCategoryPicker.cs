/*
 * Loads the case being updated and runs the first steps of the update flow.
 * InitializeForUpdateAsync fills caseUpdateModel and Title. UpdateCaseAsync then hands that model
 * to the form view model, so initialization must run first. DoShowCategorySelectionAsync opens a
 * single-choice category picker. Its result closes the picker, prompts again, stops on failed
 * upstream-device contract checks, or pushes the picker onto the back stack and moves on to recent
 * cases.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using FluentValidation;
using FluentValidation.Results;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.ViewModels
{
    public sealed partial class CaseUpdateViewModel
        : BaseUpdateViewModel
        , IViewModelMarkInitialization
    {
        private async Task InitializeForUpdateAsync(CancellationToken ct)
        {
            // The update flow needs an existing entity id; without one the method throws before
            // any data access.
            if (!EntityId.HasValue)
            {
                throw new InvalidOperationException(nameof(EntityId));
            }

            ct.ThrowIfCancellationRequested();

            // The case lookup, user lookup, transition lookup and model build all share one data
            // context. A missing case makes the result null, which UpdateCaseAsync later reports
            // as unavailable. The loading message is set up with a delay of 1000.
            caseUpdateModel = await
                DataActionExecutor.Run(async (dc, ct2) =>
                {
                    var @case = await GetCaseAsync(dc, EntityId.Value, ct2);

                    if (@case is null)
                    {
                        return null;
                    }

                    // A missing case is tolerated, but a case whose contract yields no user is
                    // treated as an error.
                    User user = await Data.Queries.UserQueries.GetUserForContractAsync(dc, HasUserSession, @case.Contract.Id, ct2)
                        ?? throw new InvalidOperationException(nameof(user));

                    // The transition is optional; with no TransitionId the model is built with a
                    // null transition.
                    var transition = TransitionId.HasValue
                        ? await GetTransitionAsync(dc, TransitionId.Value, ct2) : null;

                    return await GetCaseUpdateModelAsync(dc, fileManager, @case, transition, user, HasUserSession, UserLocationService, TimeZoneOffsetProvider, ActivityActionDataProvider, ct2);
                }, ct)
                .WithProgressMessage(Navigator, AppResources.LoadingForm, delay: 1000, ct: ct);

            // Title stays null when no case was found.
            Title = caseUpdateModel?.Title;
        }

        private async Task UpdateCaseAsync(CancellationToken ct)
        {
            // A null model means the case was not found, so the user is told and this view model
            // is closed instead of opening the form.
            if (caseUpdateModel is null)
            {
                await Navigator.NavigateMessage(AppResources.CaseNotAvailable,
                    options: GetRootViewPresenterOptions(), ct: ct);

                await Close(this, ct);
                return;
            }

            var parameter = new CaseUpdateFormViewModel.Parameter
            {
                Model = caseUpdateModel,
                CaseUpdateViewModel = this,
                BackStack = BackStack,
            };

            await Navigator.Navigate<CaseUpdateFormViewModel, CaseUpdateFormViewModel.Parameter>(parameter,
                options: ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct: ct);
        }

        private async Task DoShowCategorySelectionAsync(
            IImmutableStack<ViewModelBackStackEntry> backStack,
            Contract contract, ICollection<SRCategory> categories, CancellationToken ct)
        {
            // The top item is the category matching CategoryId when one is set, otherwise the
            // contract's default category. For example, with CategoryId 7 and a category of id 7,
            // topItems holds that one entry. If nothing matches, topItems is empty and every
            // category goes in the main list without section titles.
            var topItems = (CategoryId.HasValue
                    ? categories.Where(_ => _.Id == CategoryId.Value)
                    : categories.Where(_ => _.Id == contract.DefaultCategoryId))
                .Select(_ => new ItemPickerListViewModel.PickerItem(_.Id, _.Name))
                .ToList();

            // Only the first top item's id is removed from the main list.
            var otherCategories = topItems.Count > 0
                ? categories.Where(_ => _.Id != topItems.First().Id)
                : categories;

            // The lambda below captures request and pushes it onto the back stack.
            ViewModelRequest request = null!;

            // Take(1) preselects the first top item, if any. Section titles are shown only when a
            // top section exists. The other categories are sorted by Order, then Name.
            var parameter = new ItemPickerListViewModel.Parameter
            {
                Title = AppResources.Categories,
                SelectedIds = topItems.Select(_ => _.Id).Take(1).ToHashSet(),
                TopItems = topItems,
                TopItemsTitle = topItems.Count > 0 ? AppResources.DefaultCategory : null,
                Items = otherCategories
                    .OrderBy(_ => _.Order)
                    .ThenBy(_ => _.Name)
                    .Select(_ => new ItemPickerListViewModel.PickerItem(_.Id, _.Name))
                    .ToList(),
                ItemsTitle = topItems.Count > 0 ? AppResources.Categories : null,
                IsSingleValue = true,
                ShowSelectButtonIfItemPreselected = true,
                BackStack = backStack,
            };
            // The request is assigned before Navigate runs, so the result lambda sees this request
            // when it pushes it onto the back stack.
            request = new ViewModelRequest(typeof(CaseUpdateItemPickerListViewModel), parameter,
                ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow));

            await new BaseEntityUpdateNavigator<CaseUpdateItemPickerListViewModel, HashSet<long>>
            {
                Request = request,
                ResultAction = async (selectedIds, caseActivityNavigator, viewModel, ct2) =>
                {
                    // A null selection closes the picker without choosing a category.
                    if (selectedIds is null)
                    {
                        await Close(viewModel, ct2);
                        return;
                    }

                    if (!selectedIds.Any())
                    {
                        await Navigator.NavigateMessage(AppResources.PleaseSelectACategoryForTheCase,
                            options: GetRootViewPresenterOptions(), ct: ct2);

                        // An empty selection reopens the picker with the back stack it was first
                        // given, since nothing has been pushed yet.
                        await DoShowCategorySelectionAsync(backStack, contract, categories, ct2);
                        return;
                    }

                    // The picker is single-value, so only the first selected id matters.
                    var category = categories
                        .FirstOrDefault(_ => _.Id == selectedIds.First());

                    if (category is null)
                    {
                        throw new InvalidOperationException(nameof(category));
                    }

                    // This has to run before the check below, which reads isLotoCategory.
                    UpdateIsLotoCategory(category);

                    if (isLotoCategory && upstreamDevices.Count > 0)
                    {
                        if (hasNoCommonContractsForUpstreamDevices)
                        {
                            var message = await Navigator.NavigateMessage(
                                AppResources.NoCommonContractsAvailable,
                                options: GetRootViewPresenterOptions(), ct: ct2);

                            // In both failure branches, the whole case update view model closes
                            // only after the message completes. If no message was shown, the
                            // method returns without closing.
                            if (message is not null)
                            {
                                await message.Result;
                                await Close(this, ct2);
                            }

                            return;
                        }

                        if (!ValidateUpstreamDeviceContractsForLotoCategory(contract))
                        {
                            var message = await Navigator.NavigateMessage(
                                AppResources.SelectedContractNotAvailableForUpstreamDevices,
                                options: GetRootViewPresenterOptions(), ct: ct2);

                            if (message is not null)
                            {
                                await message.Result;
                                await Close(this, ct2);
                            }

                            return;
                        }
                    }

                    // Pushing the picker request with its navigator makes it a back target. The
                    // extended stack is passed on to the recent-cases step.
                    backStack = backStack.Push(new(request, caseActivityNavigator.Navigate));

                    await ShowRecentCasesIfNeededAsync(backStack, contract, category, ct2);
                }
            }.Navigate(Navigator, ct);
        }
    }
}
