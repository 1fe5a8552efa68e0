using System.Data;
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
using LordaLin.Imms.Views;
using LordaLin.Imms.Utilities;
using FluentValidation;

namespace LordaLin.Imms.ViewModels;

// 案件登録に関する処理
public sealed partial class CaseUpdateViewModel : BaseUpdateViewModel
{
#if CATEGORY_PICKER_COPY // other version of ShowCategorySelectionIfNeededAsync (CaseUpdateViewModel.CreateCase.cs holds the one its callers use); nothing calls it
    /// <summary>
    /// Shows the category picker with the preselected category pinned on top, then, once a choice
    /// is made, gathers symptoms and notified persons and opens the case entry form.
    /// </summary>
    async Task ShowCaseCreateRecentCasesAsync(IImmutableStack<ViewModelBackStackEntry> backStack, Contract contract, ICollection<SRCategory> categories, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // An explicit CategoryId wins; zero is treated the same as no category.
        SRCategory? category = null;
        if (CategoryId != null && CategoryId.Value != 0)
            category = categories.FirstOrDefault(it => it.Id == CategoryId.Value);
        // The contract's default category is used only when it was created manually, and only if
        // it is among the offered categories.
        if (category == null) {
            if (contract.DefaultCategory is { CreatedManually: true })
                category = categories.FirstOrDefault(it => it.Id == contract.DefaultCategory.Id);
        }
        // At most one top item exists, so topItems[0] below is the preselected category.
        List<ItemPickerListViewModel.PickerItem>? topItems = category != null ? [new ItemPickerListViewModel.PickerItem(category.Id, category.Name)] : null;
        // The pinned category is removed from the main list so it does not appear twice.
        var itemsSource = topItems != null ? categories.Where(it => it.Id != topItems[0].Id).ToList() : categories;
        var items = itemsSource
            .OrderBy(it => it.Order)
            .ThenBy(it => it.Name)
            .Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name))
            .ToList();

        // Section titles are set only when a top section exists; without one the list is shown
        // untitled.
        var parameter = new ItemPickerListViewModel.Parameter {
            Title = AppResources.Categories,
            SelectedIds = topItems?.Select(it => it.Id).Take(1).ToHashSet() ?? new HashSet<long>(),
            TopItems = topItems,
            TopItemsTitle = topItems != null ? AppResources.DefaultCategory : null,
            Items = items,
            ItemsTitle = topItems != null ? AppResources.Categories : null,
            IsSingleValue = true,
            ShowSelectButtonIfItemPreselected = true,
            BackStack = backStack,
        };
        // Allow lets this picker open again even if an instance of the same view model is already
        // on screen.
        var options = ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy:DuplicateViewModelPolicy.Allow);
        var request = new ViewModelRequest(typeof(CaseUpdateItemPickerListViewModel), parameter, options);
        var navigator = new BaseEntityUpdateNavigator<CaseUpdateItemPickerListViewModel, HashSet<long>?> {
            Request = request,
            ResultAction = async (selectedIds, _, viewModel, ct2) => {
                // A null result means the picker was cancelled, so the flow closes without opening
                // the form.
                if (selectedIds == null) {
                    await Close(viewModel, ct2);
                    return;
                }

                await DataActionExecutor.Run(async (dc, ct3) => {
                    var symptoms = await GetSymptomsAsync(dc, selectedIds, ct3);
                    // The category used here is the one the user picked, so notified persons
                    // follow that choice.
                    var selectedCategory = categories.FirstOrDefault(it => selectedIds.Contains(it.Id));
                    var notifiedPersons = await GetNotifiedPersonsFromPreviousCaseAsync(dc, contract, selectedCategory, symptoms, ct3);
                    await DoShowCaseUpdateFormAsync(new() {
                        Contract = contract,
                        Category = selectedCategory,
                        Symptoms = symptoms,
                        NotifiedPersons = notifiedPersons,
                    }, customFieldsModel, ct3);
                }, ct2);
            },
        };

        await navigator.Navigate(Navigator, ct);
    }
#endif

    /// <summary>
    /// Lists recent cases for the category; an id of zero means "none of these", any other id is a
    /// template to start from.
    /// </summary>
    async Task DoShowRecentCasesAsync(IImmutableStack<ViewModelBackStackEntry> backStack, Contract contract, SRCategory category,
        IEnumerable<SR> cases, EntityCustomFieldsModel customFieldsModel, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var fieldBehaviorModel = await caseCreateModelBuilder.GetFieldBehaviorModelAsync(contract, category, ct);
        var parameter = new CaseUpdateRecentCasesViewModel.Parameter {
            CategoryName = category.Name,
            Cases = [.. cases.Select(it => new RecentCaseListModel(it, it.State?.IsOpen ?? false) { FieldBehaviorModel = fieldBehaviorModel })],
            BackStack = backStack,
        };
        var options = ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy:DuplicateViewModelPolicy.Allow);
        var request = new ViewModelRequest(typeof(CaseUpdateRecentCasesViewModel), parameter, options);
        var navigator = new BaseEntityUpdateNavigator<CaseUpdateRecentCasesViewModel, long?> {
            Request = request,
            ResultAction = async (caseTemplateId, caseActivityNavigator, viewModel, ct2) => {
                // A null result means the user backed out.
                if (caseTemplateId == null) {
                    await Close(viewModel, ct2);
                    return;
                }

                if (caseTemplateId.Value == 0) {
                    // The current screen is pushed first, so going back from symptom selection
                    // returns to this list.
                    backStack = backStack.Push(new ViewModelBackStackEntry(request, caseActivityNavigator.Navigate));
                    await ShowSymptomSelectionIfNeededAsync(backStack, contract, category, customFieldsModel, ct2);
                    return;
                }

                var config = await caseCreateModelBuilder.GetConfigurationForTemplateAsync(caseTemplateId.Value, ct2);
                // When no configuration is found for the template, the flow closes instead of
                // opening an empty form.
                if (config != null) {
                    await DoShowCaseUpdateFormAsync(config, customFieldsModel, ct2);
                } else {
                    await Close(viewModel, ct2);
                }
            },
        };

        await navigator.Navigate(Navigator, ct);
    }

#if CASE_FORM_COPY // one-of-several copy: CaseUpdateViewModel.cs holds the DoShowCaseUpdateFormAsync its callers use
    /// <summary>
    /// Builds the parameter for the case form from a configuration and opens it; an existing Model
    /// is reused, otherwise a new one is created.
    /// </summary>
    async Task DoShowCaseUpdateFormAsync(CaseCreateModelBuilder.Configuration configuration,
        EntityCustomFieldsModel? viewCustomFields, CancellationToken ct)
    {
        var contract = configuration.Contract;

        OID? oid = null;
        // All notified persons are merged into one OID, which the Auto suggestion behavior reads
        // from.
        if (configuration.NotifiedPersons != null) {
            foreach (var it in configuration.NotifiedPersons.Select(it => new OID(it))) {
                oid = oid.InitIfNull(it).Unite(it);
            }
        }

        // Auto prefers a person over a user from the merged OID, Specified takes the template's
        // contact, and anything else uses the first notified person.
        var contactId = configuration.Template?.SuggestionBehavior switch {
            SuggestionBehavior.Auto => (oid?.Person?.Id ?? oid?.User?.Id),
            SuggestionBehavior.Specified => configuration.Template?.SuggestedContactId,
            _ => configuration.NotifiedPersons?.FirstOrDefault()?.Id,
        };

        var updateModel = configuration.Model;
        if (updateModel == null) {
            var model = await caseCreateModelBuilder.CreateAsync(configuration, ct);
            var index = OID.GetIndex(contactId);
            // The contact index is kept only when it is a per-attribute index; otherwise no
            // contact is preselected.
            model.ContactPersonIndex = OID.PerAttribute.Contains(index) ? index : (int?)null;

            var user = await dc.Set<User>().Where(it => it.Id == Navigator.AppService.UserId).SingleOrDefaultAsync();
            // The login user fills NotifiedUser only when the builder left it null.
            model.NotifiedUser ??= OID.Create(user);

            updateModel = model;
        }

        var motherId = updateModel!.MotherId;
        long? motherContractId = null;
        long? motherCategoryId = null;
        long? motherCustomerOrganizationId = null;
        // If the mother case is not found, all three mother fields stay null while MotherId is
        // still passed on.
        if (motherId != null) {
            var mother = await dc.Set<SR>()
                .Select(it => new {
                    it.Id,
                    it.ContractId,
                    it.CategoryId,
                    CustomerOrganizationId = it.Organization!.Id,
                })
                .Where(it => it.Id == motherId.Value)
                .FirstOrDefaultAsync(ct);
            if (mother != null) {
                motherContractId = mother.ContractId;
                motherCategoryId = mother.CategoryId;
                motherCustomerOrganizationId = mother.CustomerOrganizationId;
            }
        }

        var defaultFieldBehaviorModel = await caseCreateModelBuilder.GetFieldBehaviorModelAsync(contract, configuration.Category, ct);
        var f = fieldBehaviorModel;
        // Title falls back from the original workflow to the template and then to its first
        // symptom, ending with an empty string; Description has no such final fallback and can be
        // null.
        var parameter = new CaseUpdateViewModel.Parameter {
            ProjectId = projectId,
            CaseCreateModelViewParameter = configuration.Parameter,
            ContractId = contract.Id,
            MotherId = motherId,
            MotherContractId = motherContractId,
            MotherCategoryId = motherCategoryId,
            MotherCustomerOrganizationId = motherCustomerOrganizationId,
            ReadOnly = readOnly,
            UpdateModel = updateModel,
            Symptoms = configuration.Symptoms,
            Photos = configuration.Photos.IsAny() ? configuration.Photos : default,
            CustomFieldsModel = viewCustomFields,
            Title = configuration.OriginalWf?.Title
                ?? configuration.Template?.WfTitle
                ?? configuration.Template?.Symptoms.FirstOrDefault()?.SymptomTitle
                ?? "",
            Description = configuration.OriginalWf?.Description
                ?? configuration.Template?.WfDescription
                ?? configuration.Template?.Symptoms.FirstOrDefault()?.SymptomDescription,
            InitialPriorityId = configuration.Symptoms.OrderByDescending(it => it.Id).First().InitialPriorityId,
            FieldBehaviors = reacceptance is { DateTime: var dt, IsSpot: false } && DateTime.UtcNow.ToLocal(loginUser.LocationPath).Date == dt.Date
                ? f
                : SRFieldBehaviorModel.ApplyReadOnlyCategory(f, f.CategoryReadOnly),
            DefaultFieldBehaviors = defaultFieldBehaviorModel,
        };
        // Ignore keeps a second form for the same view model from opening.
        var pickerOption = ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy:DuplicateViewModelPolicy.Ignore);
        var request = new ViewModelRequest(typeof(CaseUpdateViewModel), parameter, pickerOption);
        var navigator = new CaseUpdateViewModelNavigator<CaseUpdateViewModel> {
            ResultAction = async (result, viewModel, ct2) => {
                await DoSaveResult(result, request, viewModel, ct2);
            },
        };

        await navigator.Navigate(Navigator, ct).ConfigureAwait(false);
    }
#endif

    /// <summary>
    /// Returns one notified person per symptom, taken from the newest earlier case in the same
    /// contract and category that has that symptom. The list can contain duplicates and is empty
    /// when the policy is neither option.
    /// </summary>
    async Task<List<Person>> GetNotifiedPersonsFromPreviousCaseAsync(DataContext dc, Contract contract, SRCategory? category,
        List<Symptom> symptoms, CancellationToken ct)
    {
        List<Person> notifiedPersons = [];
#if NOTIFIED_FROM_PREVIOUS_CASE_COPY // other version's reporting policy: the model has no SRCategory policy, SR.NotifiedPerson or SR.OrganizationId, so the list stays empty
        switch (category?.MayReportedByPreviousSameCategoryCase) {
        case SRCategory.CaseReportingPolicy.FromLastCase:
            foreach (var symptom in symptoms) {
                var sr = await dc.Set<SR>()
                    .Include(it => it.NotifiedPerson)
                    .Where(it => it.ContractId == contract.Id)
                    .Where(it => it.CategoryId == category.Id)
                    .Where(it => it.Symptoms!.Any(it => it.SymptomId == symptom.Id))
                    .OrderByDescending(it => it.Id)
                    .Take(1)
                    .FirstOrDefaultAsync(ct);
                // A zero id counts as no notified person. When the navigation property is not
                // loaded, a stub holding only the id is added.
                if (sr?.NotifiedPersonId is { } notifiedPersonId && notifiedPersonId != 0) {
                    notifiedPersons.Add(sr.NotifiedPerson ?? new() { Id = notifiedPersonId });
                }
            }
            break;
        // Same as above, but limited to cases of the user's own organization.
        case SRCategory.CaseReportingPolicy.FromLastCaseUngrouped:
            foreach (var symptom in symptoms) {
                var sr = await dc.Set<SR>()
                    .Include(it => it.NotifiedPerson)
                    .Where(it => it.ContractId == contract.Id)
                    .Where(it => it.CategoryId == category.Id)
                    .Where(it => it.Symptoms!.Any(it => it.SymptomId == symptom.Id))
                    .Where(it => it.OrganizationId == userOrganization.Id)
                    .OrderByDescending(it => it.Id)
                    .Take(1)
                    .FirstOrDefaultAsync(ct);
                if (sr?.NotifiedPersonId is { } notifiedPersonId && notifiedPersonId != 0) {
                    notifiedPersons.Add(sr.NotifiedPerson ?? new() { Id = notifiedPersonId });
                }
            }
            break;
        }
#endif
        return notifiedPersons;
    }
}
