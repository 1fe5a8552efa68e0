/*
 * Supplies custom-field data for an asset form before the asset has any stored field values. The
 * state comes from the constructor's stateId, and type attributes and state behaviors come from
 * the base class helpers keyed by typeId. Entity details carry the NewAsset caption with null ids.
 * The value and not-permitted lists are new and empty, so every attribute starts blank and none is
 * flagged.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;


using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

using Microsoft.EntityFrameworkCore;


namespace LordaLin.Imms.Models;


public sealed class NewAssetCustomFieldsEntity(long typeId, long stateId)
	: AssetBaseCustomFieldsEntity
{
	public override Task<EntityDetailsModel> GetEntityDetailsAsync(
		DataContext dc, CancellationToken ct = default)
	{
		return Task.FromResult(
			new EntityDetailsModel(null, AppResources.NewAsset, CustomFieldEntityType.Asset, null, null));
	}

	/// <summary>
	/// Looks up the AssetState whose Id equals stateId, giving null when no row matches.
	/// </summary>
	public override async Task<EntityState?> GetCurrentStateAsync(
		DataContext dc, CancellationToken ct = default)
	{
		return await dc.Set<AssetState>()
			.Where(it => it.Id == stateId)
			.FirstOrDefaultAsync(ct)!;
	}

	public override Task<ICollection<EavAssociation>> GetTypeAttributesAsync(DataContext dc, CancellationToken ct = default)
	{
		return GetTypeAttributesAsync(dc, typeId, ct);
	}

	public override Task<ICollection<EavStateBehavior>> GetTypeStateBehaviorsAsync(DataContext dc, CancellationToken ct = default)
	{
		return GetTypeStateBehaviorsAsync(dc, typeId, ct);
	}

	/// <summary>
	/// Returns a new empty list on each call, so callers may add to it without affecting later
	/// calls.
	/// </summary>
	public override Task<ICollection<IEavValue>> GetCustomFieldValuesAsync(
		DataContext dc, CancellationToken ct = default)
	{
		return Task.FromResult(
			(ICollection<IEavValue>)new List<IEavValue>());
	}

	public override async Task<ICollection<long>> GetNotPermittedAttributesWithValuesAsync(
		DataContext dc, CancellationToken ct = default)
	{
		return await Task.FromResult(
			(ICollection<long>)new List<long>());
	}
}
