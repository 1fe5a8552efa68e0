/*
 * Builds the status and symptom lists for a case filter from the case pins of a drawing. Execute
 * gathers the distinct state ids of the pins and loads the matching SRState rows in Order
 * sequence. If SelectedStatusId is nonzero, it then narrows the pins to that state before
 * gathering SR symptom ids and loading distinct symptoms sorted by name. The status list therefore
 * always reflects every pin, while the symptoms follow the selected status. Only ids, names and
 * colours are filled here, not counts.
 */
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions;

public class GetCaseFilterListModelAction
	: IDataAction<CaseFilterListModel>
{
	private const string TypeName = nameof(GetCaseFilterListModelAction);

	private readonly ILogger logger
		= Logging.GetLogger<GetCaseFilterListModelAction>();

	public DrawingModel?
		DrawingModel
	{ get; set; }

	public long
		SelectedStatusId
	{ get; set; }

	public async Task<CaseFilterListModel> Execute(
		DataContext dc,

		CancellationToken
			ct = default
	)
	{
		if (dc is null)
			throw new ArgumentNullException(
				nameof(dc)
			);

		var totalStartTimestamp = Stopwatch.GetTimestamp();
		logger.LogInformation("Executing {TypeName} ...", TypeName);

		var model = new CaseFilterListModel
		{
			SelectedStatusId = SelectedStatusId,
		};

		// Without pins, the returned model holds only SelectedStatusId and the initial values of
		// its lists.
		if (DrawingModel?.DrawingPins is null)
			return model;

		var caseDrawingPins = DrawingModel.DrawingPins
			.OfType<CaseDrawingPinModel>()
			.ToList();

		var caseStateIds = caseDrawingPins
			.Where(
				(it) =>
					it.State is not null
			)
			.Select(
				(it) =>
					it.State!.Id
			)
			.ToHashSet();

		// The database query is skipped when no pin has a state.
		model.CaseStatuses =
			caseStateIds.Count > 0
				? await GetCaseStates(
					dc,
					caseStateIds,
					ct
				)
				: [];

		// Zero means no status filter. The filter runs after the statuses are loaded, so every
		// status stays selectable.
		if (SelectedStatusId != 0)
			caseDrawingPins = caseDrawingPins
				.Where(
					(it) =>
						it.State is not null
						&& it.State!.Id == SelectedStatusId
				)
				.ToList();

		var srSymptomIds = caseDrawingPins
			.Where(
				(it) =>
					it.SrSymptomIds is not null
			)
			.SelectMany(
				(it) =>
					it.SrSymptomIds!
			)
			.ToHashSet();

		model.CaseSymptoms =
			srSymptomIds.Count > 0
				? await GetCaseSymptoms(
					dc,
					srSymptomIds,
					ct
				)
				: [];

		logger.LogInformation(
			"{TypeName} completed. Elapsed: {Elapsed}",
			TypeName,
			StopwatchUtils.GetElapsedTime(totalStartTimestamp)
		);

		return model;
	}

	/// <summary>
	/// State ids with no SRState row are dropped without notice. The list follows SRState.Order,
	/// not the order of the pins.
	/// </summary>
	private static Task<List<CaseFilterListModel.CaseStatusModel>> GetCaseStates(
		DbContext dc,
		ICollection<long> stateIds,

		CancellationToken
			ct
	)
	{
		return dc.Set<SRState>()
			.Where(
				(it) =>
					stateIds.Contains(it.Id)
			)
			.OrderBy(
				(it) =>
					it.Order
			)
			.Select(
				(it) =>
					new CaseFilterListModel.CaseStatusModel
					{
						Id = it.Id,
						Name = it.Name,
						StatusColor = it.Color,
					}
			)
			.ToListAsync(
				ct
			);
	}

	/// <summary>
	/// Many SR symptom rows can point to the same Symptom. Distinct merges them before sorting, so
	/// each symptom appears once even when several SRs tag it.
	/// </summary>
	private static Task<List<CaseFilterListModel.CaseSymptomModel>> GetCaseSymptoms(
		DbContext dc,
		IEnumerable<long> srSymptomIds,

		CancellationToken
			ct
	)
	{
		return dc.Set<SRSymptom>()
			.Include(
				(it) =>
					it.Symptom
			)
			.Where(
				(it) =>
					srSymptomIds.Contains(it.Id)
					&& it.Symptom != null
			)
			.Select(
				(it) =>
					it.Symptom
			)
			.Distinct()
			.OrderBy(
				(it) =>
					it.Name
			)
			.Select(
				(it) =>
					new CaseFilterListModel.CaseSymptomModel
					{
						Id = it.Id,
						Name = it.Name,
					}
			)
			.ToListAsync(
				ct
			);
	}
}
