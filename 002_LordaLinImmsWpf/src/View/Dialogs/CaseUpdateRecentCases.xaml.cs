/*
 * Lists recent cases for the case-update window. The view model's Cases are mirrored on the main
 * thread into a collection shown by CaseList. Each change set from Cases rebuilds the action area,
 * which holds a single button that creates a new case of the view model's category. Choosing a
 * case sends its id to SelectCaseCommand.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;
using Telerik.Windows.Controls;
using SelectionChangedEventArgs = System.Windows.Controls.SelectionChangedEventArgs;

namespace LordaLin.Imms.Wpf.View.Dialogs;

[ContentPresentation(WindowId = "CaseUpdateWindow", ContentId = "CaseUpdateWindow.CaseUpdateContent")]
public partial class CaseUpdateRecentCases : UserControlView<CaseUpdateRecentCasesViewModel>
{
    private readonly DynamicData.Binding.IObservableCollection<RecentCaseListModel> cases = new DynamicData.Binding.ObservableCollectionExtended<RecentCaseListModel>();
    
    public CaseUpdateRecentCases() => InitializeComponent();

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // Rebuilding on every change set keeps the button label in step with the current
        // CategoryName.
        ViewModel?.Cases.Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateUi())
            .DisposeWith(disposables);
            
        ViewModel?.Cases.BindOnMainThread(cases, disposables);

        CaseList.ItemsSource = cases;
    }
    
    private void UpdateUi()
    {
        if (ViewModel == null)
            return;

        // Clearing first means repeated rebuilds leave exactly one button instead of adding
        // another each time.
        ActionsContainer.Children.Clear();
        var createCaseButton = new RadButton
        {
            Content = AppResources.CreateNew + " " + ViewModel.CategoryName,
            Style = (Style)ActionsContainer.FindResource("ActionButtonStyle")
        };
        
        createCaseButton.Click += (_, _) => ViewModel.CreateCaseCommand.InvokeCommand(Unit.Default);

        ActionsContainer.Children.Add(createCaseButton);
    }
    
    private void CaseListOnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The first newly selected case is used. A change that adds no selection does nothing.
        var model = e.AddedItems.OfType<RecentCaseListModel>().FirstOrDefault();
        if (model != null)
            ViewModel?.SelectCaseCommand.InvokeCommand(model.Id);
    }
}
