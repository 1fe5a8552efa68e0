using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Text;

using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

/// <summary>
/// Abstract base model for update lists.
/// </summary>
public abstract partial class BaseUpdateListModel : BaseShouldReloadModel
{
    /// <summary>
    /// Set by derived models to say whether new updates may be added; generated as a reactive
    /// property so bound views refresh when it changes.
    /// </summary>
    [Reactive]
    private bool canCreateUpdate;

    /// <summary>
    /// Collection of update models.
    /// </summary>
    [Reactive]
    private ICollection<UpdateModel> updateModels = [];

    /// <summary>
    /// Update model.
    /// </summary>
    public sealed class UpdateModel
    {
        /// <summary>
        /// Runtime type used to create the update.
        /// </summary>
        public Type CreationType { get; set; }

        /// <summary>
        /// Update entity type.
        /// </summary>
        public UpdateEntityType UpdateEntityType { get; init; }

        /// <summary>
        /// Update entity name.
        /// </summary>
        public string UpdateEntityName { get; init; }

        /// <summary>
        /// Update entity identifier.
        /// </summary>
        public long UpdateEntityId { get; init; }

        /// <summary>
        /// Update id.
        /// </summary>
        public long UpdateId { get; init; }

        /// <summary>
        /// Update synchronization id.
        /// </summary>
        public long? UpdateSyncId { get; init; }

        /// <summary>
        /// Update status.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Update status color (ARGB color code).
        /// </summary>
        public int StatusColor { get; set; }

        /// <summary>
        /// Update status color (ARGB color code).
        /// </summary>
        public int StatusArgbColor => StatusColor.ToArgbColor();

        /// <summary>
        /// Update description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Update creation date.
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// Update creation user.
        /// </summary>
        public string CreatedBy { get; set; }

        /// <summary>
        /// Collection of attachment models.
        /// </summary>
        public ICollection<AttachmentModel> AttachmentModels { get; set; } = [];

        /// <summary>
        /// Gets a value indicating whether to hide the related object information container.
        /// </summary>
        public bool ResolveHideRelatedObjectInformationContainer =>
            (UpdateEntityType is UpdateEntityType.WorkTicket && CreationType == typeof(WT))
            || (UpdateEntityType is UpdateEntityType.Case && CreationType == typeof(SR))
            || (UpdateEntityType is UpdateEntityType.Device);

        /// <summary>
        /// Generates the update title.
        /// </summary>
        /// <returns>The update title.</returns>
        public string GenerateTitle()
        {
            // Builds "<UpdatedOn> <date> <By> <author>\n<description>", e.g. two optional parts
            // appended only when present.
            StringBuilder title = new();

            // The date always leads the title, using the current culture's default DateTime
            // format, so the text depends on device locale.
            title.Append($"{AppResources.UpdatedOn} {Created}");

            // Author is optional; an empty or null name drops the whole " by ..." segment rather
            // than leaving a dangling label.
            if (!string.IsNullOrEmpty(CreatedBy))
            {
                title.Append($" {AppResources.By} {CreatedBy}");
            }

            // Description goes on its own line after the header; omitted when null or empty so the
            // title carries no trailing newline.
            if (!string.IsNullOrEmpty(Description))
            {
                title.Append($"\n{Description}");
            }

            // Returns at least the date header, never an empty string.
            return title.ToString();
        }
    }

    /// <summary>
    /// Attachment model.
    /// </summary>
    public sealed partial class AttachmentModel : ReactiveObject
    {
        /// <summary>
        /// Update entity type.
        /// </summary>
        public UpdateEntityType UpdateEntityType { get; set; }

        /// <summary>
        /// Attachment identifier.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Entity synchronization id.
        /// </summary>
        public long? EntitySyncId { get; set; }

        /// <summary>
        /// Update synchronization id.
        /// </summary>
        public long? UpdateSyncId { get; set; }

        /// <summary>
        /// Update file synchronization id.
        /// </summary>
        public long? UpdateFileSyncId { get; set; }

        /// <summary>
        /// File meta data.
        /// </summary>
        public FileMetaData FileMetaData { get; set; }

        /// <summary>
        /// File name.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Value indicating whether the thumbnail is already downloaded.
        /// </summary>
        [Reactive]
        private bool isThumbnailDownloaded;
    }
}
