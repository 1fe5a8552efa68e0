/*
 * Describes one update action by id, type, target object, kind and optional instructions, and adds
 * LINQ queries over a sequence of them that test for a matching action or return matching ids or
 * the first match. A filter passed as null is skipped, and kind defaults to Local both on
 * construction and in the kind-aware queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LordaLin.Imms.Actions;

public sealed class UpdateActionData
{
	public UpdateActionData(long id, UpdateActionType actionType, UpdateActionObject actionObject, UpdateActionKind actionKind = UpdateActionKind.Local, HashSet<UpdateActionInstruction>? actionInstructions = null)
	{
		Id = id;
		ActionType = actionType;
		ActionObject = actionObject;
		ActionKind = actionKind;
		ActionInstructions = actionInstructions;
	}

	public long Id { get; }
	public UpdateActionType ActionType { get; }
	public UpdateActionObject ActionObject { get; }
	public UpdateActionKind ActionKind { get; }
	/// <summary>
	/// This is the only settable property, so instructions can be replaced after construction; null
	/// means no instructions, which ContainsActionInstruction counts as no match.
	/// </summary>
	public HashSet<UpdateActionInstruction>? ActionInstructions { get; set; }
}

public static class UpdateActionDataExtensions
{
	/// <summary>
	/// Passing actionKind as null matches every kind, but the default matches only Local: an action
	/// of another kind with the same object and id yields false.
	/// </summary>
	public static bool ContainsActionData(
		this IEnumerable<UpdateActionData> updateActionData,
		UpdateActionObject actionObject,
		long? id = null,
		ICollection<UpdateActionType>? actionTypes = null,
		UpdateActionKind? actionKind = UpdateActionKind.Local)
	{
		return updateActionData.Any(it =>
			it.ActionObject == actionObject
			&& (id == null || it.Id == id.Value)
			&& (actionTypes == null || actionTypes.Contains(it.ActionType))
			&& (actionKind == null || it.ActionKind == actionKind)
		);
	}

	public static IEnumerable<long> GetActionDataIds(this IEnumerable<UpdateActionData> updateActionData, UpdateActionObject actionObject)
	{
		if (updateActionData is null)
			throw new ArgumentNullException(nameof(updateActionData));
		// The filter runs only when the result is enumerated, and duplicate ids are kept in
		// sequence order.
		return updateActionData.Where(it => it.ActionObject == actionObject).Select(it => it.Id);
	}

	public static UpdateActionData? GetFirstActionData(
		this IEnumerable<UpdateActionData> updateActionData,
		UpdateActionObject actionObject,
		UpdateActionType actionType,
		UpdateActionKind? actionKind = UpdateActionKind.Local)
	{
		if (updateActionData is null)
			throw new ArgumentNullException(nameof(updateActionData));

		return updateActionData.FirstOrDefault(it =>
			it.ActionObject == actionObject
			&& it.ActionType == actionType
			&& (actionKind == null || it.ActionKind == actionKind));
	}

	public static bool ContainsActionType(
		this IEnumerable<UpdateActionData> updateActionData,
		UpdateActionType actionType,
		long? id = null)
	{
		if (updateActionData is null)
			throw new ArgumentNullException(nameof(updateActionData));

		// This check ignores ActionObject and ActionKind, so an action of any object or kind
		// counts.
		return id is null
			? updateActionData.Any(it => it.ActionType == actionType)
			: updateActionData.Any(it => it.ActionType == actionType && it.Id == id);
	}

	public static bool ContainsActionInstruction(this IEnumerable<UpdateActionData> updateActionData, UpdateActionInstruction actionInstruction)
	{
		if (updateActionData is null)
			throw new ArgumentNullException(nameof(updateActionData));

		return updateActionData.Any(it =>
			it.ActionInstructions is not null
			&& it.ActionInstructions.Contains(actionInstruction));
	}
}
