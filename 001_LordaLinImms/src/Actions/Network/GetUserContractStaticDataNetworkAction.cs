/*
 * Imports user and contract static data. Users whose permissions link to too many contracts are
 * split into smaller copies, so each import batch stays under a link limit. CreateImportPlan
 * shards the users with SplitUserForBatching and packs the results into batches. ProcessEntities
 * then imports all contracts once, then each user batch in order, clearing the user permission
 * tables only once, before the first batch.
 */
using System.Diagnostics;

using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Actions.Network;

public sealed class GetUserContractStaticDataNetworkAction : AbstractStaticDataNetworkAction
{
	private const string TypeName = nameof(GetUserContractStaticDataNetworkAction);
	/// <summary>
	/// Upper bound on permission-contract links, both per user import batch and per user copy made
	/// by splitting.
	/// </summary>
	private const int MaxPermissionContractLinksPerBatch = 1000;

	protected override ImmutableArray<string> Entities()
		=> [LordaLin.Imms.Client.MetadataEntities.User, LordaLin.Imms.Client.MetadataEntities.Contract];

	/// <summary>
	/// Packs users greedily in order. Each user weighs its link total, with a floor of 1, and a
	/// batch closes when the next user would push it past the limit. Example with limit 1000 and
	/// users of 600, 300 and 200 links: 600+300=900 fits, 900+200=1100 does not, so the batches are
	/// [600, 300] and [200]. A missing User or Contract key yields an empty list.
	/// </summary>
	internal static UserContractStaticDataImportPlan CreateImportPlan(
		IDictionary<string, IList<IModelId>> entities,
		int maxPermissionContractLinksPerBatch = MaxPermissionContractLinksPerBatch)
	{
		ArgumentNullException.ThrowIfNull(entities);
		ArgumentOutOfRangeException.ThrowIfNegativeOrZero(maxPermissionContractLinksPerBatch);

		var contracts = entities.TryGetValue(LordaLin.Imms.Client.MetadataEntities.Contract, out var contractEntities)
			? contractEntities.ToArray()
			: [];
		var users = entities.TryGetValue(LordaLin.Imms.Client.MetadataEntities.User, out var userEntities)
			? userEntities.ToArray()
			: [];
		var batches = new List<IReadOnlyList<IModelId>>();
		var currentBatch = new List<IModelId>();
		var currentBatchLinks = 0;

		foreach (var model in users.SelectMany(user => SplitUserForBatching(user, maxPermissionContractLinksPerBatch)))
		{
			var permissionContractLinks = CountPermissionContractLinks(model);
			var linkWeight = Math.Max(1, permissionContractLinks);

			// An empty batch always takes the next user. Split copies carry at most the limit, so
			// no batch exceeds it.
			if (currentBatch.Count > 0 && currentBatchLinks + linkWeight > maxPermissionContractLinksPerBatch)
			{
				batches.Add(currentBatch.ToArray());
				currentBatch.Clear();
				currentBatchLinks = 0;
			}

			currentBatch.Add(model);
			currentBatchLinks += linkWeight;
		}

		if (currentBatch.Count > 0)
		{
			batches.Add(currentBatch.ToArray());
		}

		return new UserContractStaticDataImportPlan(contracts, batches);
	}

	protected override async Task ProcessEntities(DataContext dc, IDictionary<string, IList<IModelId>> entities, CancellationToken ct = default)
	{
		Logger.LogInformation("Building user-contract static data imports ...");
		var stopwatch = Stopwatch.StartNew();
		var plan = CreateImportPlan(entities);

		// Contracts go in first, as one import shared by all user batches.
		if (plan.Contracts.Count > 0)
		{
			Logger.LogInformation("Building user-contract static data shared contract import ...");
			await DataImport.NewDataModelImport(dc)
				.AddRange(plan.Contracts, ct)
				.Build(ct)
				.RunImport(dc, ct);
		}

		var runBeforeImportAdded = false;

		for (var i = 0; i < plan.UserBatches.Count; i++)
		{
			var batch = plan.UserBatches[i];

			if (batch.Count is 0)
			{
				continue;
			}

			// The full contracts are already imported above, so the copies nested in this batch's
			// permissions are flagged ReferenceOnly before the batch is imported.
			if (plan.Contracts.Count > 0)
			{
				MarkNestedPermissionContractsReferenceOnly(batch);
			}

			Logger.LogInformation(
				"Building user-contract static data user import batch {BatchNumber:N0}/{BatchCount:N0} with {Count:N0} users ...",
				i + 1,
				plan.UserBatches.Count,
				batch.Count);
			var builder = DataImport.NewDataModelImport(dc)
				.AddRange(batch, ct);

			// The delete step is attached to the first batch only. It clears all UserPermission
			// and UserPermissionContract rows, so running it on later batches would wipe what
			// earlier batches wrote.
			if (!runBeforeImportAdded)
			{
				builder = builder.RunBeforeImport(RunBeforeImport);
				runBeforeImportAdded = true;
			}

			await builder
				.Build(ct)
				.RunImport(dc, ct);
		}

		// When no user batch ran, the tables are still cleared here.
		if (!runBeforeImportAdded)
		{
			await RunBeforeImport(dc, ct);
		}

		Logger.LogInformation("User-contract static data imported. Elapsed: {Elapsed}", stopwatch.Elapsed);
	}

	protected override async Task RunBeforeImport(DataContext dc, CancellationToken ct)
	{
		await dc.Set<UserPermissionContract>()
			.ExecuteDeleteWithBackoffAsync(ct);
		await dc.Set<UserPermission>().ExecuteDeleteWithBackoffAsync(ct);
		Logger.LogInformation("Executing {TypeName} RunBeforeImport removing UserPermissions objects...", TypeName);
	}

	/// <summary>
	/// Non-user models count as 0 links. A user counts the contracts across all its permissions,
	/// and null permission or contract lists count as 0.
	/// </summary>
	private static int CountPermissionContractLinks(IModelId model)
	{
		if (model is not User_MDTO user)
		{
			return 0;
		}

		return user.Permissions?.Sum(permission => permission.Contracts?.Count ?? 0) ?? 0;
	}

	/// <summary>
	/// A user within the limit is yielded unchanged. Otherwise each permission's contracts are cut
	/// into chunks of at most the limit and packed into user copies. Only the first copy keeps the
	/// source ReferenceOnly value; later copies are ReferenceOnly. Example with limit 1000 and
	/// permissions of 700 and 500 contracts: 700+500 exceeds 1000, so the first copy holds 700 and
	/// a second, reference-only copy holds 500.
	/// </summary>
	private static IEnumerable<IModelId> SplitUserForBatching(IModelId model, int maxPermissionContractLinksPerBatch)
	{
		if (model is not User_MDTO user || CountPermissionContractLinks(user) <= maxPermissionContractLinksPerBatch)
		{
			yield return model;
			yield break;
		}

		var currentPermissions = new List<Permission_MDTO>();
		var pendingContracts = 0;
		var emittedShards = 0;

		foreach (var permission in user.Permissions ?? [])
		{
			var contracts = permission.Contracts?.ToArray() ?? [];

			// Permissions with no contracts join the current copy without adding to its count.
			if (contracts.Length is 0)
			{
				currentPermissions.Add(CopyPermission(permission, contracts));
				continue;
			}

			foreach (var contractChunk in contracts.Chunk(maxPermissionContractLinksPerBatch))
			{
				if (pendingContracts > 0 && pendingContracts + contractChunk.Length > maxPermissionContractLinksPerBatch)
				{
					yield return CopyUser(user, currentPermissions, emittedShards++ > 0);
					currentPermissions.Clear();
					pendingContracts = 0;
				}

				currentPermissions.Add(CopyPermission(permission, contractChunk));
				pendingContracts += contractChunk.Length;

				// A copy that reaches the limit exactly is yielded at once.
				if (pendingContracts == maxPermissionContractLinksPerBatch)
				{
					yield return CopyUser(user, currentPermissions, emittedShards++ > 0);
					currentPermissions.Clear();
					pendingContracts = 0;
				}
			}
		}

		if (currentPermissions.Count > 0)
		{
			yield return CopyUser(user, currentPermissions, emittedShards > 0);
		}
	}

	/// <summary>
	/// Fields are assigned straight from the source, so every value except Permissions is shared
	/// with it. ReferenceOnly stays set if the source already had it.
	/// </summary>
	private static User_MDTO CopyUser(User_MDTO source, IEnumerable<Permission_MDTO> permissions, bool referenceOnly)
	{
		return new User_MDTO
		{
			Address = source.Address,
			AddressGeolocation = source.AddressGeolocation,
			AuthenticationProvider = source.AuthenticationProvider,
			ClassCode = source.ClassCode,
			ContactInfo = source.ContactInfo,
			ContactVerifications = source.ContactVerifications,
			Created = source.Created,
			CreatedBy = source.CreatedBy,
			CurrentGeolocation = source.CurrentGeolocation,
			DefaultViewId = source.DefaultViewId,
			Description = source.Description,
			EmailVerifications = source.EmailVerifications,
			FirstName = source.FirstName,
			FullName = source.FullName,
			FullNameOnly = source.FullNameOnly,
			Id = source.Id,
			IdpUserId = source.IdpUserId,
			LastLogin = source.LastLogin,
			LastName = source.LastName,
			LoginAttempts = source.LoginAttempts,
			MiddleName = source.MiddleName,
			MobileSession = source.MobileSession,
			MobileVerifications = source.MobileVerifications,
			Name = source.Name,
			OrganizationStructure = source.OrganizationStructure,
			PasswordModified = source.PasswordModified,
			PasswordResetAttempts = source.PasswordResetAttempts,
			PasswordResetCreated = source.PasswordResetCreated,
			Permissions = permissions.ToArray(),
			PersonType = source.PersonType,
			ReferenceOnly = referenceOnly || source.ReferenceOnly,
			RegistrationNotes = source.RegistrationNotes,
			ReleaseNotesAcknowledged = source.ReleaseNotesAcknowledged,
			RequestedBy = source.RequestedBy,
			Roles = source.Roles,
			RulesAccepted = source.RulesAccepted,
			Salutation = source.Salutation,
			ServiceUser = source.ServiceUser,
			Status = source.Status,
			StatusChanged = source.StatusChanged,
			Suffix = source.Suffix,
			TimeZone = source.TimeZone,
			Updated = source.Updated,
			UpdatedBy = source.UpdatedBy,
			UseEntityTimeZone = source.UseEntityTimeZone,
			Uuid = source.Uuid,
			WebUIType = source.WebUIType,
		};
	}

	/// <summary>
	/// Builds the same kind of copy for a permission, carrying only the given contract subset.
	/// </summary>
	private static Permission_MDTO CopyPermission(Permission_MDTO source, IEnumerable<Contract_DTO> contracts)
	{
		return new Permission_MDTO
		{
			ClassCode = source.ClassCode,
			Contracts = contracts.ToArray(),
			Entity = source.Entity,
			Global = source.Global,
			Id = source.Id,
			Mode = source.Mode,
		};
	}

	/// <summary>
	/// Sets the flag on the contract objects themselves, so anything else holding them sees the
	/// change.
	/// </summary>
	internal static void MarkNestedPermissionContractsReferenceOnly(IEnumerable<IModelId> userBatch)
	{
		foreach (var contract in userBatch
			.OfType<User_MDTO>()
			.SelectMany(user => user.Permissions ?? [])
			.SelectMany(permission => permission.Contracts ?? []))
		{
			contract.ReferenceOnly = true;
		}
	}

	/// <summary>
	/// Output of CreateImportPlan: the contracts for the shared import and the user batches in
	/// import order.
	/// </summary>
	internal sealed record UserContractStaticDataImportPlan(
		IReadOnlyList<IModelId> Contracts,
		IReadOnlyList<IReadOnlyList<IModelId>> UserBatches);
}
