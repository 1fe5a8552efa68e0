/*
 * Shows a case's additional details as entry rows once the view is activated, each row bound
 * one-way to the view model's Model for both its value and its visibility. Every binding is added
 * to the activation's disposables, so disposing them removes all the bindings together.
 */
using System.Reactive.Disposables;
using System.Windows;
using LordaLin.Imms.ViewModels;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Interaction logic for CaseAdditionalDetailsView.xaml
/// </summary>
public sealed partial class CaseAdditionalDetailsView : UserControlView<CaseAdditionalDetailsViewModel>
{
    public CaseAdditionalDetailsView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Shows the model's fields; a row with an Is*Visible flag follows it, the others show when
    /// they hold a value.
    /// </summary>
    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // With no view model at activation nothing is bound, and this method does not bind later
        // if one arrives.
        if (ViewModel is null)
        {
            return;
        }

        this.OneWayBind(ViewModel, vm => vm.Model.Number, v => v.NumberEntry.EntryValue).DisposeWith(disposables);
        // The value drives its own visibility: HasValue collapses the row for null, empty or
        // whitespace text, so "  " hides the row and "A1" shows it.
        this.OneWayBind(ViewModel, vm => vm.Model.Number, v => v.NumberEntry.Visibility, HasValue).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model.ContractName, v => v.ContractEntry.EntryValue).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model.ContractName, v => v.ContractEntry.Visibility, HasValue).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model.ExternalNumber, v => v.ExternalNumberEntry.EntryValue).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model.ExternalNumber, v => v.ExternalNumberEntry.Visibility, HasValue).DisposeWith(disposables);
        // Here the text and the visibility come from separate properties, so the row can show
        // while its value is empty.
        this.OneWayBind(ViewModel, vm => vm.Model.CompositeJobNumber, v => v.JobNumberEntry.EntryValue).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model.IsJobNumberVisible, v => v.JobNumberEntry.Visibility, ToVisibility).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model.ReportedOn, v => v.ReportedOnEntry.EntryValue).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model.IsReportedOnVisible, v => v.ReportedOnEntry.Visibility, ToVisibility).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model.ReportedBy, v => v.ReportedByEntry.EntryValue).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model.IsReportedByVisible, v => v.ReportedByEntry.Visibility, ToVisibility).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model.EstimatedCost, v => v.EstimatedCostEntry.EntryValue).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model.IsEstimatedCostVisible, v => v.EstimatedCostEntry.Visibility, ToVisibility).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model.InitialEstimatedCost, v => v.InitialEstimatedCostEntry.EntryValue).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model.IsInitialEstimatedCostVisible, v => v.InitialEstimatedCostEntry.Visibility, ToVisibility).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model.ServiceBudget, v => v.ServiceBudgetEntry.EntryValue).DisposeWith(disposables);
        // ServiceBudget, like Number, ContractName and ExternalNumber, hides itself when blank
        // instead of using a flag.
        this.OneWayBind(ViewModel, vm => vm.Model.ServiceBudget, v => v.ServiceBudgetEntry.Visibility, HasValue).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model.Notify, v => v.NotifyEntry.EntryValue).DisposeWith(disposables);
        // Visibility follows NotifyCount, not the Notify text: a count of 0 collapses the row even
        // if the text is set, and a count of 1 or more shows it.
        this.OneWayBind(ViewModel, vm => vm.Model.NotifyCount, v => v.NotifyEntry.Visibility, count => ToVisibility(count > 0)).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model.Description, v => v.DescriptionEntry.EntryValue).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model.IsDescriptionVisible, v => v.DescriptionEntry.Visibility, ToVisibility).DisposeWith(disposables);
    }

    /// <summary>
    /// Collapsed rather than Hidden, so hidden rows give up their layout space.
    /// </summary>
    private static Visibility ToVisibility(bool isVisible) => isVisible ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Whitespace-only text counts as empty, the same as null.
    /// </summary>
    private static Visibility HasValue(string? value) => ToVisibility(!string.IsNullOrWhiteSpace(value));
}
