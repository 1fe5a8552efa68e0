/*
 * Shows attachments as a list of thumbnails and hands a tapped attachment back to the caller's
 * action. The constructor binds the container to an observable list, fills it from the given
 * models, then registers with the event bus. Each thumbnail-created event rebuilds the whole list,
 * so thumbnails made after load appear. Unloading unregisters from the bus.
 */
using System.Reactive;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using static LordaLin.Imms.Models.BaseUpdateListModel;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveMarbles.ObservableEvents;
using System.Reactive.Disposables;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using System.Windows.Media.Imaging;
using System.IO;

namespace LordaLin.Imms.Wpf.View.Layouts;

public partial class AttachmentFileLayout : UserControl
{
    /// <summary>
    /// Holds the Unloaded subscription.
    /// </summary>
    private readonly CompositeDisposable disposables = [];
    private readonly ICollection<AttachmentModel> attachmentModels;
    private readonly Action<AttachmentModel> attachmentTapAction;
    /// <summary>
    /// Bound as the container's items source, so clearing and refilling it updates the view.
    /// </summary>
    private readonly ObservableCollection<AttachmentLayout> fileItems = [];

    private IFileManager FileManager { get; }
    private IEventBus EventBus { get; }

    public AttachmentFileLayout(IFileManager fileManager, IEventBus eventBus, ICollection<AttachmentModel> attachmentModels, Action<AttachmentModel> attachmentTapAction)
    {
        FileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        EventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        this.attachmentModels = attachmentModels ?? throw new ArgumentNullException(nameof(attachmentModels));
        this.attachmentTapAction = attachmentTapAction ?? throw new ArgumentNullException(nameof(attachmentTapAction));

        InitializeComponent();
        FilesContainer.ItemsSource = fileItems;
        BuildItems();

        // Paired with the Unsubscribe in the Unloaded handler just below.
        EventBus.Subscribe(this);
        this.Events().Unloaded.Subscribe(_ =>
        {
            EventBus.Unsubscribe(this);
        }).DisposeWith(disposables);
    }

    /// <summary>
    /// Rebuilds every item from the models, so a rebuild picks up thumbnails that exist now but did
    /// not before.
    /// </summary>
    private void BuildItems()
    {
        fileItems.Clear();
        fileItems.AddRange(attachmentModels.Select(attachmentModel => new AttachmentLayout
        {
            AttachmentModel = attachmentModel,
            Image = GetThumbnail(attachmentModel.FileMetaData)
        }));
    }

    private BitmapImage GetThumbnail(FileMetaData file)
    {
        string filePath = FileManager.GetPath(FileManagerType.Thumbnail, file.Digest);

        // A missing thumbnail file gives a null image, not an error, and the attachment is still
        // listed.
        if (!File.Exists(filePath))
            return null;

        return ImageHelper.NewBitmapImage(filePath);
    }

    private void OnFileClick(object sender, RoutedEventArgs eventArgs)
    {
        // Ignores clicks from anything other than a button whose data context is one of these
        // items.
        if (sender is not RadButton button || button.DataContext is not AttachmentLayout fileLayout)
            return;

        attachmentTapAction(fileLayout.AttachmentModel);
    }

    /// <summary>
    /// Runs on the main thread because it replaces items bound to the view.
    /// </summary>
    [Subscribe(EventHandlerType.MainThread)]
    private void OnThumbnailCreatedComplete(ThumbnailsCreatedEvent @event)
    {
        BuildItems();
    }
}

public class AttachmentLayout
{
    public AttachmentModel AttachmentModel { get; init; }
    public BitmapImage Image { get; init; }
}
