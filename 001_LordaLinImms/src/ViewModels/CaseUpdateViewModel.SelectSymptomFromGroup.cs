/*
 * Shows the symptom group picker for a new case and turns the picked group into the case form.
 * Inside one data action it loads the project's available contracts whose location path matches
 * the organization prefix, with their ordered symptom groups and available symptoms. It preselects
 * a group from the given symptom ids, or else the lowest-ordered group. The picker's result
 * decides the next step: a group with symptoms in the current category opens the form, a group
 * without such symptoms closes the picker, and no group deactivates it.
 */
using DynamicData;
using DynamicData.Binding;
using System.Reactive.Disposables;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System.Collections.Immutable;
using System.Text.RegularExpressions;
using ReactiveUI;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using LordaLin.Imms.Models;
using Serilog;
using LordaLin.Imms.Data;
using EditContext = LordaLin.Imms.Data.EditContext;
using FluentValidation;

namespace LordaLin.Imms.ViewModels;

public sealed partial class CaseUpdateViewModel
{
    async Task ShowSymptomSelectionAsync(IEnumerable<long>? selectedIds, bool exceptSomething,
        IImmutableStack<ViewModelBackStackEntry> backStack, IViewPresenterOptions options, CancellationToken ct)
    {
        // Copying to a list means a lazy sequence is evaluated once, here, and not again when it
        // is looped inside the data action.
        if (selectedIds is {}) {
            selectedIds = selectedIds.ToList();
        }
        await DataActionExecutor.Run(async (dc, ct) => {
            // The filtered includes load groups in Order and only symptoms whose Symptom is
            // available, so unavailable symptoms never reach the picker or the form.
            var q = dc.Set<Contract>().AsNoTracking()
                .Include(it => it.DefaultCategory)
                .Include(it => it.SymptomGroups!.OrderBy(it2 => it2.Order))
                .ThenInclude(it => it.TargetSymptoms!.Where(it => it.Symptom!.IsAvailable))
                .ThenInclude(it => it.Symptom!.Category)
                .Where(it => it.ProjectId == projectId)
                .Where(it => EF.Functions.Like(it.RelatedCustomerLocationPath!, new ContractFilter().OrganizationLocationPath.GetPrefixPattern()))
                .IsEntityAvailable();
            // With exceptSomething set, the current contract is left out of the list.
            if (exceptSomething) q = q.Where(it => it.Id != contract.Id);
            var contracts = await q.ToListAsync(ct);
            SymptomGroup? g = null;
            // Each selected id overwrites g, so only the last id decides the group, and a last id
            // that matches nothing resets g to null. Example: ids 10 and 20, where 10 is in group
            // A and 20 is in no group, give null and the fallback below is used.
            if (selectedIds != null) {
                foreach (var selectedId in selectedIds) {
                    g = contracts
                        .SelectMany(it1 => it1.SymptomGroups!.SelectMany(it2 => it2.TargetSymptoms!))
                        .Where(it2 => it2.SymptomCategoryId == (category?.Id ?? contract.DefaultCategory?.Id))
                        .Where(it2 => it2.SymptomId == selectedId)
                        .Select(it2 => it2.Group)
                        .FirstOrDefault();
                }
            }
            // The fallback takes the group with the lowest Order across every loaded contract; g
            // stays null when no contract has groups.
            g ??= contracts
                .SelectMany(it1 => it1.SymptomGroups!)
                .OrderBy(it2 => it2.Order)
                .FirstOrDefault();

            var parameter = new CaseUpdateSelectSymptomFromGroupViewModel.Parameter {
                Title = AppResources.Symptoms,
                Contract = contract,
                Category = category,
                SelectedGroup = g,
                MotherId = motherId,
                IsWorkflowEnabled = workflowContext.IsWorkflowEnabled,
                TzOffset = workflowContext.TzOffset,
                BackStack = backStack,
            };
            var request = new ViewModelRequest(typeof(CaseUpdateSelectSymptomFromGroupViewModel), parameter, options);
            var navigator = new BaseEntityUpdateNavigator<CaseUpdateSelectSymptomFromGroupViewModel, SymptomGroup?> {
                Request = request,
                ResultAction = async (symptomGroup, _, viewModel, ct2) => {
                    // On any failure the Contract entries in the context's local view are cleared
                    // before the exception is passed on.
                    try {
                        await DataActionExecutor.Activate(async (dc, ct3) => {
                            if (symptomGroup != null) {
                                // Only symptoms of the chosen category are kept, or of the
                                // contract's default category when none was chosen.
                                var symptoms = symptomGroup.TargetSymptoms!
                                    .Where(it => it.Symptom!.Category!.Id == (category?.Id ?? contract.DefaultCategory?.Id))!
                                    .Select(it => (it.Symptom as Symptom)!)
                                    .ToList();
                                if (symptoms.IsAny()) {
                                    // Single throws unless the group's contract appears exactly
                                    // once in the loaded list, which holds when the group came
                                    // from one of these contracts.
                                    var c = contracts.Single(it => it.Id == symptomGroup.ContractId);
                                    var user = loginUser;
                                    await DoShowCaseUpdateFormAsync(viewModel, new CaseCreateModelView.Parameter {
                                        CaseCreateModelViewMode = CaseCreateModelView.Mode.Create,
                                        Contract = c,
                                        CategoryId = category?.Id ?? c.DefaultCategory?.Id,
                                        MotherId = motherId,
                                        MotherModelForSpot = motherModelForSpot,
                                        SiteOrganizationData = user.Organization,
                                        InitialPriorityId = custSymptoms.GetSymptomInitialPriorityId(),
                                        IsWorkflowEnabled = workflowContext.IsWorkflowEnabled,
                                        TzOffset = workflowContext.TzOffset,
                                        BackStack = backStack,
                                        Symptoms = symptoms.Select(it => it.ToModel()).ToList(),
                                    });
                                } else {
                                    // A picked group with no symptoms in this category closes the
                                    // picker instead of opening an empty form.
                                    await Close(viewModel, ct);
                                }
                                return;
                            }

                            // A null group reaches this line and deactivates the picker without
                            // closing it.
                            await Deactivate(viewModel, ct);
                        }, ct).ConfigureAwait(false);
                    } catch (Exception) {
                        dc.Set<Contract>().Local.Clear();
                        throw;
                    }
                },
            };

            await navigator.Navigate(Navigator, ct).ConfigureAwait(false);
        }, ct);
    }
}
