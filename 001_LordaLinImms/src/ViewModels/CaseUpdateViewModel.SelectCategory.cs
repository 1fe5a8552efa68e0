/*
 * Saves the customer's list-filtering choices, then gathers the contracts that can be offered for
 * a new case and passes them to DoShowCaseCategoryListCoreAsync. The contracts are read from the
 * project, kept only if their related customer location path matches the organization prefix, and
 * the contract already held by the edit context is moved to the front. Where a budget detail
 * points at the edit context's category, that category object replaces the loaded one. Contracts
 * are then filtered by SRCategoryEnabled unless a service order detail is being edited.
 */
using System.Collections.Immutable;
using DynamicData;
using DynamicData.Binding;
using System.Reactive.Disposables;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using ReactiveUI;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using EditContext = LordaLin.Imms.Data.EditContext;
using LordaLin.Imms.Views;
using FluentValidation;

namespace LordaLin.Imms.ViewModels;

public sealed partial class CaseUpdateViewModel : BaseUpdateViewModel
{
    async Task DoShowCaseCategoryListAsync(IImmutableStack<ViewModelBackStackEntry> backStack, CancellationToken ct)
    {
        // The setting row below is keyed by CustomerId, so a missing id stops the flow before
        // anything is read or saved.
        if (CustomerId == null) {
            throw new InvalidOperationException("{0} がセットされていません".P($"{nameof(CustomerId)}"));
        }

        await DataActionExecutor.Run(async (dc, ct) => {
            // The earliest-created setting for this customer and project is reused; when none
            // exists a new one is built, so the two filter flags are saved in both cases.
            var rs = await dc.Set<CustomerSetting>().Where(it => it.CustomerId == CustomerId && it.ProjectId == projectId)
                .OrderBy(it => it.CreatedAt)
                .FirstOrDefaultAsync(ct);
            var customerSetting = rs ?? new CustomerSetting { CustomerId = CustomerId ?? default, ProjectId = projectId };
            customerSetting.IsFilteringByUserLocationPath = IsFilteringByUserLocationPath;
            customerSetting.IsFilteringCaseListByService = IsFilteringCaseListByService;

            using var scope2 = new EditContextMarker();
            await customerSetting.TrySaveAsync(dc, ct);
        });

        // The query is untracked, so replacing budget-detail categories below changes only these
        // in-memory objects and not what the context will save.
        var contracts = await dc.Set<Contract>()
            .Include(it => it.DefaultCategory)
            .ThenInclude(it => it!.CategoryViewPositionCustomers)
            .Include(it => it.ServiceBudgetDetails)
            .ThenInclude(it => (it as SRBudgetDetail)!.Category)
            .AsNoTracking()
            .IsEntityAvailable()
            .Where(it => it.ProjectId == projectId)
            .Where(it => EF.Functions.Like(it.RelatedCustomerLocationPath!, new ContractFilter().OrganizationLocationPath.GetPrefixPattern()))
            .ToListAsync(ct);

        // The customer-side case's contract is preferred, then the edit context's own contract,
        // then the service order detail's contract; all three can be missing, leaving null.
        var contract =
            EditContext.Current.CustomerSideCase.ContractData ??
            EditContext.Current.Contract ??
            EditContext.Current.WorkflowServiceOrderDetail?.Contract ??
            default;
        // Sorting on a bool puts the match first and keeps the rest in their order: ids 3, 7, 9
        // with contract 7 give 7, 3, 9; with no contract nothing matches and the order is
        // unchanged.
        contracts = [.. contracts.OrderByDescending(it => it.Id == contract?.Id)];
        // Within each contract only the first budget detail with the same category id is swapped,
        // because of the break; later matches keep their loaded copy.
        if (EditContext.Current.CustomerSideCase.CategoryData is {} categoryData) {
            foreach (var contract2 in contracts) {
                foreach (var budgetDetail in contract2.ServiceBudgetDetails.Cast<SRBudgetDetail>()) {
                    if (budgetDetail.Category?.Id == categoryData.Id) {
                        budgetDetail.Category = categoryData;
                        break;
                    }
                }
            }
        }
        // With no service order detail, only contracts with SRCategoryEnabled are shown; with one,
        // every loaded contract is kept.
        var customFilteredContracts = EditContext.Current.WorkflowServiceOrderDetail is not {}
            ? contracts.Where(it => it.SRCategoryEnabled).ToList()
            : contracts;
        await DoShowCaseCategoryListCoreAsync(dc, customFilteredContracts, backStack, ct);
    }
}
