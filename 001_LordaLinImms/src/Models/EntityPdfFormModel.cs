/*
 * Backs a PDF form screen for one entity. SetupModelAsync fills the shared form state and the
 * PDF-specific flags, save data, related cases and author from the entity. The viewer then tracks
 * the downloaded PDF and XFDF paths, exported files and form field data. Dirtiness is whatever
 * IsFormDirty says. Restore only flags that the auto-saved XFDF should be loaded on the next
 * reload and carries no field values itself.
 */
using System.Collections;

namespace LordaLin.Imms.Models;

public sealed class EntityPdfFormModel : EntityBaseFormModel
{
    /// <summary>
    /// Set only at construction; reads back null if the base entity is not a PDF form entity.
    /// </summary>
    public IPdfFormEntity? Entity
    {
        // Convenience property to get the IEntity as a IFormEntity type without needing to constantly cast it everywhere
        get => BaseEntity as IPdfFormEntity;
        init => BaseEntity = value;
    }

    public string? PdfPath { get; set; } = null;

    public bool IsPdfDownloaded { get; set; } = false;

    public string? XfdfPath { get; set; } = null;

    public bool IsXfdfDownloaded { get; set; } = false;

    /// <summary>
    /// Starts true, so a new model counts as dirty until the viewer clears it.
    /// </summary>
    public bool IsFormDirty { get; set; } = true;

    public string? ExportedXfdfPath { get; init; } = null;

    public FileMetaData? ExportedXfdfFileMetaData { get; set; } = null;

    public string? ExportedPdfPath { get; init; } = null;

    public FileMetaData? ExportedPdfFileMetaData { get; set; } = null;

    public IDictionary<string, object?>? PreloadData { get; set; } = null;

    public CustomFieldFormSaveData? FormSaveData { get; private set; } = null;

    public IDictionary<string, string?>? ExportedFormFields { get; set; } = null;

    public bool IsFormResultVisible { get; private set; } = false;

    public bool ShouldAllowCompletionWithoutRequiredFields { get; private set; } = false;

    public IEnumerable? Annotations { get; set; } = null;

    public IEnumerable? FormFields { get; set; } = null;

    /// <summary>
    /// XFDF is loaded after a download or after restoring from auto-save.
    /// </summary>
    public bool ShouldLoadXfdf => IsXfdfDownloaded || RestoredFromAutoSave;

    public bool ShouldReloadForm { get; set; } = false;

    public string? AutoSaveXfdfPath { get; set; } = null;

    public bool RestoredFromAutoSave { get; private set; } = false;

    public string? AuthorName { get; private set; } = null;

    /// <summary>
    /// Null when NotEmptyOrNull gives null. Otherwise spaces are removed, the text is split on
    /// invalid filename characters joined by "_", and trailing dots are trimmed. For example, "Pump
    /// / Valve Check." gives "Pump/ValveCheck.", then "Pump_ValveCheck.", then "Pump_ValveCheck".
    /// </summary>
    public string? ExportFileName => Title
        .NotEmptyOrNull()?
        .Replace(" ", string.Empty)
        .Split(Path.GetInvalidFileNameChars(), StringSplitOptions.RemoveEmptyEntries)
        .Join("_")
        .TrimEnd('.');

    protected override bool IsDirty() => IsFormDirty;

    /// <summary>
    /// TransitionDetails must already be set, because the unable-to-perform flag reads it. Bulk
    /// forms never offer pause, resume, reset or unable-to-perform.
    /// </summary>
    public async Task SetupModelAsync(DataContext dc, bool isEditable, bool canExecuteAction, bool isBulk, string? previousItemTitle, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // Common
        RevisionId = (await Entity!.GetFormRevisionAsync(dc, ct))?.Id;
        IsEditable = isEditable;
        CanExecuteAction = canExecuteAction;
        Title = await Entity.GetFormTitleAsync(dc, ct);
        PreviousItemTitle = previousItemTitle;
        CanCopyFromPrevious = previousItemTitle != null;
        // Editable forms keep the existing InitialDate. Read-only forms use the completed date, or
        // the default value when there is none. Both are rounded to minutes.
        Date = InitialDate = (isEditable
            ? InitialDate
            : (await Entity.GetFormCompletedDateAsync(dc, ct)).GetValueOrDefault()).RoundDateToMinutes();
        CanFormBeUpdated = await Entity.CanUpdateFormAsync(dc, ct);
        CanFormBePaused = !isBulk && await Entity.CanPauseFormAsync(dc, ct);
        CanFormBeResumed = !isBulk && await Entity.CanResumeFormAsync(dc, ct);
        CanFormBeReset = !isBulk && await Entity.CanResetFormAsync(dc, ct);
        CanFormBeUnableToPerform = !isBulk && await Entity.CanUnableToPerformFormAsync(dc, ct) && TransitionDetails?.Transition == null;
        IsInProgressSectionVisible = !isBulk;
        FormSavedUser = await Entity.GetFormSavedByAsync(dc, ct);
        FormSavedDate = await Entity.GetFormSavedDateAsync(dc, ct);

        // Form specific
        IsFormResultVisible = await Entity.ShouldShowResultAsync(dc, ct);
        FormSaveData = await Entity.GetCustomFieldFormSaveDataAsync(dc, ct);
        CanCreateCase = await Entity.AllowsCaseCreationAsync(dc, ct);
        CanCreateFieldCase = await Entity.AllowsFieldCaseCreationAsync(dc, ct);
        HasRelatedCases = await Entity.HasRelatedCasesAsync(dc, ct);
        ShouldAllowCompletionWithoutRequiredFields = await Entity.ShouldAllowCompletionWithoutRequiredFieldsAsync(dc, ct);
        var task = await Entity.GetTaskAsync(dc, ct);
        UnableToPerformText = task is DeviceTask ? AppResources.Abandon : AppResources.UnableToPerform;
        AuthorName = await Entity.GetAuthorNameAsync(dc, ct);

        await UpdateRelatedCasesAsync(dc, ct);
    }

    #region Auto Save Methods

    public override Type AutoSaveType => typeof(PdfFormAutoSave);

    public override IAutoSave Save() => new PdfFormAutoSave(this);

    /// <summary>
    /// The auto-save contents are not read; only the type is checked. AutoSaveXfdfPath must be set
    /// beforehand, since it becomes XfdfPath.
    /// </summary>
    public override void Restore(IAutoSave autoSave)
    {
        ArgumentNullException.ThrowIfNull(autoSave);

        if (autoSave is not PdfFormAutoSave)
        {
            throw new InvalidOperationException(nameof(autoSave));
        }

        // Restore the xfdf path so that it will restore the saved values on the next reload
        PreloadData = new Dictionary<string, object?>();
        XfdfPath = AutoSaveXfdfPath;
        // This makes ShouldLoadXfdf true, so the next reload applies the saved XFDF.
        RestoredFromAutoSave = true;
    }

    #endregion
}
