/*
 * Shows a form's attached files as two lists: files whose thumbnail exists on disk, drawn with the
 * image, and all other files as plain entries, each carrying any error text found under its
 * digest. Both lists are rebuilt from the shared files collection whenever it changes, and again
 * when a ThumbnailsCreatedEvent arrives. The add buttons call the IFilesLayout capture and attach
 * helpers, which are given the number of free slots out of 10. They append what comes back to the
 * collection, which in turn triggers a rebuild. The collection and event-bus hooks are released on
 * Unloaded, and the button subscriptions are bound to the caller's CompositeDisposable.
 */
using DynamicData;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveMarbles.ObservableEvents;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Telerik.Windows.Controls;
using ItemsControl = System.Windows.Controls.ItemsControl;

namespace LordaLin.Imms.Wpf.View.Layouts;

public partial class UpdateFilesLayout : UserControl, IFilesLayout
{
    private readonly IFormFileManager formFileManager;

    private readonly ObservableCollection<FileMetaData> files;

    /// <summary>
    /// Error messages looked up by file digest; when null, no entry gets an error.
    /// </summary>
    private readonly IDictionary<byte[], string>? errors;

    private readonly ObservableCollection<UpdateFileLayout> fileItems = [];

    private readonly ObservableCollection<UpdateFileWithThumbsLayout> fileWithThumbsItems = [];

    public IFileManager FileManager { get; }

    public IEventBus EventBus { get; }

    public UpdateFilesLayout(
        IFormFileManager formFileManager,
        ObservableCollection<FileMetaData> files,
        CompositeDisposable disposables,
        IDictionary<byte[], string>? errors = null,
        bool showTakePhoto = true,
        bool showMultiPhoto = true,
        bool showAttachPhoto = true,
        bool showAttachVideo = true,
        bool showAttachFile = true,
        bool showTakeVideo = true)
    {
        this.formFileManager = formFileManager ?? throw new ArgumentNullException(paramName: nameof(formFileManager));

        this.files = files ?? throw new ArgumentNullException(paramName: nameof(files));

        ArgumentNullException.ThrowIfNull(argument: disposables);

        this.errors = errors;

        FileManager = formFileManager.FileManager;

        EventBus = formFileManager.EventBus;

        InitializeComponent();

        BuildItems();

        FilesWithThumbsContainer.ItemsSource = fileWithThumbsItems;

        FilesContainer.ItemsSource = fileItems;

        // From here on, every change to the shared collection rebuilds both lists.
        files.CollectionChanged += HandleValueChanged;

        formFileManager.EventBus.Subscribe(subscriber: this);

        // Detaching happens on Unloaded, and only the constructor attaches, so a control loaded
        // again after unloading no longer follows the collection or the event bus.
        this.Events().Unloaded
            .Subscribe(_ => files.CollectionChanged -= HandleValueChanged)
            .DisposeWith(disposables);

        this.Events().Unloaded
            .Subscribe(_ => formFileManager.EventBus.Unsubscribe(subscriber: this))
            .DisposeWith(disposables);

        // Each click starts its async handler without awaiting it, so the UI thread is not blocked
        // while a capture or file dialog is open.
        this.AddFileButtonsLayout.TakePhotoButton.Events().Click
            .Select(args => Unit.Default)
            .Subscribe(_ => { DoTakePhoto().RunAndForget(); })
            .DisposeWith(disposables);

        this.AddFileButtonsLayout.MultiPhotoButton.Events().Click
            .Select(args => Unit.Default)
            .Subscribe(_ => { DoMultiPhoto().RunAndForget(); })
            .DisposeWith(disposables);

        this.AddFileButtonsLayout.AttachPhotoButton.Events().Click
            .Select(args => Unit.Default)
            .Subscribe(_ => { DoAttachPhoto().RunAndForget(); })
            .DisposeWith(disposables);

        this.AddFileButtonsLayout.AttachVideoButton.Events().Click
            .Select(args => Unit.Default)
            .Subscribe(_ => { DoAttachVideo().RunAndForget(); })
            .DisposeWith(disposables);

        this.AddFileButtonsLayout.AttachFileButton.Events().Click
            .Select(args => Unit.Default)
            .Subscribe(_ => { DoAttachFile().RunAndForget(); })
            .DisposeWith(disposables);

        this.AddFileButtonsLayout.TakeVideoButton.Events().Click
            .Select(args => Unit.Default)
            .Subscribe(_ => { DoTakeVideo().RunAndForget(); })
            .DisposeWith(disposables);

        // These flags only collapse the buttons; the click subscriptions above are made in every
        // case.
        this.AddFileButtonsLayout.TakePhotoButton.Visibility = showTakePhoto ? Visibility.Visible : Visibility.Collapsed;

        this.AddFileButtonsLayout.MultiPhotoButton.Visibility = showMultiPhoto ? Visibility.Visible : Visibility.Collapsed;

        this.AddFileButtonsLayout.AttachPhotoButton.Visibility = showAttachPhoto ? Visibility.Visible : Visibility.Collapsed;

        this.AddFileButtonsLayout.AttachVideoButton.Visibility = showAttachVideo ? Visibility.Visible : Visibility.Collapsed;

        this.AddFileButtonsLayout.AttachFileButton.Visibility = showAttachFile ? Visibility.Visible : Visibility.Collapsed;

        this.AddFileButtonsLayout.TakeVideoButton.Visibility = showTakeVideo ? Visibility.Visible : Visibility.Collapsed;
    }

    private void HandleValueChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Invoke runs the rebuild synchronously on the control's own thread, because the bound
        // item collections must be changed there even when the files collection is changed
        // elsewhere.
        Dispatcher.Invoke(method: this.BuildItems);
    }

    private void BuildItems()
    {
        // Materialized once so that the Except below subtracts exactly this set and
        // FileManager.Exists is not called a second time.
        var fileWithThumbsMetaData = files.Where(it => it.HasThumbnail && FileManager.Exists(FileManagerType.Thumbnail, it.Digest)).ToArray();

        // Every rebuild clears and recreates all items rather than updating them one by one.
        fileWithThumbsItems.Clear();

        fileWithThumbsItems.AddRange(fileWithThumbsMetaData.Select(it => new UpdateFileWithThumbsLayout
        {
            File = it,

            Image = this.GetThumbnail(file: it),

            Error = errors?.GetOrDefault(key: it.Digest),
        }));

        fileItems.Clear();

        // Except yields distinct elements, so a file that appears twice in the collection shows
        // only once in the plain list.
        fileItems.AddRange(files.Except(second: fileWithThumbsMetaData).Select(it => new UpdateFileLayout
        {
            File = it,

            Error = errors?.GetOrDefault(key: it.Digest),
        }));
    }

    private BitmapImage? GetThumbnail(FileMetaData file)
    {
        var path = FileManager.GetPath(FileManagerType.Thumbnail, file.Digest);

        // Returns null when the thumbnail file is missing at this moment.
        if (File.Exists(path: path))
        {
            return ImageHelper.NewBitmapImage(path);
        }

        return null;
    }

    private void OnFileClick(object sender, RoutedEventArgs eventArgs)
    {
        // UpdateFileWithThumbsLayout derives from UpdateFileLayout, so this test matches items
        // from both lists.
        if (sender is not RadButton { DataContext: UpdateFileLayout it } _)
        {
            return;
        }

        formFileManager.DisplayFile(file: it.File, files: files).RunAndForget();
    }

    private void OnRenameButtonClick(object sender, RoutedEventArgs eventArgs)
    {
        // The rename button's DataContext is its RenameButtonLayout, and that layout's DataContext
        // is the file item.
        if (sender is not RadButton { DataContext: RenameButtonLayout { DataContext: UpdateFileLayout it } } _)
        {
            return;
        }

        // Marked handled so the click does not reach the enclosing file button and open the file.
        eventArgs.Handled = true;

        formFileManager.RenameFile(file: it.File).RunAndForget();
    }

    private void OnDeleteButtonClick(object sender, RoutedEventArgs eventArgs)
    {
        if (sender is not RadButton { DataContext: DeleteButtonLayout { DataContext: UpdateFileLayout it } } _)
        {
            return;
        }

        // As with rename, the click must not bubble to the file button and open the deleted file.
        eventArgs.Handled = true;

        formFileManager.DeleteFile(file: it.File, files: files);
    }

    private async Task DoTakePhoto(CancellationToken ct = default)
    {
        // The second argument is the number of free slots; for example, with 7 files it is 10 − 7
        // = 3.
        var result = await (this as IFilesLayout).DoTakePhoto(Window.GetWindow(dependencyObject: this), 10 - files.Count, ct: ct);

        if (result == null)
        {
            return;
        }

        // Thumbnails are created in the background, so until the thumbnail file exists the new
        // file is listed among the plain files; OnThumbnailCreatedComplete later rebuilds the
        // lists and moves it.
        formFileManager.CreateThumbnails(fileMetaData: [result], ct: ct).RunAndForget();

        files.Add(item: result);
    }

    private async Task DoMultiPhoto(CancellationToken ct = default)
    {
        var result = await (this as IFilesLayout).DoMultiPhoto(Window.GetWindow(dependencyObject: this), 10 - files.Count, ct: ct);

        if (result == null || !result.Any())
        {
            return;
        }

        // The results are appended unchanged; this method makes no CreateThumbnails call.
        files.AddRange(result);
    }

    private async Task DoAttachPhoto(CancellationToken ct = default)
    {
        var result = await (this as IFilesLayout).DoAttachPhoto(this, 10 - files.Count, ct: ct);

        if (result == null || !result.Any())
        {
            return;
        }

        formFileManager.CreateThumbnails(fileMetaData: result, ct: ct).RunAndForget();

        files.AddRange(result);
    }

    private async Task DoAttachVideo(CancellationToken ct = default)
    {
        var result = await (this as IFilesLayout).DoAttachVideo(this, 10 - files.Count, ct: ct);

        if (result == null || !result.Any())
        {
            return;
        }

        files.AddRange(result);
    }

    private async Task DoAttachFile(CancellationToken ct = default)
    {
        var result = await (this as IFilesLayout).DoAttachFile(this, 10 - files.Count, ct: ct);

        if (result == null)
        {
            return;
        }

        formFileManager.CreateThumbnails(fileMetaData: [result], ct: ct).RunAndForget();

        files.Add(item: result);
    }

    private async Task DoTakeVideo(CancellationToken ct = default)
    {
        var result = await (this as IFilesLayout).DoTakeVideo(Window.GetWindow(dependencyObject: this), 10 - files.Count, ct: ct);

        if (result == null)
        {
            return;
        }

        formFileManager.CreateThumbnails(fileMetaData: [result], ct: ct).RunAndForget();

        files.Add(item: result);
    }

    /// <summary>
    /// Reached through the EventBus.Subscribe(this) call in the constructor, and runs on the main
    /// thread as the attribute specifies.
    /// </summary>
    [Subscribe(eventHandlerType: EventHandlerType.MainThread)]
    private void OnThumbnailCreatedComplete(ThumbnailsCreatedEvent @event)
    {
        this.BuildItems();
    }
}

/// <summary>
/// Item model for the plain list: the file plus its optional error text.
/// </summary>
public class UpdateFileLayout
{
    public FileMetaData File { get; set; } = null!;

    public string? Error { get; set; }
}

public sealed class UpdateFileWithThumbsLayout : UpdateFileLayout
{
    /// <summary>
    /// Set from GetThumbnail, which can return null.
    /// </summary>
    public BitmapImage Image { get; set; } = null!;
}
