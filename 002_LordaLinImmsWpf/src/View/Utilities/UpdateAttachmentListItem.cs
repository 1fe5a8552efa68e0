/*
 * Presents one attachment of an update as a list row: its file name, a thumbnail read from local
 * storage, and a click command that passes the attachment model to a handler supplied by the
 * caller. The thumbnail is tried once, in the constructor, only when the model reports it
 * downloaded and the file exists.
 */
using System;
using System.IO;
using System.Reactive.Linq;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using CommunityToolkit.Diagnostics;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Wpf.View.Utilities
{
    public sealed partial class UpdateAttachmentListItem : ReactiveObject
    {
        public string FileName { get; }

        /// <summary>
        /// The generated Image property raises change notifications; it stays null when no
        /// thumbnail was loaded.
        /// </summary>
        [Reactive]
        private BitmapImage image;

        private readonly Action<BaseUpdateListModel.AttachmentModel> attachmentClickHandler;

        private readonly BaseUpdateListModel.AttachmentModel model;

        public bool ShowMoreIndicator { get; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ClickCommand { get; }

        public UpdateAttachmentListItem(BaseUpdateListModel.AttachmentModel model, IFileManager fileManager,
                                        Action<BaseUpdateListModel.AttachmentModel> attachmentClickHandler,
                                        bool showMoreIndicator = true)
        {
            this.model = model ?? throw new ArgumentNullException(nameof(model));
            this.ShowMoreIndicator = showMoreIndicator;
            // The handler is dropped when ShowMoreIndicator is false, so clicks then do nothing.
            this.attachmentClickHandler = this.ShowMoreIndicator ? attachmentClickHandler : null;

            FileName = model.FileName;

            if (model.IsThumbnailDownloaded) {
                LoadThumbnail(fileManager, model.FileMetaData);
            }

            ClickCommand = ReactiveCommand.Create(this.OnClick);
        }

        private void LoadThumbnail(IFileManager fileManager, FileMetaData fileMetaData)
        {
            var path = fileManager.GetPath(FileManagerType.Thumbnail, fileMetaData.Digest);

            // A missing file leaves Image unset instead of failing, even though the model reports
            // the thumbnail as downloaded.
            if (!File.Exists(path)) {
                return;
            }

            Image = ImageHelper.NewBitmapImage(path);
        }

        private void OnClick()
        {
            attachmentClickHandler?.Invoke(this.model);
        }
    }
}
