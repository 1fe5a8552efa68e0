#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class BulkActionCustomFieldSelectionViewModel : ViewModelWithBackStack<BulkActionCustomFieldSelectionViewModel.Parameter>
{
    private readonly IAnalyticsManager analyticsManager;
    private readonly HashSet<long> selectedAttributeIds = [];
    /// <summary>
    /// The task is created with RunContinuationsAsynchronously so code awaiting Result does not run
    /// inline inside DoContinue or Dispose.
    /// </summary>
    private readonly TaskCompletionSource<EntityCustomFieldsModel> result = new(TaskCreationOptions.RunContinuationsAsynchronously);

    [Reactive]
    private BaseBulkActionModel model;

    [Reactive]
    private bool isContinueEnabled;

    [Reactive]
    private bool viewReloadToggle;

    public Task<EntityCustomFieldsModel> Result => result.Task;

    public ReactiveCommand<Unit, Unit> ContinueCommand { get; }

    public BulkActionCustomFieldSelectionViewModel(IViewModelNavigator navigator,
                                                   IAnalyticsManager analyticsManager)
        : base(navigator)
    {
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));

        // The enabled state is observed on the main thread so the command's CanExecute changes are
        // raised where the UI reads them.
        ContinueCommand = ReactiveCommand.Create(DoContinue, this.WhenAnyValue(vm => vm.IsContinueEnabled).ObserveOn(RxApp.MainThreadScheduler));
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        Model = parameter.Model;
    }

    public override void Dispose()
    {
        // Dispose completes Result with null when Continue was never used, so a caller awaiting
        // Result is not left waiting.
        if (!result.Task.IsCompleted)
        {
            // A cancellation scenario, the caller expects a response
            result.SetResult(null);
        }

        base.Dispose();
    }

    public bool IsSelected(long attributeId) => selectedAttributeIds.Contains(attributeId);

    public void ToggleSelection(long attributeId)
    {
        // Add returns false if the attribute id is already in the set. If that is the case, remove the attribute id.
        if (!selectedAttributeIds.Add(attributeId))
        {
            selectedAttributeIds.Remove(attributeId);
        }

        // If this is not done XAML will not know to update the individual cell
        ViewReloadToggle = !ViewReloadToggle;

        // Continue is enabled only while at least one field is selected; deselecting the last one
        // disables it again.
        IsContinueEnabled = selectedAttributeIds.Any();
    }

    private void DoContinue()
    {
        analyticsManager.Add(GetType(), "BulkActionCustomFieldSelectionViewContinue").RunAndForget();

        // The attribute ids are not GUIDs, but should still be unique within the model
        var attributeIds = Model.CustomFieldsModel.GroupTypeMap
                                                  .SelectMany(it => it.Value)
                                                  .ToDictionary(it => it.TypeAttributeModel.Attribute.Id);

        // Account for any choice conditions
        var attributeIdSelections = new HashSet<long>(selectedAttributeIds);

        // Add the attributes affected by the choice conditions of the selected attributes
        foreach (var selectedAttributeId in selectedAttributeIds)
        {
            // An id that is missing from the map yields null here and adds no extra fields.
            var customField = attributeIds.GetValueOrDefault(selectedAttributeId);

            if (customField?.TypeAttributeModel.ChoiceConditions is { } choiceConditions)
            {
                // Fields that a selected field's choice conditions refer to are added as well. A
                // condition with no attribute id contributes 0 to the set.
                attributeIdSelections.UnionWith(choiceConditions.Select(it => it.Choice.AttributeId.GetValueOrDefault()));
            }
        }

        var groupTypeMap = new Dictionary<CustomFieldGroup, ICollection<CustomField>>();

        // Filter the models by the selected attributes
        foreach (var group in Model.CustomFieldsModel.Groups)
        {
            // Groups are visited in the model's Groups order, and a group missing from
            // GroupTypeMap counts as empty. A group left with no selected fields is dropped from
            // the output.
            var customFields = Model.CustomFieldsModel
                                    .GroupTypeMap
                                    .GetOrDefault(group, [])
                                    .Where(it => attributeIdSelections.Contains(it.TypeAttributeModel.Attribute.Id))
                                    .ToArray();
            if (customFields.Any())
            {
                groupTypeMap[group] = customFields;
            }
        }

        // Prepare the output, sorting the groups by order and name
        var groups = groupTypeMap.Keys.Where(it => it.Name is {})
                                 .OrderBy(it => it.Order)
                                 .ThenBy(it => it.Name)
                                 .Concat(groupTypeMap.Keys.Where(it => it.Name is null).OrderBy(it => it.Order))
                                 .ToArray();

        // Only the first Continue sets Result; a later tap while the view is still shown changes
        // nothing.
        result.TrySetResult(new EntityCustomFieldsModel
        {
            Groups = groups,
            GroupTypeMap = groupTypeMap
        });
    }

    public sealed class Parameter : ViewModelBackStackParameter
    {
        public BaseBulkActionModel Model { get; set; }
    }
}
