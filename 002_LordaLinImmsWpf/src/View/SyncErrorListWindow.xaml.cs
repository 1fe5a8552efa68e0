/*
 * Shows a modal list of synchronization errors taken from the view model. When a view model is
 * attached, its error set is copied into a local collection on the main thread, and that
 * collection becomes the list's item source. The discard button runs the view model's command, and
 * a button on each row opens that error's details.
 */
using System.CodeDom.Compiler;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

[WindowPresentation(Modal = true, WindowId = "SyncErrorListWindow")]
public partial class SyncErrorListWindow : WindowView<SyncErrorListViewModel>
{
    /// <summary>
    /// This is the list's item source; it holds only what the binding in OnViewModelChanged puts
    /// into it.
    /// </summary>
    private readonly IObservableCollection<SyncError> syncErrors = new ObservableCollectionExtended<SyncError>();

    public SyncErrorListWindow()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        // With no view model, nothing is bound and ItemsSource is left unset.
        if (ViewModel is null)
        {
            return;
        }

        ViewModel.SyncErrors
            .BindOnMainThread(syncErrors, disposables);

        SyncErrorsList.ItemsSource = syncErrors;

        this.BindCommand(ViewModel, vm => vm.DiscardErrorsCommand, v => v.DiscardButton)
            .DisposeWith(disposables);
    }

    private void OnSyncDetailsDisplay(object sender, RoutedEventArgs e)
    {
        // Only buttons whose Tag holds a SyncError open details; any other sender is ignored.
        if (sender is RadButton { Tag: SyncError syncError })
        {
            // This is fire-and-forget with no cancellation, so the click handler returns before
            // the details are shown.
            ViewModel.ShowErrorDetailsAsync(syncError, CancellationToken.None)
                .RunAndForget();
        }
    }
}
