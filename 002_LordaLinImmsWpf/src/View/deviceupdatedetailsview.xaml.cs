/*
 * Right-frame view for one device update: it sets the comment header and, when the view model
 * changes, rebuilds the attachments section from the model's attachment list, sending attachment
 * taps to the view model's command.
 */
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Layouts;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "NavigationView.NavRightView", Tag = "RightFrame")]
public partial class DeviceUpdateDetailsView : UserControlView<DeviceUpdateDetailsViewModel>
{
    public DeviceUpdateDetailsView()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(System.Reactive.Disposables.CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);
        CommentSectionHeader.SetHeader(AppResources.Comment);
        UpdateFilesSection();
    }

    /// <summary>
    /// Hides the attachments container when the list is empty and always clears old content, so
    /// nothing stale stays on screen; otherwise it sets a header with the count, e.g. "Attachments
    /// (3)", and adds a single layout holding every attachment.
    /// </summary>
    private void UpdateFilesSection() {
        if (ViewModel?.Model == null) return;

        var areAttachmentsPresent = ViewModel.Model.Attachments.Count != 0;
        AttachmentsContainer.Visibility = areAttachmentsPresent
            ? System.Windows.Visibility.Visible
            : System.Windows.Visibility.Collapsed;
        FilesSection.Children.Clear();

        if (!areAttachmentsPresent) return;
        AttachmentsSectionHeader.SetHeader(
            $"{AppResources.Attachments} ({ViewModel.Model.Attachments.Count})");
        FilesSection.Children.Add(new AttachmentFileLayout(
            ViewModel.FileManager,
            ViewModel.EventBus,
            ViewModel.Model.Attachments,
            HandleAttachmentTap));
    }

    private void HandleAttachmentTap(BaseUpdateListModel.AttachmentModel attachmentModel) => ViewModel
        ?.AttachmentClickedCommand.InvokeCommand(attachmentModel);
}
