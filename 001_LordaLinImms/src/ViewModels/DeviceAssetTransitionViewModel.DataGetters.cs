/*
 * Loads the data behind the asset transition view model by running queries through
 * dataActionExecutor. It reads condition codes sorted by name, and a single asset with its state,
 * its machine transitions and its contracts. It also finds the transitions the user may run from
 * the asset's current state, and builds a pruned custom fields model. GetTransitionsAsync calls
 * the static GetAssetAsync with the same data context, so the user, the asset and the transitions
 * all come from one executor run.
 */
using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.ViewModels;

public sealed partial class DeviceAssetTransitionViewModel : FormViewModel<DeviceAssetTransitionViewModel.Parameter>
{
	/// <summary>
	/// Loads every AssetConditionCode ordered by Name, for the condition code picker.
	/// </summary>
	private Task<List<AssetConditionCode>?> GetConditionCodesAsync(CancellationToken ct)
	{
		return dataActionExecutor.Run(
			(dc, ct2) => dc.Set<AssetConditionCode>()
			.OrderBy(it => it.Name).ToListAsync(ct2),
			ct
		);
	}

	private Task<Asset?> GetAssetAsync(long assetId, CancellationToken ct)
	{
		return dataActionExecutor.Run(
			(dc, ct2) => GetAssetAsync(dc, assetId, ct2),
			ct
		);
	}

	/// <summary>
	/// Returns the transitions that start at the asset's current state, are neither disabled nor
	/// undo, and optionally end at targetState. They are ordered by target Order and then kept only
	/// if the user may run them under the asset's active contracts. Throws if the user or the asset
	/// cannot be found.
	/// </summary>
	private async Task<List<AssetMachineTransition>> GetTransitionsAsync(long assetId, AssetState? targetState, CancellationToken ct)
	{
		return await dataActionExecutor.Run(
			async (dc, ct2) =>
			{
				var user = await dc.GetUserAsync(hasUserSession, ct2)
						?? throw new InvalidOperationException("user");

				var asset = await GetAssetAsync(dc, assetId, ct2) ?? throw new InvalidOperationException("asset");

				if (asset.State is null)
				{
					return [];
				}

				var currentState = asset.State;
				// Any null link in the Model, Type, Category, Machine chain means there is no
				// machine, so there are no transitions.
				var machine = asset.Model?.Type?.Category?.Machine;

				if (machine is null)
				{
					return [];
				}

				var transitions = machine.Transitions.Where(it => it is AssetMachineTransition assetMachineTransition &&
						it.Source is not null && it.Source.Id == currentState.Id &&
						!it.Disabled && !it.Undo &&
						(targetState is null || it.Target is not null && it.Target.Id == targetState.Id))
					.OrderBy(it => it.Target!.Order ?? int.MaxValue)
					.Cast<AssetMachineTransition>()
					.ToList();

				var activeContractIds = asset.GetActiveContractIds();

				return transitions.Where(it => user.CanTransitAsset(it, activeContractIds)).ToList();
			},
			ct
		);
	}

	/// <summary>
	/// Eager-loads everything GetTransitionsAsync reads. The transitions path is repeated for each
	/// ThenInclude so that Source, Target and Permission are all loaded.
	/// </summary>
	private static Task<Asset?> GetAssetAsync(DbContext dc, long assetId, CancellationToken ct)
	{
		return dc.Set<Asset>()
				.Include(it => it.State)
				.Include(it => it.Model.Type.Category.Machine.Transitions).ThenInclude(it => it.Source)
				.Include(it => it.Model.Type.Category.Machine.Transitions).ThenInclude(it => it.Target)
				.Include(it => it.Model.Type.Category.Machine.Transitions).ThenInclude(it => it.Permission)
				.Include(it => it.Contracts)
				.ThenInclude(it => it.Contract)
				.FirstOrDefaultAsync(it => it.Id == assetId, ct);
	}

	private async Task<EntityCustomFieldsModel> GetCustomFieldsModelAsync(
		DataContext dc,
		Asset? asset,
		MachineTransition? transition,
		CancellationToken ct
	)
	{
		// The asset must be non-null because its Id is read here; the action's raw field model is
		// filtered below.
		var action = new GetEntityCustomFieldsAction<AssetCustomFieldsEntity>
		{
			Entity = new AssetCustomFieldsEntity(asset!.Id),
			UserSyncId = hasUserSession.UserSession.UserId,
			Transition = transition,
			FileManager = fileManager,
		};

		var customFieldsModel = await action.Execute(dc, ct);
		var contractIds = asset.Contracts.Select(it => it.ContractId);

		var groups = new HashSet<CustomFieldGroup>();
		var newGroupTypeMap = new Dictionary<CustomFieldGroup, ICollection<CustomField>>();
		var hasRestrictedFields = false;

		foreach (var group in customFieldsModel.Groups)
		{
			if (customFieldsModel.GroupTypeMap.TryGetValue(group, out var customFields))
			{
				// A field is kept when its attribute is an AssetAttribute, viewing is not
				// forbidden, and the attribute has no contracts or shares one with the asset. For
				// example, attribute contracts {3, 7} against asset {7} keep it, while {3} against
				// {5} drop it.
				var availableCustomFields = customFields
					.Where(customField => customField.TypeAttributeModel.Attribute is AssetAttribute assetAttribute &&
						!customField.IsViewingForbidden && (!assetAttribute.Contracts.Any() || assetAttribute.Contracts
							.Select(it => it.Contract.Id)
							.Intersect(contractIds)
							.Any()))
						.ToList();

				if (availableCustomFields.Any())
				{
					// Once a restricted required field is found, the flag stays true for all later
					// groups.
					if (!hasRestrictedFields)
					{
						hasRestrictedFields = availableCustomFields.Any(it => it.IsRestrictedEmptyRequired);
					}

					// A group whose fields were all filtered out goes into neither Groups nor
					// GroupTypeMap.
					groups.Add(group);
					newGroupTypeMap[group] = availableCustomFields;
				}
			}
		}

		return new EntityCustomFieldsModel
		{
			EntityDetails = customFieldsModel.EntityDetails,
			TransitionName = customFieldsModel.TransitionName,
			Groups = groups,
			GroupTypeMap = newGroupTypeMap,
			HasRestrictedFields = hasRestrictedFields,
		};
	}
}
