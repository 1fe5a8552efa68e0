/*
 * Fills the update list from the view model's model: one row per update, plus a files section
 * listing every attachment across all updates.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Diagnostics;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Layouts;
using LordaLin.Imms.Wpf.View.Utilities;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View
{
    public sealed partial class WorkTicketUpdateListView : BaseUpdateListView<WorkTicketUpdateListViewModel>
    {
        public WorkTicketUpdateListView()
        {
            InitializeComponent();
        }

        protected override void UpdateList()
        {
            // Without a view model or model the current content is left as it is.
            if (ViewModel?.Model == null) {
                return;
            }

            // Select is lazy, so rows are built when the list box enumerates the source.
            UpdateListBox.ItemsSource = ViewModel.Model.UpdateModels
                .Select(model => new UpdateListItem(model, ViewModel.FileManager, null, HandleAttachmentClicked, true, true));

            var attachments = ViewModel.Model.UpdateModels.SelectMany(it => it.AttachmentModels).ToList();
            AttachmentsContainer.Visibility = attachments.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

            // Clearing first keeps repeated calls from stacking several file layouts.
            FilesSection.Children.Clear();
            FilesSection.Children.Add(new AttachmentFileLayout(ViewModel.FileManager, ViewModel.EventBus, attachments, HandleAttachmentClicked));
        }
    }
}
