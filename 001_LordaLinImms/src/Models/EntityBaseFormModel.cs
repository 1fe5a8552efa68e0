using DynamicData;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

public abstract partial class EntityBaseFormModel : BaseShouldReloadModel, IRestorable, IAutoSave, ISanitizable
{
    #region Fields

    /// <summary>
    /// Starts on; once turned off, HasChanges stays false because nothing here turns it back on.
    /// </summary>
    private bool changeMonitoringEnabled = true;

    private readonly SourceList<TaskCaseListModel> relatedCases = new();

    /// <summary>
    /// Set when the instance is created, not when the form is loaded or saved.
    /// </summary>
    protected DateTime InitialDate = DateTime.Now;

    /// <summary>
    /// Feeds ShowMenuCasesButton together with CanCreateCase.
    /// </summary>
    protected bool HasRelatedCases = false;

    #endregion

    #region BaseEntity

    /// <summary>
    /// Tells us which type of entity this is.
    /// </summary>
    public IBaseFormEntity? BaseEntity;

    #endregion

    #region Properties

    public bool IsEditable { get; protected set; }

    public TransitionDetailsModel? TransitionDetails { get; init; }

    /// <summary>
    /// A model used specifically for UnableToPerform.
    /// </summary>
    public TaskStatusReason? StatusReason { get; set; }

    /// <summary>
    /// A model used specifically for UnableToPerform.
    /// </summary>
    [Reactive]
    private string unableToPerformText = null!;

    /// <summary>
    /// A model used specifically for Pause.
    /// </summary>
    public string? UpdateComments { get; set; }

    /// <summary>
    /// Form's Title.
    /// </summary>
    [Reactive]
    private string title = null!;

    /// <summary>
    /// Form's Comments.
    /// </summary>
    [Reactive]
    [property: SafeHtml]
    private string? comments;

    /// <summary>
    /// Form's basic date.
    /// </summary>
    [Reactive]
    private DateTime date;

    /// <summary>
    /// Form's Result - Draw/Pass/Fail/NA.
    /// </summary>
    [Reactive]
    private FormResult result;

    /// <summary>
    /// Used when hiding or showing form action buttons - Save.
    /// </summary>
    [Reactive]
    private bool canFormBeUpdated;

    public bool CanCopyFromPrevious { get; protected set; }

    public int? Progress { get; set; }

    public int PageNumber { get; set; }

    [Reactive]
    private bool isInProgressSectionVisible;

    /// <summary>
    /// Used when hiding or showing form action buttons - Reset.
    /// </summary>
    [Reactive]
    private bool canFormBeReset;

    /// <summary>
    /// Used when hiding or showing form action buttons - Unable To Perform.
    /// </summary>
    [Reactive]
    private bool canFormBeUnableToPerform;

    /// <summary>
    /// Used when hiding or showing form action buttons - Pause.
    /// </summary>
    [Reactive]
    private bool canFormBePaused;

    /// <summary>
    /// Used when hiding or showing form action buttons - Resume.
    /// </summary>
    [Reactive]
    private bool canFormBeResumed;

    /// <summary>
    /// Title of previous form.
    /// Only used when available as a reference in the current form UI.
    /// </summary>
    [Reactive]
    private string? previousItemTitle;

    /// <summary>
    /// User that last updated the form.
    /// </summary>
    [Reactive]
    private User? formSavedUser;

    /// <summary>
    /// Last time the form was saved.
    /// </summary>
    [Reactive]
    private DateTime? formSavedDate;

    /// <summary>
    /// Used for hiding or showing Create Case- Mission category only.
    /// </summary>
    [Reactive]
    private bool canCreateCase;

    /// <summary>
    /// Used for hiding or showing Create Field Case.
    /// </summary>
    [Reactive]
    private bool canCreateFieldCase;

    /// <summary>
    /// Whether the Create Field Case menu item is enabled. This is different from CanCreateFieldCase, which is used to determine whether the menu item should be shown at all.
    /// </summary>
    [Reactive]
    private bool isCreateFieldCaseEnabled;

    protected bool CanExecuteAction { get; set; }

    [Reactive]
    private DateTime? effectiveTime;

    /// <summary>
    /// Related cases created for this form. Corresponds to BaseFormCase.
    /// </summary>
    public IObservableList<TaskCaseListModel> RelatedCases => relatedCases;

    /// <summary>
    /// Accounts for related cases that are still open. Closed cases will not persist on the next save.
    /// </summary>
    [Reactive]
    private int relatedOpenCasesCount;

    [Reactive]
    private bool shouldAutoSave;

    public ICollection<ActivityUpdateModel>? ActivityUpdateModels { get; set; }

    public ICollection<ResourceUsageUpdateModel>? ResourceUsageUpdateModels { get; set; }

    /// <summary>
    /// Represents the id for the entity.
    /// </summary>
    public long Id => BaseEntity!.EntityId;

    public long? RevisionId { get; protected set; }
    public bool AutoSaveInitialized { get; set; }

    #endregion

    #region Computed Properties

    /// <summary>
    /// Save is offered either for a normal update or to submit an Unable To Perform result.
    /// </summary>
    public bool ShowMenuSaveButton => CanExecuteAction && (CanFormBeUpdated || CanFormBeUnableToPerform);

    /// <summary>
    /// Reset is hidden while the form can still be updated, so Save and Reset never show together.
    /// </summary>
    public bool ShowMenuResetButton => CanExecuteAction && CanFormBeReset && !CanFormBeUpdated;

    public bool ShowMenuCasesButton => CanCreateCase || HasRelatedCases;

    public bool ShowMenuActionsButton => CanExecuteAction && IsEditable;

    /// <summary>
    /// Checks the flag first so IsDirty is not evaluated while monitoring is off.
    /// </summary>
    public bool HasChanges => changeMonitoringEnabled && IsDirty();

    public bool IsLastUpdateVisible => FormSavedUser != null && FormSavedDate.HasValue;

    /// <summary>
    /// When no user is set the text still holds the label followed by a space.
    /// </summary>
    public string? FormSavedUserString => AppResources.LastUpdateBy + " " + FormSavedUser?.FullName;

    /// <summary>
    /// Fixed month-first 24-hour format, for example "03/07/24 14:05", independent of the device
    /// culture.
    /// </summary>
    public string? FormSavedDateString => FormSavedDate?.ToString("MM/dd/yy HH:mm");

    public bool HasActivities => ActivityUpdateModels is { Count: > 0 };

    public bool HasResourceUsage => ResourceUsageUpdateModels is { Count: > 0 };

    /// <summary>
    /// The no-progress section shows when the form can either be paused or marked unable to
    /// perform.
    /// </summary>
    public bool IsNoProgressSectionVisible => CanFormBePaused || CanFormBeUnableToPerform;

    /// <summary>
    /// Being in progress and being resumable are treated as mutually exclusive.
    /// </summary>
    public bool CanFormBeInProgress => !CanFormBeResumed;

    #endregion

    /// <summary>
    /// Disables change monitoring, which must be done before any programmatic updates to the model properties.
    /// </summary>
    public void DisableChangeMonitoring() { changeMonitoringEnabled = false; }

    /// <summary>
    /// The entity specific implementation determines what changes are monitored.
    /// </summary>
    /// <returns>Whether values of any monitored properties of the form have changed. When no properties are monitored, should always return false.</returns>
    protected abstract bool IsDirty();

    /// <summary>
    /// Replaces the related cases with the current set from the database and recounts the open
    /// ones; requires BaseEntity to be set.
    /// </summary>
    public async Task UpdateRelatedCasesAsync(DbContext dc, CancellationToken ct = default)
    {
        if (dc is null)
        {
            throw new ArgumentNullException(nameof(dc));
        }

        // Throws if BaseEntity has not been assigned.
        var related = await BaseEntity!.GetRelatedCasesAsync(dc, ct);

        // Set replaces the whole list, so cases no longer related disappear rather than
        // accumulating.
        relatedCases.Set(related);
 
        // Counted from the fetched list, so it matches what was just stored in the list.
        RelatedOpenCasesCount = related.Count(it => it.State.IsOpen);
    }

    /// <summary>
    /// Only Pass and Fail map to a work result; every other result, including NA, yields null.
    /// </summary>
    public WorkFormResult? GetWorkFormResult()
    {
        switch (Result)
        {
            case FormResult.Pass:
                return WorkFormResult.Pass;
            case FormResult.Fail:
                return WorkFormResult.Fail;
        }

        return null;
    }

    public abstract Type AutoSaveType { get; }

    public abstract IAutoSave Save();

    public abstract void Restore(IAutoSave autoSave);

    /// <summary>
    /// Runs the processor over this model, which covers properties marked SafeHtml such as
    /// Comments.
    /// </summary>
    public virtual void Sanitize() => SafeHtmlPropertyProcessor.Instance.Process(this);
}
