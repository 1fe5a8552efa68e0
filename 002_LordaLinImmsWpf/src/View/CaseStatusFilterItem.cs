/*
 * Status filter row: it is drawn SemiBold when its id equals the model's selected status id at
 * construction, and a click sends its id to CaseStatusSelectedCommand.
 */
using System.Windows;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Wpf.View;

public class CaseStatusFilterItem : CaseFilterListItem
{
    public CaseStatusFilterItem(BaseFilterStateModel model, CaseFilterListViewModel viewModel)
        : base(model, viewModel)
    {
        UpdateCaseStatusDetails(viewModel.Model.SelectedStatusId);
    }

    protected override void OnItemClick()
    {
        ViewModel.CaseStatusSelectedCommand.InvokeCommand(Model.Id);
    }

    /// <summary>
    /// The weight is worked out once, from the constructor; the list view rebuilds rows rather than
    /// updating this one.
    /// </summary>
    private void UpdateCaseStatusDetails(long statusId)
    {
        NameFontWeight = Model.Id == statusId
            ? FontWeights.SemiBold
            : FontWeights.Normal;
    }
}
