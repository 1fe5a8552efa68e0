/*
 * Builds a case update in the local database and packages it as a snapshot for later sending.
 * Execute loads the user and the case and throws if either is missing. It writes the entity and
 * update records with one shared timestamp and mapper, then wraps them in an SRUpdate with a fresh
 * ActionId. After processing custom fields and saving update records, it copies the new ids back
 * into Model.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;
using System.Collections.Immutable;
using SR = LordaLin.Imms.Data.Entities.SR;
using SRUpdate = LordaLin.Imms.Client.SRUpdate;

namespace LordaLin.Imms.Actions;

public sealed class CreateCaseUpdateLocalAction(IHasUserSession hasUserSession, IFileManager fileManager) : CaseUpdateLocalAction<SRUpdate, CreateCaseUpdateSnapshot>(hasUserSession, fileManager)
{
	private const string TypeName = nameof(CreateCaseUpdateLocalAction);

	private readonly ILogger logger = Logging.GetLogger<CreateCaseUpdateLocalAction>();

	/// <summary>
	/// Model is dereferenced without a null check, so it must be set before Execute runs.
	/// </summary>
	public CaseUpdateModel Model { get; set; }

	public override async Task<CreateCaseUpdateSnapshot> Execute(DataContext dc, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(dc);

		var totalWatchStartTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
		logger.LogInformation("Executing {TypeName} ...", TypeName);

		var user = await LoadUserAsync(dc, ct)
			?? throw new InvalidOperationException();

		var @case = await LoadCaseAsync(dc, ct)
			?? throw new InvalidOperationException();

		// One timestamp is shared by the entity and the update records so that they match.
		var date = DateTime.Now;
		// The notified persons are materialized before the local updates run.
		var notifiedPersons = @case.GetNotified().ToList();

		var caseUpdate = new Data.Entities.SRUpdate();
		var mapper = new DataMapper();
		var entity = await UpdateLocalEntityAsync(dc, @case, caseUpdate, Model, user, mapper, date, ct);
		var entityUpdate = await UpdateLocalEntityUpdateAsync(dc, @case, caseUpdate, Model, user, mapper, date, notifiedPersons, ct);

		var caseUpdateAction = new SRUpdate
		{
			ActionId = Guid.NewGuid().ToString(),
			SkipDependencies = true,
			Entity = entity,
			EntityUpdate = entityUpdate
		};

		await ProcessCustomFieldsAsync(dc, @case, caseUpdateAction, ct);
		await SaveUpdateRecordsAsync(dc, ct);

		// Set new ids to collections
		Model.UpdateResourceUsageIds(caseUpdate);
		Model.UpdateActivityIds(caseUpdate);

		// Action and UpdateTemplate are the same object here, so an id assigned through one is
		// visible through the other.
		var snapshot = new CreateCaseUpdateSnapshot
		{
			Action = caseUpdateAction,
			Updates = UpdateRecords.Values.ToHashSet(),
			UpdateTemplate = caseUpdateAction,
		};

		logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

		return snapshot;
	}
}
