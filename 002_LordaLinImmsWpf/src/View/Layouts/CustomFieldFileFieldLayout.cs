/*
 * Shows a custom field's file values in two lists, one for values with a stored thumbnail and one
 * for all others, and offers buttons to take or attach photos, videos and files. Each button runs
 * an async picker through IFilesLayout, adds the returned metadata to the field's values after
 * removing any default value, and starts thumbnail creation without awaiting it. While loaded, the
 * layout is subscribed to the event bus. When a thumbnail-created event names one of its values,
 * it rebuilds both lists through UpdateItems, which also runs after deletes, renames and
 * error-message changes.
 */
using System.Collections.ObjectModel;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using DynamicData;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Views;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using Telerik.Windows.Controls;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed class CustomFieldFileFieldLayout : CustomFieldLayout, IFilesLayout
{
    private readonly ICustomFieldFileManager customFieldFileManager;
    private readonly EntityDetailsModel? entityDetailsModel;

    /// <summary>
    /// Holds one row for each value that has no stored thumbnail. Configure binds it to
    /// FilesContainer.
    /// </summary>
    private readonly ObservableCollection<FileFieldValueItem> fileItems = [];
    /// <summary>
    /// Holds one row for each value whose thumbnail file exists. Configure binds it to
    /// FilesWithThumbsContainer.
    /// </summary>
    private readonly ObservableCollection<FileFieldValueItemWithThumbnail> fileWithThumbsItems = [];
    /// <summary>
    /// Holds the subscriptions of the current thumbnail rows. Assigning a new CompositeDisposable
    /// disposes the previous one, so rows from an earlier rebuild stop listening.
    /// </summary>
    private readonly SerialDisposable thumbnailItemsDisposable = new();

    public CustomFieldFileFieldLayout(CustomField customField, CompositeDisposable disposables,
        ICustomFieldFileManager customFieldFileManager, EntityDetailsModel? entityDetailsModel) : base(customField,
        disposables)
    {
        this.customFieldFileManager = customFieldFileManager ?? throw new ArgumentNullException(nameof(customFieldFileManager));
        this.entityDetailsModel = entityDetailsModel;
        // Ties the last set of thumbnail-row subscriptions to the layout's lifetime, so they are
        // released when the layout is disposed.
        thumbnailItemsDisposable.DisposeWith(Disposables);
        InitializeComponent();

        FileManager = customFieldFileManager.FileManager;
        EventBus = this.customFieldFileManager.EventBus;
    }

    /// <summary>
    /// No item template is used. The values are shown by FileFieldLayoutControl, and Configure
    /// collapses the base LayoutControl.
    /// </summary>
    protected override string TemplateKey => string.Empty;

    protected override bool ShowAddRowForFirstValue => true;

    public IFileManager FileManager { get; }
    public IEventBus EventBus { get; }

    public override void Configure(Action<CustomField> action)
    {
        base.Configure(action);

        LayoutControl.Visibility = Visibility.Collapsed;
        FileFieldLayoutControl.Visibility = Visibility.Visible;
        // Binding these collections here means every later UpdateItems only has to clear and
        // refill them.
        FileFieldLayoutControl.FilesWithThumbsContainer.ItemsSource = fileWithThumbsItems;
        FileFieldLayoutControl.FilesContainer.ItemsSource = fileItems;

        // Each button click is mapped to Unit and starts its async handler without awaiting it.
        // Every subscription is disposed with the layout.
        AddFileButtonsLayout.TakePhotoButton.Events().Click.Select(_ => Unit.Default)
            .Subscribe(_ => DoTakePhotoAsync().RunAndForget()).DisposeWith(Disposables);

        AddFileButtonsLayout.MultiPhotoButton.Events().Click.Select(_ => Unit.Default)
            .Subscribe(_ => DoMultiPhotoAsync().RunAndForget()).DisposeWith(Disposables);

        AddFileButtonsLayout.AttachPhotoButton.Events().Click.Select(_ => Unit.Default)
            .Subscribe(_ => DoAttachPhotoAsync().RunAndForget()).DisposeWith(Disposables);

        AddFileButtonsLayout.AttachVideoButton.Events().Click.Select(_ => Unit.Default)
            .Subscribe(_ => DoAttachVideoAsync().RunAndForget())
            .DisposeWith(Disposables);

        AddFileButtonsLayout.AttachFileButton.Events().Click.Select(_ => Unit.Default)
            .Subscribe(_ => DoAttachFileAsync().RunAndForget()).DisposeWith(Disposables);

        AddFileButtonsLayout.TakeVideoButton.Events().Click.Select(_ => Unit.Default)
            .Subscribe(_ => DoTakeVideoAsync().RunAndForget())
            .DisposeWith(Disposables);

        // Changes arrive on the main thread because the handler touches controls. Rebuilding the
        // rows also refreshes each row's copy of its value's ErrorMessage, which rows read only
        // when they are built.
        CustomField.WhenAnyValue(it => it.ErrorMessage).ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(it =>
            {
                ErrorMessage.Text = it;
                UpdateItems();
            }).DisposeWith(Disposables);

        UpdateMultiPhotoButtonVisibility();
    }

    protected override void OnLoaded()
    {
        base.OnLoaded();
        // The subscription lets OnThumbnailCreatedComplete receive events. OnUnloaded removes it,
        // so an unloaded layout is not rebuilt.
        customFieldFileManager.EventBus.Subscribe(this);
    }
    protected override void OnUnloaded()
    {
        customFieldFileManager.EventBus.Unsubscribe(this);
        base.OnUnloaded();
    }

    protected override void UpdateItems()
    {
        // Only values that currently hold something are shown. Materialising them to an array lets
        // both filters below work on the same instances.
        var allFileValues = CustomField.VisibleValues.Where(customFieldValue => customFieldValue.HasCurrentValue())
            .ToArray();
        // A value goes in the thumbnail list only if it is a new, non-default file with FileData
        // that reports a thumbnail, and the thumbnail exists in the store. A freshly added file
        // whose thumbnail is still being generated goes in the plain list until a thumbnail event
        // triggers a rebuild.
        var thumbFileValues = allFileValues.Where(customFieldValue =>
            customFieldValue is { IsDefault: false, IsNewFile: true, FileData: not null } &&
            customFieldValue.FileData.HasThumbnail && customFieldFileManager.FileManager.Exists(FileManagerType.Thumbnail,
                customFieldValue.FileData.Digest)).ToArray();

        // The new container is swapped in before the rows are rebuilt, which disposes the
        // subscriptions of the rows being cleared.
        var itemDisposables = new CompositeDisposable();
        thumbnailItemsDisposable.Disposable = itemDisposables;
        fileWithThumbsItems.Clear();
        fileWithThumbsItems.AddRange(thumbFileValues.Select(cfValue => new FileFieldValueItemWithThumbnail(CustomField,
            cfValue, customFieldFileManager, entityDetailsModel, OnDeleteButtonClick, OnRenameButtonClick,
            itemDisposables)).ToList());

        fileItems.Clear();
        // Except removes the thumbnail values, so a value shown with a thumbnail is not listed
        // again here.
        fileItems.AddRange(allFileValues.Except(thumbFileValues).Select(cfValue =>
            new FileFieldValueItem(CustomField, cfValue, customFieldFileManager,
                entityDetailsModel, OnDeleteButtonClick, OnRenameButtonClick)).ToList());

        // The multi-photo check runs again after the add row is shown or hidden.
        AddFileButtonsLayout.Visibility = ShouldDisplayAddRow() ? Visibility.Visible : Visibility.Collapsed;
        UpdateMultiPhotoButtonVisibility();
    }

    protected override void OnDeleteButtonClick(CustomFieldItem customFieldItem)
    {
        // Rebuilds the rows after the delete, then notifies listeners of the change.
        customFieldFileManager.DeleteFile(CustomField, customFieldItem.CustomFieldValue);
        UpdateItems();
        OnValueChanged?.Invoke();
    }

    protected override void UpdateForBulkDelete()
    {
        // When updates are forbidden, the title and description use the disabled brush and every
        // add button is disabled.
        var labelBrushKey = CustomField.UpdateForbidden ? "DisabledContentBrush" : "LabelPrimary";
        TitleLabel.SetResourceReference(ForegroundProperty, labelBrushKey);
        DescriptionTextBlock.SetResourceReference(ForegroundProperty, labelBrushKey);

        AddFileButtonsLayout.SetAllButtonsEnabled(!CustomField.UpdateForbidden);
    }

    private void OnRenameButtonClick(CustomFieldItem customFieldItem)
    {
        // The rename runs without being awaited. The rows are rebuilt only after it completes.
        RenameFileAsync(customFieldItem).RunAndForget();
    }

    private async Task RenameFileAsync(CustomFieldItem customFieldItem, CancellationToken ct = default)
    {
        await customFieldFileManager.RenameFile(customFieldItem.CustomFieldValue, false, ct);
        UpdateItems();
    }

    private void UpdateMultiPhotoButtonVisibility()
    {
        // The limit comes from the field. A maximum of 1 hides the button, while 5 shows it.
        AddFileButtonsLayout.MultiPhotoButton.Visibility = CustomField.GetMaxAllowedNewFiles() > 1
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    private async Task DoTakePhotoAsync(CancellationToken ct = default)
    {
        // The picker is owned by the enclosing window. A null result leaves the field unchanged.
        var metaData = await ((IFilesLayout)this).DoTakePhoto(Window.GetWindow(this), CustomField.GetMaxAllowedNewFiles(), ct);
        if (metaData is null)
        {
            return;
        }

        AddCustomFieldValue(metaData);
    }

    private async Task DoMultiPhotoAsync(CancellationToken ct = default)
    {
        // An empty result leaves the field unchanged.
        var files = await ((IFilesLayout)this).DoMultiPhoto(Window.GetWindow(this), CustomField.GetMaxAllowedNewFiles(), ct);
        if (!files.Any())
        {
            return;
        }

        AddCustomFieldValues(files);
    }

    private async Task DoAttachPhotoAsync(CancellationToken ct = default)
    {
        // Unlike the camera actions, this passes the layout itself rather than its window.
        var filesMetaData = await ((IFilesLayout)this).DoAttachPhoto(this, CustomField.GetMaxAllowedNewFiles(), ct);
        if (filesMetaData is null || !filesMetaData.Any())
        {
            return;
        }

        filesMetaData.ForAll(AddCustomFieldValue);
    }

    private async Task DoAttachVideoAsync(CancellationToken ct = default)
    {
        var filesMetaData = await ((IFilesLayout)this).DoAttachVideo(this, CustomField.GetMaxAllowedNewFiles(), ct);

        if (filesMetaData is null || !filesMetaData.Any())
        {
            return;
        }

        filesMetaData.ForAll(AddCustomFieldValue);
    }

    private async Task DoAttachFileAsync(CancellationToken ct = default)
    {
        // Uses a file-dialog filter that accepts any extension.
        var metaData = await ((IFilesLayout)this).DoAttachFile(this, CustomField.GetMaxAllowedNewFiles(), "All Files|*.*", null, ct);
        if (metaData is null)
        {
            return;
        }

        AddCustomFieldValue(metaData);
    }

    private async Task DoTakeVideoAsync(CancellationToken ct = default)
    {
        var metaData = await ((IFilesLayout)this).DoTakeVideo(Window.GetWindow(this), CustomField.GetMaxAllowedNewFiles(), ct);
        if (metaData is null)
        {
            return;
        }

        AddCustomFieldValue(metaData);
    }

    /// <summary>
    /// Adds all picked files in one AddRange and starts a single batch thumbnail job.
    /// </summary>
    private void AddCustomFieldValues(ICollection<FileMetaData> files)
    {
        // The default value is taken out before real files are added.
        DeleteDefaultValue();
        CustomField.Values.AddRange(files.Select(metaData => metaData.ToCustomFieldValue(CustomField)));
        // Completion is not awaited here. It comes back as a ThumbnailsCreatedEvent, which
        // triggers the rebuild.
        customFieldFileManager.CreateThumbnails(files).RunAndForget();
    }

    private void AddCustomFieldValue(FileMetaData metaData)
    {
        DeleteDefaultValue();
        CustomField.Values.Add(metaData.ToCustomFieldValue(CustomField));
        customFieldFileManager.CreateThumbnail(metaData).RunAndForget();
    }

    private void DeleteDefaultValue()
    {
        // Stores the default value found among the values on the field before removing it. If
        // there is none, DefaultValue becomes null.
        CustomField.DefaultValue = CustomField.Values.FirstOrDefault(it => it.IsDefault);
        if (CustomField.DefaultValue is not null)
        {
            CustomField.Values.Remove(CustomField.DefaultValue);
        }
    }

    /// <summary>
    /// Runs on the main thread. It rebuilds only when the event lists the FileData id of at least
    /// one of this field's values, so events for other fields are ignored.
    /// </summary>
    [Subscribe(EventHandlerType.MainThread)]
    private void OnThumbnailCreatedComplete(ThumbnailsCreatedEvent @event)
    {
        var metaDataIds = @event.FileMetaDataIds;
        var updateNeeded = CustomField.Values
            .Where(it => it.FileData is not null && metaDataIds.Contains(it.FileData.Id)).ToArray();
        if (updateNeeded.Length == 0)
        {
            return;
        }

        UpdateItems();
    }

    /// <summary>
    /// Builds a row for one file value. The row holds a formatted modification time, the value's
    /// error message and a command that opens the file.
    /// </summary>
    public class FileFieldValueItem : CustomFieldItem
    {
        private readonly EntityDetailsModel entityDetailsModel;
        private readonly ICustomFieldFileManager customFieldFileManager;

        public FileFieldValueItem(CustomField customField, CustomFieldValue customFieldValue,
            ICustomFieldFileManager customFieldFileManager,
            EntityDetailsModel? entityDetailsModel,
            Action<CustomFieldItem> deleteButtonClickCallback,
            Action<CustomFieldItem> renameButtonClickCallback) : base(customField, customFieldValue,
            deleteButtonClickCallback, null, renameButtonClickCallback, null)
        {
            this.entityDetailsModel = entityDetailsModel;
            this.customFieldFileManager = customFieldFileManager ?? throw new ArgumentNullException(nameof(customFieldFileManager));

            // Formats the displayed file's modification time with the app-wide format, or uses an
            // empty string when either is missing.
            LastModified = customFieldValue.DisplayFileData?.LastModified?.ToString(AppConstants.DateTimeFormat) ??
                           string.Empty;

            ErrorMessage = customFieldValue.ErrorMessage;
            DisplayFileCommand = ReactiveCommand.Create(DoDisplayFile);
            // The delete button is hidden on read-only fields and when no value is visible.
            ShowDeleteButton = !customField.IsReadOnly && customField.VisibleValues.Count >= 1;
        }

        public string LastModified { get; }
        public string ErrorMessage { get; }
        public ReactiveCommand<Unit, Unit> DisplayFileCommand { get; }

        private void DoDisplayFile()
        {
            // Opens the file through the manager, passing the entity details when present. The
            // call is not awaited.
            customFieldFileManager.DisplayFile(CustomField, CustomFieldValue,
                entityDetailsModel).RunAndForget();
        }
    }

    /// <summary>
    /// Builds a row that also shows the value's thumbnail. It loads the thumbnail once at
    /// construction and again whenever IsThumbnailDownloaded becomes true.
    /// </summary>
    public sealed class FileFieldValueItemWithThumbnail : FileFieldValueItem
    {
        public FileFieldValueItemWithThumbnail(CustomField customField, CustomFieldValue customFieldValue,
            ICustomFieldFileManager customFieldFileManager,
            EntityDetailsModel? entityDetailsModel,
            Action<CustomFieldItem> deleteButtonClickCallback,
            Action<CustomFieldItem> renameButtonClickCallback,
            CompositeDisposable disposables) : base(customField, customFieldValue, customFieldFileManager,
            entityDetailsModel, deleteButtonClickCallback, renameButtonClickCallback)
        {
            ShowImageThumbnail(customFieldValue, customFieldFileManager.FileManager);
            // The subscription is tied to the disposables passed in, which the layout releases
            // when UpdateItems replaces the item.
            customFieldValue.WhenAnyValue(value => value.IsThumbnailDownloaded)
                .Where(isThumbnailDownloaded => isThumbnailDownloaded)
                .ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ =>
                    ShowImageThumbnail(customFieldValue, customFieldFileManager.FileManager)).DisposeWith(disposables);
        }

        public BitmapImage? Image { get; set; }

        /// <summary>
        /// Returns without changing Image when the value has no FileData or the thumbnail file is
        /// not on disk.
        /// </summary>
        private void ShowImageThumbnail(CustomFieldValue model, IFileManager fileManager)
        {
            if (model.FileData is null)
            {
                return;
            }

            var path = fileManager.GetPath(FileManagerType.Thumbnail, model.FileData.Digest);
            if (!System.IO.File.Exists(path))
            {
                return;
            }

            // Image is a plain auto-property, so change notifications are raised by hand around
            // the assignment.
            RaisePropertyChanging(nameof(Image));
            Image = ImageHelper.NewBitmapImage(path);
            RaisePropertyChanged(nameof(Image));
        }
    }
}
