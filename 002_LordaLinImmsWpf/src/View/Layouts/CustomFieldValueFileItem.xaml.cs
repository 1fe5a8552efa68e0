/*
 * Shows one file-typed custom field value as an item and can replace its text with a cached image
 * thumbnail. When the value has a thumbnail and its attribute asks for an inline image, the
 * constructor either shows the thumbnail at once or waits for IsThumbnailDownloaded to become true
 * and then shows it on the main thread. That wait is a subscription held by the caller's
 * CompositeDisposable, so it ends when that container is disposed. Clicking runs ClickCommand,
 * which passes the field, value and entity to the file manager's DisplayFile without awaiting the
 * result.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Wpf.Utilities;
using Microsoft.Maui.Graphics;
using ReactiveUI;
using System;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace LordaLin.Imms.Wpf.View.Layouts
{
    public class CustomFieldValueFileItem : CustomFieldValueItem
    {
        private readonly CustomField customField;
        private readonly EntityDetailsModel entityDetails;
        private readonly ICustomFieldFileManager customFieldFileManager;
        /// <summary>
        /// Can be null; a null action makes OnItemClick open the file as read-only.
        /// </summary>
        private readonly Action saveAction;

        private System.Windows.Media.Imaging.BitmapImage image;
        public System.Windows.Media.Imaging.BitmapImage Image
        {
            get => image;
            set => SetProperty(ref image, value);
        }

        /// <summary>
        /// Bound by the view; each execution calls OnItemClick.
        /// </summary>
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ClickCommand { get; }

        public CustomFieldValueFileItem(
            CustomFieldValue customFieldValue,
            bool isFirstCustomFieldValue,
            CustomField customField,
            EntityDetailsModel entityDetails,
            ICustomFieldFileManager customFieldFileManager,
            Action saveAction,
            CompositeDisposable disposables) : base(customFieldValue, isFirstCustomFieldValue)
        {
            this.customField = customField ?? throw new ArgumentNullException(nameof(customField));
            this.entityDetails = entityDetails ?? throw new ArgumentNullException(nameof(entityDetails));
            this.customFieldFileManager = customFieldFileManager ?? throw new ArgumentNullException(nameof(customFieldFileManager));
            // Unlike the other dependencies, saveAction is not null-checked, because null is a
            // valid value meaning the item cannot save.
            this.saveAction = saveAction;

            // The container is checked for every item, even when no thumbnail subscription is
            // created.
            ArgumentNullException.ThrowIfNull(disposables);

            ClickCommand = ReactiveCommand.Create(OnItemClick);

            // Load thumbnail (if necessary)
            if (customFieldValue.DisplayFileData?.HasThumbnail == true &&
                customFieldValue.Attribute.InlineImage == true)
            {
                // If the thumbnail is already on hand, the method shows it and returns without
                // subscribing.
                if (customFieldValue.IsThumbnailDownloaded)
                {
                    ShowImageThumbnail();
                    return;
                }

                // WhenAnyValue emits the current value first, so a download that finishes between
                // the check above and this call is still handled. Where drops false values, and
                // ObserveOn moves the bitmap load onto the UI thread.
                customFieldValue.WhenAnyValue(
                    value => value.IsThumbnailDownloaded
                ).Where(
                    isThumbnailDownloaded => isThumbnailDownloaded
                ).ObserveOn(RxApp.MainThreadScheduler
                ).Subscribe(_ =>
                {
                    ShowImageThumbnail();
                }).DisposeWith(disposables);
            }
        }

        /// <summary>
        /// Loads the cached thumbnail into Image and refreshes FieldValue. It is called from the
        /// constructor or from the subscription.
        /// </summary>
        private void ShowImageThumbnail()
        {
            Data.Entities.FileMetaData fileMetaData = CustomFieldValue.DisplayFileData;
            // The data is read again here rather than captured, so a value whose file data is now
            // null exits quietly.
            if (fileMetaData == null)
            {
                return;
            }

            // Determine if file is cached. It should be by this time, but this will
            // allow proper handling in case it wasn't.
            var thumbnailFilename = customFieldFileManager.FileManager
                .GetPath(FileManagerType.Thumbnail, fileMetaData.Digest);
            // If the thumbnail file is missing, Image stays as it was and FieldValue is left
            // unchanged.
            if (!File.Exists(thumbnailFilename))
            {
                return;
            }

            Image = ImageHelper.NewBitmapImage(thumbnailFilename);
            // FieldValue is recomputed with a flag that tells whether a bitmap was obtained.
            FieldValue = CustomFieldValue.DetailsStringValue(Image != null);
        }

        private void OnItemClick()
        {
            // The read-only flag is true when there is no save action or the field is read-only.
            // For example, a save action with IsReadOnly true still opens the file as read-only.
            // The last argument is the parameter's default value. RunAndForget means the click
            // handler returns before the file is shown.
            customFieldFileManager
                .DisplayFile(
                    customField,
                    CustomFieldValue,
                    entityDetails,
                    saveAction == null || customField.IsReadOnly,
                    saveAction,
                    default)
                .RunAndForget();
        }
    }
}
