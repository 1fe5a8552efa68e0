/*
 * Holds a device's comments and attachments for display. Comments live in CommentsSource and are
 * read through Comments. The titles append the current counts, and OrderedImageAttachments narrows
 * Attachments to images. The [Reactive] fields become change-notifying properties through the
 * source generator.
 */
using System.Collections.ObjectModel;
using DynamicData;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

public sealed partial class DeviceCommentsListModel : ReactiveUI.ReactiveObject
{
    public sealed class CommentModel
    {
        public long CommentId { get; init; }
        public string? CreatedByName { get; init; }
        public DateTime CreationDate { get; init; }
        public string? CommentText { get; init; }

        // Attachments
        public int AttachmentCount { get; init; }
        public string? AttachmentName { get; init; }
        public bool HasAttachments => AttachmentCount != 0;
    }

    [Reactive] private long deviceSyncId;
    [Reactive] private bool canCreateUpdate;
    public IObservableList<CommentModel> Comments => CommentsSource.AsObservableList();
    /// <summary>
    /// The count is read on each access, so three items in CommentsSource give the resource text
    /// followed by " (3)".
    /// </summary>
    public string CommentsTitle => $"{AppResources.Comments} ({Comments.Items.Count})";
    public string AttachmentsTitle => $"{AppResources.Attachments} ({Attachments.Count})";
    /// <summary>
    /// Builds a new list on each read, keeping the collection's order and dropping files whose
    /// metadata is not an image.
    /// </summary>
    public IList<BaseUpdateListModel.AttachmentModel> OrderedImageAttachments => [.. Attachments.Where(it => it.FileMetaData.IsImage)];
    public readonly SourceList<CommentModel> CommentsSource = new();

    [Reactive]
    private ObservableCollection<BaseUpdateListModel.AttachmentModel> attachments = [];
}
