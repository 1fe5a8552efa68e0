/*
 * Lists a case's work tickets and forwards the create and select actions to the view model. The
 * view model's WorkTickets are copied into a local collection on the main thread, and the list box
 * shows that collection.
 */
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using DynamicData;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using Telerik.Windows.Controls;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Utilities;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View;

public sealed partial class CaseWorkTicketListView : UserControlView<CaseWorkTicketListViewModel> {
    /// <summary>
    /// Lives as long as the view, so the list box keeps the same source across view model changes.
    /// </summary>
    private readonly IObservableCollection<WorkTicketListModel> workTickets =
        new ObservableCollectionExtended<WorkTicketListModel>();

    public CaseWorkTicketListView() {
        this.InitializeComponent();
    }

    protected override void OnViewModelChanged(System.Reactive.Disposables.CompositeDisposable disposables) {
        base.OnViewModelChanged(disposables);

        // The binding is tied to disposables, so it ends when the next view model replaces this
        // one.
        this.ViewModel?.WorkTickets
            .BindOnMainThread(this.workTickets, disposables);
        
        this.WorkTicketListBox.ItemsSource = this.workTickets;

        this.BindCommand(this.ViewModel, vm => vm.CreateWorkTicketCommand, v => v.CreatWorkTicketButton)
            .DisposeWith(disposables);
    }

    private void OnWorkTicketClicked(object sender, SelectionChangedEventArgs e) {
        // Only the first newly selected ticket is used; a pure deselection adds nothing and does
        // nothing.
        var workTicketModel = e.AddedItems.OfType<WorkTicketListModel>().FirstOrDefault();
        if (workTicketModel is not null)
            this.ViewModel?.ShowWorkTicketDetailsCommand.InvokeCommand(workTicketModel.Id);
    }
}
