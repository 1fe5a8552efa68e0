/*
 * Shows a case's updates as a clickable list and collects all of their attachments into a separate
 * files section below it. OnViewModelChanged adds the filter button binding on top of the base
 * bindings. UpdateList rebuilds both the list items and the files layout from ViewModel.Model each
 * time it runs.
 */
using System.Linq;
using System.Reactive.Disposables;
using System.Windows.Controls;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Layouts;
using LordaLin.Imms.Wpf.View.Utilities;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View;

public sealed partial class CaseUpdateListView :
    BaseUpdateListView<CaseUpdateListViewModel> {
    public CaseUpdateListView() {
        this.InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables) {
        base.OnViewModelChanged(disposables);

        if (ViewModel == null)
            return;

        // The filter picks which updates the case lists: all, the case's own, work ticket updates
        // or work ticket comments.
        this.BindCommand(ViewModel, vm => vm.ShowFilterPickerCommand, v => v.FilterButton)
            .DisposeWith(disposables);
    }

    protected override void UpdateList() {
        if (ViewModel?.Model == null)
            return;

        // Only work ticket updates get a click handler; other updates pass null, so clicking them
        // opens nothing.
        this.UpdateListBox.ItemsSource = ViewModel.Model.UpdateModels.Select(model =>
            new UpdateListItem(
                model,
                this.ViewModel.FileManager,
                model.UpdateEntityType == Models.UpdateEntityType.WorkTicket ? this.HandleClicked : null,
                this.HandleAttachmentClicked,
                true,
                true));

        // Flattens the attachments of every update, e.g. two updates with 2 and 0 attachments give
        // a list of 2, which makes the container visible.
        var attachments = ViewModel.Model.UpdateModels
            .SelectMany(it => it.AttachmentModels)
            .ToList();
        
        this.AttachmentsContainer.Visibility = attachments.Count > 0 
            ? System.Windows.Visibility.Visible 
            : System.Windows.Visibility.Collapsed;

        // Clearing first keeps repeated UpdateList calls from stacking several file layouts.
        this.FilesSection.Children.Clear();
        this.FilesSection.Children.Add(new AttachmentFileLayout(
            this.ViewModel.FileManager,
            this.ViewModel.EventBus,
            attachments,
            this.HandleAttachmentClicked));
    }

    /// <summary>
    /// Only items built for work ticket updates receive this handler, so the update's entity id is
    /// passed as the ticket to display.
    /// </summary>
    private void HandleClicked(Models.BaseUpdateListModel.UpdateModel model) {
        if (model.UpdateEntityType == Models.UpdateEntityType.WorkTicket)
            ViewModel?.DisplayWorkTicketForUpdateCommand.InvokeCommand(model.UpdateEntityId);
    }
}
