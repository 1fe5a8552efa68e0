/*
 * Runs the symptom step of creating a case: a symptom picker is opened with settings taken from
 * the category and the form's field rules, and the picked IDs come back through a navigator
 * callback. When symptoms are picked, they and the persons to notify are loaded in one data
 * context and the case form opens. A cancelled pick closes the picker instead.
 */
using System.Collections.Immutable;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.ViewModels;

public sealed partial class CaseUpdateViewModel : BaseUpdateViewModel, IViewModelMarkInitialization
{
    private async Task DoShowSymptomSelectionAsync(IImmutableStack<ViewModelBackStackEntry> backStack, Contract contract, SRCategory category,
        EntityCustomFieldsModel customFieldsModel, SRFieldBehaviorFormModel fieldBehaviorFormModel, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        
        var p = new SymptomPickerListViewModel.Parameter
        {
            Title = AppResources.Issues,
            SelectedIds = [],
            ForceSelection = fieldBehaviorFormModel.IsCurrentlyRequiredForFormValidation(SRField.Symptom, true),
            CategoryId = category.Type == MaintenanceCategoryType.Problem ? category.Id : 0,
            ShowSelectButtonIfItemPreselected = true,
            BackStack = backStack,
            IsOnlyLeafItemSelectable = true
        };

        // Allows the picker to be presented even if a view model of the same type is already open.
        var options = ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow);
        var vmRequest = new ViewModelRequest(typeof(CaseUpdateSymptomPickerListViewModel), p, options);
        // The callback captures contract, category and custom fields, so the case form can be
        // built once the picker returns its IDs.
        await new BaseEntityUpdateNavigator<CaseUpdateSymptomPickerListViewModel, HashSet<long>>
        {
            Request = vmRequest,
            ResultAction = (selectedIds, navigator, viewModel, token) =>
                OnSymptomsSelectedAsync(selectedIds, navigator, viewModel, contract, category, customFieldsModel, token)
        }.Navigate(Navigator, ct);
    }
    /// <summary>
    /// A null selection means the picker was cancelled, so the flow closes; otherwise the case form
    /// opens with the chosen symptoms and the persons notified on earlier cases with them.
    /// </summary>
    private async Task OnSymptomsSelectedAsync(HashSet<long>? selectedIds, BaseEntityUpdateNavigator<CaseUpdateSymptomPickerListViewModel, HashSet<long>> navigator,
        CaseUpdateSymptomPickerListViewModel viewModel, Contract contract, SRCategory category, EntityCustomFieldsModel customFieldsModel, CancellationToken ct)
    {
        if (selectedIds == null)
        {
            await Close(viewModel, ct);
            return;
        }

        await DataActionExecutor.Run(async (DataContext dc, CancellationToken ct2) =>
        {
            // Symptoms load first because the notified-person lookup below needs them, and both
            // queries share the same data context.
            var symptoms = await GetSymptomsAsync(dc, selectedIds, ct2);
            await DoShowCaseUpdateFormAsync(new CaseCreateModelBuilder.Configuration
            {
                Contract = contract,
                Category = category,
                Symptoms = symptoms,
                NotifiedPersons = await GetNotifiedPersonsFromPreviousCaseAsync(dc, contract, category, symptoms, ct2),
            }, customFieldsModel, ct2);
        }, ct);
    }
}
