/*
 * Shows a device's cases in six sections: LOTO, related LOTO, issues, related issues, non-LOTO and
 * related non-LOTO. Each section is filled from the matching SectionData on the view model's
 * Model. The two create buttons are bound to view model commands. Picking a case in a list sends
 * its Id to CaseClickedCommand. Each closed-cases link sends its own ClosedCasesType to
 * ClosedCaseClickedCommand. Every binding and subscription is attached to the disposables handed
 * in for the current view model.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.View.Layouts;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

public partial class DeviceCaseListView : UserControlView<DeviceCaseListViewModel>
{
    public DeviceCaseListView()
    {
        InitializeComponent();
    }
    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);
        // With no view model there is nothing to bind, so no commands or subscriptions are set up.
        if (ViewModel == null)
        {
            return;
        }

        this.BindCommand(
                ViewModel,
                viewModel => viewModel.CreateLotoCaseCommand,
                view => view.LotoCreateCaseButton)
            .DisposeWith(disposables);
        
        this.BindCommand(
                ViewModel,
                viewModel => viewModel.CreateNonLotoCaseCommand,
                view => view.NonLotoCreateCaseButton)
            .DisposeWith(disposables);

        // Null models are filtered out so UpdateUi only redraws with data. The hop to the main
        // thread is needed because UpdateUi sets control properties, which must happen on the UI
        // thread.
        ViewModel
            .WhenAnyValue(viewModel => viewModel.Model)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Where(model => model != null)
            .Subscribe(_ =>
            {
                UpdateUi();
            })
            .DisposeWith(disposables);
        
        // The toggle's value is ignored; any change redraws every section, even if Model is still
        // the same instance. WhenAnyValue also emits the current value on subscribe, so this runs
        // once straight away.
        ViewModel
            .WhenAnyValue(vm => vm.RefreshUiToggle)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                UpdateUi();
            })
            .DisposeWith(disposables);
    }

    private void UpdateUi()
    {
        // This guard is needed because the refresh stream has no null filter, unlike the Model
        // stream.
        if (ViewModel?.Model == null)
        {
            return;
        }

        // Each helper does the same three steps for its section: it sets the header text, the
        // closed-cases link text and the list items.
        UpdateLotoCasesUi(ViewModel.Model.LotoCases);
        UpdateRelatedLotoCasesUi(ViewModel.Model.RelatedLotoCases);
        UpdateIssueCasesUi(ViewModel.Model.ProblemCases);
        UpdateRelatedIssueCasesUi(ViewModel.Model.RelatedIssueCases);
        UpdateCasesUi(ViewModel.Model.NonLotoCases);
        UpdateRelatedCasesUi(ViewModel.Model.RelatedNonLotoCases);
    }
    
    private void UpdateLotoCasesUi(DeviceAllCaseTypesModel.SectionData model)
    {
        LotoSectionHeader.SetHeader(model.SectionHeader);
        LotoClosedLayout.EntryName = model.ClosedCasesText;
        LotoList.ItemsSource = model.Cases;
    }
    
    private void UpdateRelatedLotoCasesUi(DeviceAllCaseTypesModel.SectionData model)
    {
        RelatedLotoSectionHeader.SetHeader(model.SectionHeader);
        RelatedLotoClosedLayout.EntryName = model.ClosedCasesText;
        RelatedLotoList.ItemsSource = model.Cases;
    }
    
    private void UpdateIssueCasesUi(DeviceAllCaseTypesModel.SectionData model)
    {
        IssuesSectionHeader.SetHeader(model.SectionHeader);
        IssuesClosedLayout.EntryName = model.ClosedCasesText;
        IssuesList.ItemsSource = model.Cases;
    }
    
    private void UpdateRelatedIssueCasesUi(DeviceAllCaseTypesModel.SectionData model)
    {
        RelatedIssuesSectionHeader.SetHeader(model.SectionHeader);
        RelatedIssuesClosedLayout.EntryName = model.ClosedCasesText;
        RelatedIssuesList.ItemsSource = model.Cases;
    }
    
    private void UpdateCasesUi(DeviceAllCaseTypesModel.SectionData model)
    {
        CasesSectionHeader.SetHeader(model.SectionHeader);
        CasesClosedLayout.EntryName = model.ClosedCasesText;
        CasesList.ItemsSource = model.Cases;
    }
    
    private void UpdateRelatedCasesUi(DeviceAllCaseTypesModel.SectionData model)
    {
        RelatedCasesSectionHeader.SetHeader(model.SectionHeader);
        RelatedCasesClosedLayout.EntryName = model.ClosedCasesText;
        RelatedCasesList.ItemsSource = model.Cases;
    }
    
    private void DeviceCaseListOnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only the first newly selected case is used. A change that only deselects has no added
        // items, so it gives null and is ignored.
        var firstItem = e.AddedItems.OfType<DeviceCaseListModel>().FirstOrDefault();
        if (firstItem != null)
        {
            ViewModel?.CaseClickedCommand?.InvokeCommand(firstItem.Id);
        }
    }

    /// <summary>
    /// The six closed-case handlers differ only in the ClosedCasesType they pass, which tells the
    /// command which section was clicked.
    /// </summary>
    private void OnClosedLotoClick(object sender, RoutedEventArgs e)
    {
        ViewModel?.ClosedCaseClickedCommand?.InvokeCommand(ClosedCasesType.LotoCases);
    }
    
    private void OnClosedRelatedLotoClick(object sender, RoutedEventArgs e)
    {
        ViewModel?.ClosedCaseClickedCommand?.InvokeCommand(ClosedCasesType.RelatedLotoCases);
    }
    
    private void OnClosedIssuesClick(object sender, RoutedEventArgs e)
    {
        ViewModel?.ClosedCaseClickedCommand?.InvokeCommand(ClosedCasesType.Issues);
    }
    
    private void OnClosedRelatedIssuesClick(object sender, RoutedEventArgs e)
    {
        ViewModel?.ClosedCaseClickedCommand?.InvokeCommand(ClosedCasesType.RelatedIssues);
    }
    
    private void OnClosedCasesClick(object sender, RoutedEventArgs e)
    {
        ViewModel?.ClosedCaseClickedCommand?.InvokeCommand(ClosedCasesType.NonLotoCases);
    }
    
    private void OnClosedRelatedCasesClick(object sender, RoutedEventArgs e)
    {
        ViewModel?.ClosedCaseClickedCommand?.InvokeCommand(ClosedCasesType.RelatedNonLotoCases);
    }
}
