/*
 * Shows a work ticket's extra fields as labelled rows and hides each row that has nothing to show.
 * Each text row gets two bindings to the same model property: one sets the row's text and the
 * other sets its visibility. The case row is shown by a different rule, a nonzero case id, and it
 * also runs the command that opens the case. All bindings are made on activation and are tied to
 * that activation's disposables.
 */
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Extensions;
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View;

public sealed partial class WorkTicketAdditionalDetailsView
{
    /// <summary>
    /// The container sets its ViewModel; the rows are bound on activation.
    /// </summary>
    public WorkTicketAdditionalDetailsView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Shows the model's fields that hold a value; the case row opens the parent case.
    /// </summary>
    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // With no ViewModel at activation, nothing is bound here and every row keeps the state set
        // in its XAML.
        if (ViewModel is null)
        {
            return;
        }

        this.OneWayBind(ViewModel, vm => vm.Model!.CaseNumber, v => v.CaseEntry.EntryValue).DisposeWith(disposables);
        // Visibility follows CaseId, not CaseNumber. A CaseId of 0 collapses the row even when a
        // case number text is present.
        this.OneWayBind(ViewModel, vm => vm.Model!.CaseId, v => v.CaseEntry.Visibility, caseId => ToVisibility(caseId != 0)).DisposeWith(disposables);
        // The case row doubles as the button for ShowCaseDetailsCommand, so it can only be clicked
        // while it is visible.
        this.BindCommand(ViewModel, vm => vm.ShowCaseDetailsCommand, v => v.CaseEntry).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model!.CompositeJobNumber, v => v.JobNumberEntry.EntryValue).DisposeWith(disposables);
        // A null, empty or whitespace-only job number, such as "  ", collapses this row through
        // HasValue.
        this.OneWayBind(ViewModel, vm => vm.Model!.CompositeJobNumber, v => v.JobNumberEntry.Visibility, HasValue).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model!.ContractName, v => v.ContractEntry.EntryValue).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model!.ContractName, v => v.ContractEntry.Visibility, HasValue).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model!.PmRuleName, v => v.PmRuleEntry.EntryValue).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model!.PmRuleName, v => v.PmRuleEntry.Visibility, HasValue).DisposeWith(disposables);
        // EstimatedCost goes through HasValue like the text fields, so it is shown exactly as the
        // model gives it.
        this.OneWayBind(ViewModel, vm => vm.Model!.EstimatedCost, v => v.EstimatedCostEntry.EntryValue).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model!.EstimatedCost, v => v.EstimatedCostEntry.Visibility, HasValue).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model!.Description, v => v.DescriptionEntry.EntryValue).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model!.Description, v => v.DescriptionEntry.Visibility, HasValue).DisposeWith(disposables);
    }

    /// <summary>
    /// Collapsed rather than Hidden, so an empty row takes no layout space.
    /// </summary>
    private static Visibility ToVisibility(bool isVisible) => isVisible ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// For example, "abc" gives Visible, while null or " " gives Collapsed.
    /// </summary>
    private static Visibility HasValue(string? value) => ToVisibility(!string.IsNullOrWhiteSpace(value));
}
