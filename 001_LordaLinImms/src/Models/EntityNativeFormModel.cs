/*
 * Backs a native form screen for one entity. SetupModelAsync must run first: it reads revision,
 * title, date, result, comments and permission flags from the entity, then loads related cases and
 * marks the custom fields they came from. The UI then edits Date, Result, Comments and the fields
 * in GroupTypeMap. IsDirty compares these against the values captured at setup. ValidateModelAsync
 * collects error messages and signals the UI by flipping RefreshUiToggle. Save and Restore
 * round-trip comments and custom field values through NativeFormAutoSave.
 */
using LordaLin.Imms.Models.Validators;

namespace LordaLin.Imms.Models;

public sealed partial class EntityNativeFormModel : EntityBaseFormModel
{
    /// <summary>
    /// Result and comments as they were at setup, which IsDirty compares against.
    /// </summary>
    private FormResult initialResult;
    private string? initialComments;
    private bool hasNewErrors = false;

    [Reactive]
    private string? resultError = null;

    [Reactive]
    private IReadOnlyCollection<string> errorMessages = [];

    [Reactive]
    private bool isFormResultVisible = false;

    [Reactive]
    private bool isFormDateVisible = false;

    /// <summary>
    /// Only its flips matter: each change raises a reactive notification that tells the view to
    /// redraw.
    /// </summary>
    [Reactive]
    private bool refreshUiToggle = false;

    public INativeFormEntity? Entity
    {
        // Convenience property to get the IEntity as a IFormEntity type without needing to constantly cast it everywhere
        get => BaseEntity as INativeFormEntity;
        set => BaseEntity = value;
    }

    // HasNewErrors has get-once semantics: the first reader owns the "clear" responsibility.
    // Callers must consume it exactly once. A second read returns false even if errors remain.
    public bool HasNewErrors
    {
        get
        {
            var hasNewErrors = this.hasNewErrors;
            this.hasNewErrors = false;
            return hasNewErrors;
        }

        set => this.hasNewErrors = value;
    }

    public IFileManager? FileManager { get; set; } = null;

    public EntityDetailsModel? EntityDetails { get; private set; } = null;

    public IDictionary<CustomFieldGroup, ICollection<CustomField>>? GroupTypeMap { get; set; } = null;

    public IList<IList<CustomFieldGroup>>? PageGroupMap { get; set; } = null;

    public bool IncludePreviousTask { get; set; } = false;

    public bool IsAdditionalDataVisible => Entity.ShouldShowAdditionalData();

    public static int CommentsMaxLength => DataConstraints.GetMaxLength<EntityUpdate>(it => it.Description) ?? 0;

    public string DateString => Date.ToString("MM/dd/yy");

    public string TimeString => Date.ToString("hh:mm tt");

    /// <summary>
    /// Changes in any custom field make the form dirty at once. Without them, it is clean only if
    /// the result, the normalized comments and the date all still match their setup values.
    /// </summary>
    protected override bool IsDirty()
    {
        if (GroupTypeMap == null || !GroupTypeMap.SelectMany(it => it.Value).ToArray().HasChanges())
        {
            if (Result == initialResult &&
                Comments.NotEmptyOrNull() == initialComments.NotEmptyOrNull())
            {
                // The date is compared exactly; setup rounds both dates to minutes, so untouched
                // forms compare equal.
                return DateTime.Compare(Date, InitialDate) != 0;
            }
        }

        return true;
    }

    /// <summary>
    /// The base or caller must set TransitionDetails before this runs, since the unable-to-perform
    /// flag reads it. GroupTypeMap must also be set whenever the entity has related cases.
    /// </summary>
    public async Task SetupModelAsync(DbContext dc, bool isEditable, bool canExecuteAction, bool isBulk, string? comments, string? previousItemTitle, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // Common
        RevisionId = (await Entity!.GetFormRevisionAsync(dc, ct))?.Id;
        IsEditable = isEditable;
        CanExecuteAction = canExecuteAction;
        EntityDetails = await Entity.GetEntityDetailsAsync(dc, ct);
        var title = await Entity.GetFormTitleAsync(dc, ct);
        Title = title;
        PreviousItemTitle = previousItemTitle;
        CanCopyFromPrevious = previousItemTitle != null;

        // Editable forms keep the existing InitialDate. Read-only forms use the completed date, or
        // DateTime's default when there is none. Both paths round to minutes so later comparisons
        // ignore seconds.
        Date = InitialDate = (isEditable
            ? InitialDate
            : (await Entity.GetFormCompletedDateAsync(dc, ct)).GetValueOrDefault()).RoundDateToMinutes();

        // Editable forms start with no result; read-only forms show the stored one.
        Result = initialResult = isEditable
            ? FormResult.NotSet
            : await Entity.GetFormResultAsync(dc, ct);

        // Reuses the title variable only to hold the comments. Title was already assigned above,
        // so it is unaffected.
        initialComments = title = comments;
        Comments = title;
        IsFormResultVisible = await Entity.ShouldShowResultAsync(dc, ct);
        IsFormDateVisible = await Entity.ShouldShowDateAsync(dc, ct);
        CanFormBeUpdated = await Entity.CanUpdateFormAsync(dc, ct);
        CanFormBePaused = !isBulk && await Entity.CanPauseFormAsync(dc, ct);
        CanFormBeResumed = !isBulk && await Entity.CanResumeFormAsync(dc, ct);
        CanFormBeReset = !isBulk && await Entity.CanResetFormAsync(dc, ct);
        // Bulk forms never offer pause, resume, reset or unable-to-perform.
        CanFormBeUnableToPerform = !isBulk && await Entity.CanUnableToPerformFormAsync(dc, ct) && TransitionDetails?.Transition == null;
        IsInProgressSectionVisible = !isBulk;
        FormSavedUser = await Entity.GetFormSavedByAsync(dc, ct);
        FormSavedDate = await Entity.GetFormSavedDateAsync(dc, ct);
        CanCreateCase = await Entity.AllowsCaseCreationAsync(dc, ct);
        var task = await Entity.GetTaskAsync(dc, ct);
        UnableToPerformText = task is DeviceTask ? AppResources.Abandon : AppResources.UnableToPerform;
        CanCreateFieldCase = await Entity.AllowsFieldCaseCreationAsync(dc, ct);
        HasRelatedCases = await Entity.HasRelatedCasesAsync(dc, ct);

        // Must run before the next call, which reads RelatedCases.
        await UpdateRelatedCasesAsync(dc, ct);

        UpdateFormFieldsRelatedCases();
    }

    /// <summary>
    /// Page is a zero-based index into PageGroupMap, which must already be assigned.
    /// </summary>
    public IList<CustomFieldGroup> PageGroups(int page)
    {
        return PageGroupMap![page];
    }

    /// <summary>
    /// Hides every picker except those of the value whose Uuid matches. When uuid is null, values
    /// with a null Uuid are left alone and all others are closed.
    /// </summary>
    public void CloseCustomFieldValuePickers(string? uuid = null)
    {
        if (GroupTypeMap == null)
        {
            return;
        }

        foreach (var value in GroupTypeMap
            .SelectMany(it => it.Value)
            .SelectMany(field => field.VisibleValues)
            .Where(it => it.Uuid != uuid))
        {
            value.IsValuePickerVisible = false;
            value.IsDatePickerVisible = false;
            value.IsTimePickerVisible = false;
        }
    }

    /// <summary>
    /// Only open cases created from a field with a non-blank Uuid count. Matching fields are set to
    /// true and never reset here.
    /// </summary>
    private void UpdateFormFieldsRelatedCases()
    {
        if (!HasRelatedCases) return;

        var fieldsWithCases = RelatedCases!.Items
            .Where(it => it.State.IsOpen && !string.IsNullOrWhiteSpace(it.CreatedFromField?.Uuid))
            .Select(it => it.CreatedFromField!.Uuid)
            .ToHashSet();

        foreach (var field in GroupTypeMap!.SelectMany(it => it.Value))
        {
            if (fieldsWithCases.Contains(field.TypeAttributeModel.Attribute!.Uuid))
            {
                field.HasRelatedCase = true;
            }
        }
    }

    private void ResetErrorMessages()
    {
        ResultError = null;
    }

    public void SetNeedsUiRefresh() => SetNeedsUiRefresh(false);

    /// <summary>
    /// HasNewErrors tells the view whether this redraw comes from new validation errors. The public
    /// overload passes false.
    /// </summary>
    private void SetNeedsUiRefresh(bool hasErrors)
    {
        HasNewErrors = hasErrors;
        RefreshUiToggle = !RefreshUiToggle;
    }

    public override void Sanitize()
    {
        base.Sanitize();
        SafeHtmlHelper.CleanUnsafeHtmlValues(GroupTypeMap);
    }

    /// <summary>
    /// Clears ResultError, then runs the validator and copies its errors onto this model. A UI
    /// refresh with errors happens only when at least one message results.
    /// </summary>
    public async Task<IEnumerable<string>> ValidateModelAsync(DbContext dc, bool checkRequired, CancellationToken ct = default)
    {
        ResetErrorMessages();

        // Any new properties that should be validated MUST be added to the EntityNativeFormModelValidator in the same commit
        var validator = new EntityNativeFormModelValidator(dc, checkRequired);

        var validationResult = await validator.ValidateAsync(this, ct);

        validationResult.SetErrors(this);

        // A valid result always yields an empty list, even if the validator produced messages.
        ErrorMessages = validationResult.IsValid ? ([]) : validationResult.GetValidationErrors().ToArray();
        if (ErrorMessages.Count != 0)
        {
            SetNeedsUiRefresh(true);
        }

        return ErrorMessages;
    }

    #region Auto Save Methods

    public override Type AutoSaveType => typeof(NativeFormAutoSave);

    public override IAutoSave Save() => new NativeFormAutoSave(this);

    /// <summary>
    /// Anything other than a NativeFormAutoSave throws.
    /// </summary>
    public override void Restore(IAutoSave autoSave)
    {
        ArgumentNullException.ThrowIfNull(autoSave);

        if (autoSave is not NativeFormAutoSave autoSaveData)
        {
            throw new InvalidOperationException(nameof(autoSave));
        }

        Comments = autoSaveData.Comments;

        // Restore custom field values
        IDictionary<string, CustomField> customFields = GroupTypeMap!.SelectMany(it => it.Value)
            .ToDictionary(it => it.TypeAttributeModel.Attribute!.Uuid, it => it);

        // Saved entries whose Uuid matches no current field are skipped.
        foreach (var (key, autoSaveItems) in autoSaveData.CustomFieldsValuesMap
            .Where(autoSavePair => customFields.ContainsKey(autoSavePair.Key)))
        {
            // Set attribute
            var attribute = customFields[key].TypeAttributeModel.Attribute!;

            foreach (var autoSaveItem in autoSaveItems)
            {
                // Saved items are rebound to the live attribute before anything reads it.
                autoSaveItem.Attribute = attribute;

                // Fixup dynamic values
                autoSaveItem.NormalizeDynamicValues();

                // Fixup file attachments
                if (autoSaveItem.Attribute.IsFile && !autoSaveItem.IsDeleted)
                {
                    // A file value stays kept only if it has a digest and FileManager still finds
                    // that file. Otherwise it is marked deleted. FileManager must be set for this
                    // check.
                    autoSaveItem.IsDeleted = autoSaveItem.FileData?.Digest == null ||
                        !FileManager!.Exists(FileManagerType.File, autoSaveItem.FileData.Digest);
                }
            }

            // Remove existing values
            customFields[key].Values.Clear();

            // Add saved values
            customFields[key].Values.AddRange(autoSaveItems);
        }
    }

    #endregion
}
