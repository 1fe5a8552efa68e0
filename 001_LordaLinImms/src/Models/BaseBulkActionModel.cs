using System.Collections;
using System.Reactive;
using FluentValidation;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models.Validators;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

/// <summary>
/// Provides a base class for bulk action models. <strong>REMEMBER:</strong> Any changes to the class must be also applied to
/// <see cref="BaseListModel" />, if applicable.
/// </summary>
public abstract partial class BaseBulkActionModel : IHasEntityCustomFieldsModel, ISanitizable, IDisposable
{
    protected abstract void BuildExceptions();

    public abstract Task BuildCustomFieldAttributesAsync();

    public abstract Task BuildTaskPreconditionsAsync(CancellationToken ct = default);

    public abstract IList<EntityState> GetTargetStates();

    /// <summary>
    /// Gets or sets the identifiers of the entities that should be updated.
    /// </summary>
    public ICollection<long> EntityIdsToUpdate { get; set; } = new HashSet<long>();

    public User User { get; init; }

    /// <summary>
    /// Gets or sets all the entities that <see cref="User" /> has access to.
    /// </summary>
    public IList<EntityModel> EntityModels { get; init; }

    /// <summary>
    /// Gets or sets all the task templates that the selected entities can be translated into.
    /// </summary>
    public IList<TaskTemplateModel> TaskTemplateModels { get; init; }

    /// <summary>
    /// Gets or sets all the states that the selected entities can be translated into.
    /// </summary>
    public IList<TransitionModel> TransitionModels { get; set; }

    public long? SelectedTaskTemplateId { get; private set; }

    public string SelectedTransitionName { get; private set; }

    /// <summary>
    /// Gets or sets the exceptions pertaining to the selected entities.
    /// </summary>
    public IList<ExceptionModel> ExceptionModels { get; protected set; }

    /// <summary>
    /// Gets a value indicating how many entities are property updateable.
    /// </summary>
    public int AvailableEntityCount => EntityIdsToUpdate.Count - ExceptionModels
        .Count(it => !it.IsOverridable && EntityIdsToUpdate.Contains(it.EntityId));

    /// <summary>
    /// Gets a value indicating whether all <see cref="EntityModels" /> have the same custom fields.
    /// </summary>
    public bool NoCommonFieldsExists { get; protected set; }

    public EntityCustomFieldsModel CustomFieldsModel { get; set; }

    public BulkActionUpdateDetailsModel UpdateDetailsModel { get; set; }

    public BulkActionTaskPreconditionsModel TaskPreconditionsModel { get; set; }

    public BulkActionTaskResult TaskResult { get; set; }

    /// <summary>
    /// Gets a value reflecting <see cref="EntityModels"/>
    /// </summary>
    public string EntityModelsString => EntityModels.Count == 1 ? $"1 {AppResources.Item}" : $"{EntityModels.Count} {AppResources.Items}";

    /// <summary>
    /// Gets a value reflecting <see cref="EntityIdsToUpdate"/>
    /// </summary>
    public string EntityModelsToUpdateString => EntityIdsToUpdate.Count == 1 ? $"1 {AppResources.Item}" : $"{EntityIdsToUpdate.Count} {AppResources.Items}";

    public virtual void Dispose()
    {
    }

    /// <summary>
    /// Selecting a template, a transition or a plain update are mutually exclusive; each clears the
    /// other choice and rebuilds exceptions for the new action.
    /// </summary>
    public void TaskTemplateSelected(long id)
    {
        SelectedTaskTemplateId = id;
        SelectedTransitionName = null;
        BuildExceptions();
    }

    public void TransitionNameSelected(string name)
    {
        SelectedTaskTemplateId = null;
        SelectedTransitionName = name;
        BuildExceptions();
    }

    public void UpdateSelected()
    {
        SelectedTaskTemplateId = null;
        SelectedTransitionName = null;
        BuildExceptions();
    }

    /// <summary>
    /// Keeps the order of EntityModels and drops ids in EntityIdsToUpdate that have no matching
    /// model.
    /// </summary>
    public IList<EntityModel> EntityModelsToUpdate =>
        EntityModels.Where(it => EntityIdsToUpdate.Contains(it.Id)).ToArray();

    /// <summary>
    /// True when neither a transition nor a task template is selected, which is the state after
    /// UpdateSelected.
    /// </summary>
    public bool IsUpdate => SelectedTransitionName is null && SelectedTaskTemplateId is null;

    /// <summary>
    /// Determines if the selected task template has a form defined and it has been set to be enabled.
    /// </summary>
    /// <returns>True if the selected task template has the form is enabled; otherwise, false.</returns>
    public bool AreFormsAvailable()
    {
        // Without a selected template, or if its id is not among TaskTemplateModels, no forms are
        // reported.
        if (SelectedTaskTemplateId is null)
        {
            return false;
        }

        var taskTemplate = TaskTemplateModels.FirstOrDefault(it => it.Id == SelectedTaskTemplateId.Value);
        if (taskTemplate is null)
        {
            return false;
        }

        // Only Native and Pdf form types count as having forms; every other value returns
        // false.
        switch (taskTemplate.FormType)
        {
            case WorkFormType.Native:
            case WorkFormType.Pdf:
                return true;
        }

        return false;
    }

    public void Sanitize()
    {
        // Does nothing beyond the helper call when no custom fields model is set, since the null
        // is passed on.
        SafeHtmlHelper.CleanUnsafeHtmlValues(CustomFieldsModel?.GroupTypeMap);
    }

    /// <summary>
    /// Validates the custom fields view model of this model.
    /// </summary>
    /// <returns>The resulting set of validation errors.</returns>
    public async Task<IEnumerable<string>> ValidateCustomFieldsModelAsync(Microsoft.EntityFrameworkCore.DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var validator = new BulkActionCustomFieldsModelValidator(dc);
        var result = await validator.ValidateAsync(this, ct);
        // Errors are written back onto this model before the result is returned, so callers see
        // them even when only the list is used.
        result.SetErrors(this);

        // Returns an empty list when valid rather than null.
        return result.IsValid ? [] : result.GetValidationErrors();
    }

    public sealed partial class EntityModel : ReactiveObject
    {
        public long Id { get; private init; }

        [Reactive] private bool isSelected;

        public string Name { get; private set; }

        public Action OnSelected { get; set; }

        public ReactiveCommand<Unit, Unit> SelectCommand { get; }

        /// <summary>
        /// The command only forwards to OnSelected, so the parent decides what selection means;
        /// with no handler it does nothing.
        /// </summary>
        public EntityModel() => SelectCommand = ReactiveCommand.Create(Selected);

        private void Selected() => OnSelected?.Invoke();

        public static EntityModel ToEntityModel(Device device) => new()
        {
            Id = device.Id,
            Name = device.Name
        };
    }

    public abstract class ActionModel
    {
        /// <summary>
        /// Gets or sets the name of the action. If unspecified, then an update has been specified.
        /// </summary>
        public string Name { get; set; }

        public int ItemCount { get; set; }

        public bool IsActive { get; set; }

        public WorkFormType FormType { get; init; }
    }

    public sealed class TransitionModel : ActionModel;

    public sealed class TaskTemplateModel : ActionModel
    {
        public long Id { get; init; }
    }

    public sealed partial class ExceptionModel : ReactiveObject
    {
        /// <summary>
        /// Each exception has its own select command; whether it can be chosen is left to the owner
        /// through IsOverridable and IsSelectVisible.
        /// </summary>
        [Reactive] private bool isSelectVisible;

        [Reactive] private bool isSelected;

        public long EntityId { get; init; }

        public string Message { get; set; }

        public bool IsOverridable { get; init; }

        public Action OnSelected { get; set; }

        public ReactiveCommand<Unit, Unit> SelectCommand { get; }

        public ExceptionModel() => SelectCommand = ReactiveCommand.Create(Selected);

        private void Selected() => OnSelected?.Invoke();
    }
}
