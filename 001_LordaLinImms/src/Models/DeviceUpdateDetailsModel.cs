/*
 * Carries a device update's creator, creation date, comment and attachments for display.
 */
using System.Collections.ObjectModel;

namespace LordaLin.Imms.Models;

public sealed class DeviceUpdateDetailsModel
{
    public string? CreatedByName { get; init; }

    public DateTime? CreationDate { get; init; }

    public ObservableCollection<BaseUpdateListModel.AttachmentModel> Attachments { get; init; } = [];

    /// <summary>
    /// Builds a new list on every read, keeping only image attachments in their existing order.
    /// </summary>
    public IList<BaseUpdateListModel.AttachmentModel> OrderedImageAttachments =>
        [..Attachments.Where(it => it.FileMetaData.IsImage)];

    public string? Comment { get; init; }
}
