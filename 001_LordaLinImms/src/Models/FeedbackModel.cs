/*
 * Backs the feedback form: required comments, attached files and log files. It saves itself as a
 * FeedbackAutoSave draft and restores from one. It tracks changes to comments and the file list so
 * IsModified and the UI refresh toggle follow edits. It also validates comments and flattens
 * attached and log files into a name-to-digest dictionary.
 */
using System.Linq.Expressions;
using System.Reactive.Disposables;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models.Validators;
using LordaLin.Imms.Utilities;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

public sealed partial class FeedbackModel: UpdateModel, IRestorable, IAutoSave
{
  private const string FeedbackAutoSaveKey = "feedback-draft";
  private bool isChangeMonitoring;
  
  [Reactive] 
  bool showFiles;
  
  [Reactive] 
  [property: SafeHtml]
  string comments = null!;
  
  [Reactive] 
  string? commentsError;
  
  [Reactive] 
  bool refreshUiToggle;
  
  [Reactive]
  IEnumerable<string> errorMessages = [];

  public readonly List<FileMetaData> LogFiles = [];
  
  public long Id => 0;
  public long? RevisionId => null;
  public string AutoSaveKey => FeedbackAutoSaveKey;
  public Type AutoSaveType => typeof(FeedbackAutoSave);
  public bool IsModified => ChangeMonitor.HasChanges;
  public string? Name { get; set; }
  public string? Description { get; set; }
  public List<string> Labels { get; init; } = [];
  public IFileManager FileManager { get; set; } = null!;
  public bool UserInitiatedFeedback { get; set; }
  
  public IAutoSave Save()
  {
    return new FeedbackAutoSave(this);
  }
  
  public void Restore(IAutoSave autoSave)
  {
    // Any other draft type throws InvalidOperationException rather than partly restoring.
    if (autoSave is not FeedbackAutoSave savedData)
    {
      throw new InvalidOperationException(nameof(autoSave));
    }
    
    Comments = savedData.Comments!;
    Files.Clear();
    
    // A null file array restores nothing. Files whose digest the file manager no longer has are
    // dropped, and all are kept when FileManager is null.
    foreach(var file in (savedData.Files ?? []).Select(it => it.ToFileMetaData()).Where(ShouldRestoreFile))
    {
      Files.Add(file);
    }
  }
  
  public void StartChangeMonitoring()
  {
    // Repeated calls are no-ops until disposal clears the flag, so handlers and tracking are not
    // registered twice.
    if (isChangeMonitoring)
    {
      return;
    }
    
    ChangeMonitor.BeginTransaction();
    ChangeMonitor.TrackProperty(this, m => m.Comments, EqualityComparers.StringNullEqualsEmpty, false).DisposeWith(Disposables);
    ChangeMonitor.TrackCollection(Files).DisposeWith(Disposables);
    ChangeMonitor.EndTransaction();

    // Every tracked change flips RefreshUiToggle, giving bound views a property change to react
    // to.
    ChangeMonitor.OnChange += SetNeedsUiRefresh;
    isChangeMonitoring = true;
    
    Disposable.Create(() =>
    {
      ChangeMonitor.OnChange -= SetNeedsUiRefresh;
      ChangeMonitor.Reset(); 
      isChangeMonitoring = false;
      
    }).DisposeWith(Disposables);
  }
  
#pragma warning disable S1168
  public IDictionary<string, byte[]>? FilesDictionary()
  {
    var dict = new Dictionary<string, byte[]>();
    
    foreach (var file in Files.Union(LogFiles))
    {
      // Null entries and files over 209715200 bytes (200 × 1024 × 1024) are left out.
      if (file == null || file.Size > 209715200L)
      {
        continue;
      }
      
      var name = file.OriginalName;
      
      // Clashing names get "_2" before the extension until unique: a.txt, then a_2.txt, then
      // a_2_2.txt.
      while (dict.ContainsKey(name))
      {
        name = Path.GetFileNameWithoutExtension(name) + "_2" + Path.GetExtension(name);
      }

      dict[name] = file.Digest;
    }

    return dict;
  }

  public static string CommentsHint => AppResources.CommentsRequired;

  /// <summary>
  /// Falls back to 0 when no length limit is defined for the job description.
  /// </summary>
  public static int CommentsMaxLength =>
    DataConstraints.GetMaxLength<FeedbackJob>(it => it.Description) ?? 0;

  public void SetNeedsUiRefresh()
  {
    RefreshUiToggle = !RefreshUiToggle;
  }

  private void ResetErrors()
  {
    CommentsError = null;
  }

  private bool ShouldRestoreFile(FileMetaData file)
  {
    return FileManager == null || FileManager.Exists(FileManagerType.File, file.Digest);
  }
  
  public IEnumerable<string> ValidateModel()
  {
    ResetErrors();
    
    var validationResult = new FeedbackModelValidator().Validate(this);
    validationResult.SetErrors(this);

    ErrorMessages = !validationResult.IsValid ? validationResult.GetValidationErrors() : [];
    return ErrorMessages;
  }
}
