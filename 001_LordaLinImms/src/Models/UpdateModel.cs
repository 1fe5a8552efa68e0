/*
 * Base for editable models: it shares a disposable bag, a ChangeMonitor, an observable file list,
 * per-file errors and image placeholders with subclasses. Sanitize cleans [SafeHtml] properties
 * and, where present, custom-field values.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using DynamicData;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models;

public abstract class UpdateModel : BaseShouldReloadModel, IDisposable, ISanitizable
{
    protected readonly CompositeDisposable Disposables = new CompositeDisposable();

    public readonly ChangeMonitor ChangeMonitor = new ChangeMonitor();

    public ObservableCollection<FileMetaData> Files { get; }
        = new ObservableCollection<FileMetaData>();

    /// <summary>
    /// Keys are compared by content, so two separate arrays holding the same bytes reach the same
    /// error entry.
    /// </summary>
    public readonly IDictionary<byte[], string> FileErrors
        = new Dictionary<byte[], string>(StructuralEqualityComparer<byte[]>.Default);

    public readonly IList<FileMetaData> ImageFilePlaceholders
        = new List<FileMetaData>();
    
    private bool hasNewErrors;

    /// <summary>
    /// A read-once flag: the getter returns the value and clears it, so a second read gives false
    /// until it is set again.
    /// </summary>
    public bool HasNewErrors
    {
        get
        {
            var temp = hasNewErrors;
            hasNewErrors = false;
            return temp;
        }

        set { hasNewErrors = value; }
    }

    public virtual void Activate() { }

    public virtual void Dispose()
    {
        // An ObjectDisposedException during disposal is swallowed.
        try
        {
            Disposables.Dispose();
        }
        catch (ObjectDisposedException)
        {
        }
    }

    public void Sanitize()
    {
        SafeHtmlPropertyProcessor.Instance.Process(this);
        if (this is IHasEntityCustomFieldsModel model)
        {
            // Applies only to models that also carry custom fields; the map may be null.
            SafeHtmlHelper.CleanUnsafeHtmlValues(model.CustomFieldsModel?.GroupTypeMap);
        }
    }

    public void AddFiles(IFormFileManager formFileManager, ICollection<FileMetaData> files)
    {
        if (files == null)
            throw new ArgumentNullException(nameof(files));

        if (formFileManager == null)
            throw new ArgumentNullException(nameof(formFileManager));

        // Placeholders are cleared before the real files are added, and thumbnail creation starts
        // without being awaited.
        ImageFilePlaceholders.Clear();
        Files.AddRange(files);

        formFileManager.CreateThumbnails(files).RunAndForget();
    }

    public void AddFilePlaceholders(ICollection<FileMetaData> files)
    {
        if (files == null)
            throw new ArgumentNullException(nameof(files));

        ImageFilePlaceholders.Clear();
        ImageFilePlaceholders.Add(files);
    }

    protected void UpdateFilesAfterValidation()
    {
        // With no file errors the list is left untouched.
        if (!FileErrors.Any())
            return;

        // Clearing and re-adding the same items raises change notifications, so views bound to
        // Files redraw with the current errors.
        var source = Files.ToArray();
        Files.Clear();
        Files.AddRange(source);
    }
}
