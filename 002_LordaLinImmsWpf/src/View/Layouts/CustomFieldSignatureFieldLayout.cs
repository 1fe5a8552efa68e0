/*
 * Shows a custom field's signatures as a list of thumbnail items, with an add button that captures
 * a new signature and a delete button on each item. Adding a signature opens the signature view
 * and writes the returned bitmap to a temporary PNG. The PNG is saved through the file manager, a
 * thumbnail is requested in the background, and the new value replaces any value marked as
 * default. Each SignatureFieldValueItem loads its thumbnail from the local cache or downloads it.
 * While the layout is loaded, it listens on the event bus for thumbnail-created events and reloads
 * the matching items, and clicking an item opens the full signature read-only.
 */
using DynamicData;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Layouts
{
    public partial class CustomFieldSignatureFieldLayout : CustomFieldLayout
    {
        private readonly ICustomFieldFileManager customFieldFileManager;
        private readonly EntityDetailsModel entityDetails;
        private readonly IFileManager fileManager;

        protected override string TemplateKey => "SignatureFieldTemplate";

        protected override bool ShowAddRowForFirstValue => true;

        public CustomFieldSignatureFieldLayout(
            CustomField customField,
            System.Reactive.Disposables.CompositeDisposable disposables,
            ICustomFieldFileManager customFieldFileManager,
            EntityDetailsModel entityDetails)
            : base(customField, disposables)
        {
            this.customFieldFileManager = customFieldFileManager ?? throw new ArgumentNullException(nameof(customFieldFileManager));
            this.entityDetails = entityDetails;

            InitializeComponent();

            fileManager = customFieldFileManager.FileManager;

            // Moves the fields container into row 2, column 0 of its grid, so the value items
            // appear there in this layout.
            System.Windows.Controls.Grid.SetRow(LayoutControl.FieldsContainer, 2);
            System.Windows.Controls.Grid.SetColumn(LayoutControl.FieldsContainer, 0);
        }

        public override void Configure(Action<CustomField> action)
        {
            base.Configure(action);

            // Label and icon are set after base.Configure; the icon is replaced only when the
            // "IconSignature" geometry resource is found.
            AddButton.SetLabelText(AppResources.Signature);

            if (Application.Current.TryFindResource("IconSignature") is System.Windows.Media.Geometry geometry)
            {
                AddButton.SetIconGeometry(geometry);
            }

            // Mirrors the field's ErrorMessage into the error text, moved onto the UI thread
            // before it touches the control; the subscription ends with the layout's disposables.
            CustomField.WhenAnyValue(it => it.ErrorMessage)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(it => ErrorMessage.Text = it)
                .DisposeWith(Disposables);
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            // The subscription is held only while loaded, so OnThumbnailCreatedComplete gets bus
            // events only when the control is on screen.
            customFieldFileManager.EventBus.Subscribe(this);
        }

        protected override void OnUnloaded()
        {
            // Pairs with the subscribe in OnLoaded, so events stop reaching this control once it
            // is unloaded.
            customFieldFileManager.EventBus.Unsubscribe(this);
            base.OnUnloaded();
        }

        protected override void UpdateItems()
        {
            // Rebuilds every item from VisibleValues on each call; each new item starts its own
            // thumbnail load in its constructor, and it is given the display and delete callbacks
            // of this layout.
            var items = CustomField.VisibleValues
                .Select(cfValue => new SignatureFieldValueItem(CustomField, cfValue, customFieldFileManager, entityDetails, OnDisplaySignature, OnDeleteButtonClick))
                .ToList();

            CustomFieldValueItems.Clear();
            CustomFieldValueItems.AddRange<CustomFieldItem>(items);

            AddButton.Visibility = ShouldDisplayAddRow()
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        protected override void OnAddButtonClick()
        {
            // Started without awaiting, so the click handler returns while the signature view is
            // open.
            ShowNewSignatureAsync().RunAndForget();
        }

        protected override void OnDeleteButtonClick(CustomFieldItem customFieldItem)
        {
            // A saved value is only flagged as deleted, with its file data moved to OldFileData,
            // so the removal can be persisted later.
            if (!customFieldItem.CustomFieldValue.IsNew)
            {
                customFieldItem.CustomFieldValue.IsDeleted = true;
                customFieldItem.CustomFieldValue.OldFileData = customFieldItem.CustomFieldValue.FileData;
                customFieldItem.CustomFieldValue.FileData = null;
            }
            else
            {
                // A new, unsaved value is removed outright, and its locally stored file is deleted
                // by digest.
                _ = CustomField.Values.Remove(customFieldItem.CustomFieldValue);

                if (customFieldItem.CustomFieldValue.FileData?.Digest is { } digest)
                {
                    fileManager.Delete(FileManagerType.File, digest);
                }
                
                // Restores the default value that AddCustomFieldValue took out once nothing with
                // content is left; e.g. default D, add signature S (D removed), delete S, and D is
                // added back.
                if (!CustomField.Values.Any(it => !it.IsDeleted && it.HasValue()) && CustomField.DefaultValue != null)
                {
                    CustomField.Values.Add(CustomField.DefaultValue);
                }
            }

            // Rebuilds the items before notifying, so listeners see the updated list.
            UpdateItems();
            OnValueChanged?.Invoke();
        }

        private void OnValuesUpdated(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnValueChanged?.Invoke();
        }

        /// <summary>
        /// Runs on the main thread, as the attribute requests. Values whose file id is in the event
        /// are matched to their displayed item by Uuid; values with no such item are skipped.
        /// </summary>
        [Subscribe(EventHandlerType.MainThread)]
        private void OnThumbnailCreatedComplete(ThumbnailsCreatedEvent @event)
        {
            var fileMetaDataIds = @event.FileMetaDataIds;

            foreach (var customFieldValue in CustomField.Values.Where(it => it.FileData != null && fileMetaDataIds.Contains(it.FileData.Id)))
            {
                if (CustomFieldValueItems.FirstOrDefault(it => it.CustomFieldValue.Uuid == customFieldValue.Uuid) is not SignatureFieldValueItem customFieldItem)
                {
                    continue;
                }

                customFieldItem.DisplaySignatureThumbnailAsync().RunAndForget();
            }
        }

        /// <summary>
        /// Opens the signature view with an empty model; a null result means no signature was
        /// returned, and nothing is added.
        /// </summary>
        private async Task ShowNewSignatureAsync(CancellationToken ct = default)
        {
            var parameter = new SignatureViewModel.Parameter
            {
                Model = new SignatureModel(),
            };

            var result = await customFieldFileManager.Navigator.Navigate<SignatureViewModel, SignatureViewModel.Parameter>(parameter, ct: ct);

            if (await result.Result is not { } newSignatureModel)
            {
                return;
            }

            // A null here means there was no bitmap or the save produced nothing; the field is
            // then left unchanged.
            var metaData = await DoAttachSignatureAsync(newSignatureModel, ct);

            if (metaData == null)
            {
                return;
            }

            // The thumbnail is created without awaiting; if it is not ready when the item loads,
            // the thumbnail-created event later refreshes the item.
            customFieldFileManager.CreateThumbnail(metaData, ct).RunAndForget();
            AddCustomFieldValue(metaData);
        }

        /// <summary>
        /// Stores the captured signature as a PNG file named after the signer; null when there is
        /// no image or nothing could be saved.
        /// </summary>
        private async Task<Data.Entities.FileMetaData?> DoAttachSignatureAsync(SignatureModel signatureModel, CancellationToken ct = default)
        {
            if (signatureModel.Bitmap is not { } bitmap)
            {
                return null;
            }

            // The stored name comes from the signer's name, while the temporary file uses a fresh
            // GUID, so concurrent saves never share a path.
            var fileName = $"{signatureModel.Name}.png";
            var path = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}.png");
            await using (var file = File.Create(path))
            {
                // Rewinds the stream, because CopyToAsync copies from the current position and
                // would otherwise skip already-read bytes.
                bitmap.Position = 0;
                await bitmap.CopyToAsync(file, ct);
            }

            try
            {
                // The temporary file is closed by now; SaveAsync reopens it for reading through
                // the stream factory.
                return await FileUtils.SaveAsync(fileManager, () => Task.FromResult<Stream>(File.OpenRead(path)), path, fileName, "image/png", ct);
            }
            finally
            {
                // The temporary copy is removed whether the save returns or throws.
                File.Delete(path);
            }
        }

        private void AddCustomFieldValue(Data.Entities.FileMetaData metaData)
        {
            // Each add overwrites DefaultValue with the value marked IsDefault, or with null when
            // none remains, and removes that value so the new signature takes its place.
            var newCustomFieldValue = metaData.ToCustomFieldValue(CustomField);

            CustomField.DefaultValue = CustomField.Values.FirstOrDefault(it => it.IsDefault);
            if (CustomField.DefaultValue != null)
            {
                CustomField.Values.Remove(CustomField.DefaultValue);
            }

            CustomField.Values.Add(newCustomFieldValue);
        }

        private void OnDisplaySignature(CustomFieldItem customFieldItem)
        {
            DoDisplaySignature(customFieldItem.CustomFieldValue).RunAndForget();
        }

        /// <summary>
        /// Opens the full signature: if the file is missing locally, it is downloaded first and
        /// checked again; if it is still missing, the method returns without showing anything.
        /// </summary>
        private async Task DoDisplaySignature(CustomFieldValue customFieldValue, CancellationToken ct = default)
        {
            if (customFieldValue?.FileData is not { } fileData)
            {
                return;
            }

            if (fileManager.Exists(FileManagerType.File, customFieldValue.FileData.Digest))
            {
                await DoDisplaySignatureAsync(customFieldValue.FileData, ct);
                return;
            }

            await customFieldFileManager.DownloadFile(customFieldValue, entityDetails, FileManagerType.File, false, ct);

            if (!fileManager.Exists(FileManagerType.File, customFieldValue.FileData.Digest))
            {
                return;
            }

            await DoDisplaySignatureAsync(customFieldValue.FileData, ct);
        }

        private async Task DoDisplaySignatureAsync(Data.Entities.FileMetaData fileData, CancellationToken ct = default)
        {
            // The model is read-only and carries the digest as Hash, so the view shows the stored
            // image; the display name comes from the original file name, or an empty string.
            var parameter = new SignatureViewModel.Parameter
            {
                Model = new SignatureModel
                {
                    Name = (fileData.OriginalName ?? string.Empty).GetSignatureName(),
                    IsEditable = false,
                    Hash = fileData.Digest,
                },
            };

            // The result is discarded, because a read-only view returns nothing to apply.
            _ = await customFieldFileManager.Navigator.Navigate<SignatureViewModel, SignatureViewModel.Parameter>(parameter, ct: ct);
        }

        /// <summary>
        /// One signature entry in the list: it owns the thumbnail image, the last-modified text and
        /// the command that asks the layout to open the full signature.
        /// </summary>
        public sealed class SignatureFieldValueItem : CustomFieldItem
        {
            private readonly ICustomFieldFileManager customFieldFileManager;
            private readonly EntityDetailsModel entityDetails;
            private readonly Action<CustomFieldItem> signatureClickCallback;

            public ReactiveCommand<Unit, Unit> DisplaySignatureCommand { get; }

            public System.Windows.Media.Imaging.BitmapImage? SignatureImage { get; private set; }

            public string LastModified { get; }

            public SignatureFieldValueItem(
                CustomField customField,
                CustomFieldValue customFieldValue,
                ICustomFieldFileManager customFieldFileManager,
                EntityDetailsModel entityDetails,
                Action<CustomFieldItem> signatureClickCallback,
                Action<CustomFieldItem> deleteButtonClickCallback)
                : base(customField, customFieldValue, deleteButtonClickCallback, null)
            {
                this.customFieldFileManager = customFieldFileManager ?? throw new ArgumentNullException(nameof(customFieldFileManager));
                this.entityDetails = entityDetails;
                this.signatureClickCallback = signatureClickCallback;

                // Formatted with the en-US culture; empty when there is no file data or no date.
                LastModified = customFieldValue.FileData?.LastModified is { } lastModified
                    ? customFieldValue.FileData.LastModified.Value.ToString(GlobalizationHelper.EnglishUnitedStates)
                    : string.Empty;

                DisplaySignatureCommand = ReactiveUI.ReactiveCommand.Create(DoDisplaySignature);
                // Items built by UpdateItems come from VisibleValues, so the count is at least 1
                // there and only IsReadOnly hides the button.
                ShowDeleteButton = !customField.IsReadOnly && customField.VisibleValues.Count >= 1;

                // The thumbnail load starts here without awaiting; OnThumbnailCreatedComplete can
                // start it again later.
                DisplaySignatureThumbnailAsync().RunAndForget();
            }

            /// <summary>
            /// Same pattern as opening the full file, but for the thumbnail: use the cached copy,
            /// or download it and check again, and stay blank if it is still absent.
            /// </summary>
            public async Task DisplaySignatureThumbnailAsync(CancellationToken ct = default)
            {
                if (CustomFieldValue.FileData == null)
                {
                    return;
                }

                if (customFieldFileManager.FileManager.Exists(FileManagerType.Thumbnail, CustomFieldValue.FileData.Digest))
                {
                    DoDisplaySignatureThumbnail();
                    return;
                }

                await customFieldFileManager.DownloadFile(CustomFieldValue, entityDetails, FileManagerType.Thumbnail, false, ct);

                if (!customFieldFileManager.FileManager.Exists(FileManagerType.Thumbnail, CustomFieldValue.FileData.Digest))
                {
                    return;
                }

                DoDisplaySignatureThumbnail();
            }

            private void DoDisplaySignatureThumbnail()
            {
                if (CustomFieldValue.FileData == null)
                {
                    return;
                }

                var path = customFieldFileManager.FileManager.GetPath(FileManagerType.Thumbnail, CustomFieldValue.FileData.Digest);

                // The item stays blank when the manager's path is not on disk.
                if (!File.Exists(path))
                {
                    return;
                }

                // The property has a plain setter that raises no notification itself, so both
                // change events are raised here around the assignment.
                RaisePropertyChanging(nameof(SignatureImage));
                SignatureImage = ImageHelper.NewBitmapImage(path);
                RaisePropertyChanged(nameof(SignatureImage));
            }

            private void DoDisplaySignature()
            {
                // Hands this item back to the layout's OnDisplaySignature; a null callback does
                // nothing.
                signatureClickCallback?.Invoke(this);
            }
        }
    }
}
