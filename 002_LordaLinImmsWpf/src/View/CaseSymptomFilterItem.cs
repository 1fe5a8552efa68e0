/*
 * Symptom filter row: IsSelected is fixed at construction by whether the model's selected symptom
 * ids contain this row's id, and a click sends the id to CaseTypeSelectedCommand.
 */
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Wpf.View;

public class CaseSymptomFilterItem : CaseFilterListItem
{
    public bool IsSelected { get; private set; }

    public CaseSymptomFilterItem(BaseFilterStateModel model, CaseFilterListViewModel viewModel)
        : base(model, viewModel)
    {
        IsSelected = viewModel.Model.SelectedSymptomIds.Contains(Model.Id);
    }

    protected override void OnItemClick()
    {
        ViewModel.CaseTypeSelectedCommand.InvokeCommand(Model.Id);
    }
}
