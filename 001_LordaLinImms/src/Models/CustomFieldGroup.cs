/*
 * Models a group of custom fields, built from an attribute group or a work-form section, with a
 * reactive visibility flag. UpdateVisibility hides the group when its parent is hidden, shows it
 * when no condition attribute exists, and otherwise shows it only if a current value of the
 * condition attribute matches one of the condition's choices. Because it reads Parent.IsVisible,
 * parents need updating before their children. UpdateCustomFieldsVisibility then copies the flag
 * onto the group's fields found in the map.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

public sealed partial class CustomFieldGroup : ReactiveObject
{
	/// <summary>
	/// Set only by the section constructor; when it is null the group is shown unless its parent is
	/// hidden.
	/// </summary>
	private readonly WorkFormSectionCondition? condition;

	public long Id { get; }
	public string Name { get; }
	public string Description { get; }
	public int Order { get; }
	public CustomFieldGroup? Parent { get; set; }

	[Reactive]
	private bool isVisible = true;

	public CustomFieldGroup(AttributeGroup group)
	{
		Id = group.Id;
		Name = group.Name;
		Order = group.OrderNum;
	}

	public CustomFieldGroup(WorkFormSection section)
	{
		Id = section.Id;
		Name = section.Name;
		Description = section.Description;
		Order = section.OrderNum;
		condition = section.Condition;
	}

	/// <summary>
	/// A placeholder group with Id 0 and the lowest possible Order value.
	/// </summary>
	public CustomFieldGroup()
	{
		Id = 0;
		Order = int.MinValue;
	}

	public void UpdateVisibility(ICollection<CustomFieldValue> values)
	{
		if (values == null) {
			throw new ArgumentNullException(nameof(values));
		}

		// All parent groups should be hidden
		if (Parent is { IsVisible: false }) {
			IsVisible = false;
			return;
		}

		// If there are no conditions, then this group cannot be hidden
		if (condition?.Attribute?.Attribute == null) {
			IsVisible = true;
			return;
		}

		// The choices whose selection makes this group visible.
		var choiceIds = condition.Choices
			.Select(it => it.Choice.Id);

		var attributeValues = values
			.Where(it => it.Attribute.Id == condition.Attribute.Attribute.Id)
			.Select(it => it.Value)
			.OfType<AttributeChoice>()
			.ToArray();

		// Matches first by choice Id: visible if any selected choice Id is one of the condition's
		// choice Ids.
		var matches = attributeValues.GetIds().ToHashSet();
		matches.IntersectWith(choiceIds);

		// Handles multiselect field, for other cases matches should only ever contain 1 item
		if (attributeValues.Any() && !matches.Any()) {
			// Fallback when values exist but no Id matched: compares choice Value instead, so a
			// selected choice with a different Id but an equal Value still shows the group.
			var valueIds = attributeValues
				.Select(it => it.Value)
				.ToHashSet();

			valueIds.IntersectWith(condition.Choices.Select(it => it.Choice.Value));
			IsVisible = valueIds.Any();
		}
		else {
			IsVisible = matches.Any();
		}
	}

	public void UpdateVisibility(bool isVisible)
	{
		IsVisible = isVisible;
	}

	public void UpdateCustomFieldsVisibility(IDictionary<CustomFieldGroup, ICollection<CustomField>> groupTypeMap)
	{
		if (groupTypeMap == null) {
			throw new ArgumentNullException(nameof(groupTypeMap));
		}

		// Groups absent from the map leave all fields unchanged.
		if (!groupTypeMap.TryGetValue(this, out var customFieldTypes)) {
			return;
		}

		customFieldTypes.ForAll(it => {
			it.IsVisible = IsVisible;
		});
	}
}
