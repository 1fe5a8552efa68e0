/*
 * Fills progress counts on status and symptom models that the caller supplies, using the case pins
 * of a drawing. Set CaseStatuses, CaseSymptoms and DrawingModel before calling Execute, because it
 * writes its results into those existing objects and returns nothing. Status counts come from the
 * pins in memory. Symptom counts come from one grouped query over the SRSymptom rows whose ids are
 * tagged on the pins.
 */
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions;

public class GetCaseFilterAdditionalDetailsModelAction
	: IDataAction
{
	private const string TypeName = nameof(GetCaseFilterAdditionalDetailsModelAction);

	private readonly ILogger logger
		= Logging.GetLogger<GetCaseFilterAdditionalDetailsModelAction>();

	public IReadOnlyCollection<CaseFilterListModel.CaseStatusModel>
		CaseStatuses
	{ get; set; } = [];

	public IReadOnlyCollection<CaseFilterListModel.CaseSymptomModel>
		CaseSymptoms
	{ get; set; } = [];

	public DrawingModel?
		DrawingModel
	{ get; set; }

	public async Task Execute(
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

		// With no drawing or no pin list, this returns before any model is touched. Each status
		// and symptom then keeps its earlier IsDataCalculationComplete value, and the completion
		// log line is never written.
		if (DrawingModel?.DrawingPins is null)
			return;

		var caseDrawingPins = DrawingModel.DrawingPins
			.OfType<CaseDrawingPinModel>()
			.ToList();

		// Every status shares this denominator, and it includes pins with no State. For example,
		// 10 case pins with 4 in state 7 give status 7 a count of 4 of 10.
		var totalCasePinCount = caseDrawingPins.Count;

		var stateIdCountMap
			= new Dictionary<long, int>();

		foreach (var drawingPin in caseDrawingPins)
		{
			if (drawingPin.State is null)
				continue;

			// GetValueOrDefault returns 0 for an id not seen yet, so the first pin in a state
			// stores 1.
			stateIdCountMap[drawingPin.State.Id]
				= stateIdCountMap.GetValueOrDefault(drawingPin.State.Id) + 1;
		}

		foreach (var state in CaseStatuses)
		{
			state.TotalItemsCount = totalCasePinCount;
			state.CompletedItemsCount = stateIdCountMap.GetValueOrDefault(state.Id);
			state.IsDataCalculationComplete = true;
		}

		//  calculate symptom count based on the symptom tagged in SR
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

		// The HashSet keeps an SR symptom id only once even when several pins carry it, so each
		// row is counted once. The query is skipped when no ids were found.
		var srSymptomIdCountMap
			= srSymptomIds.Count > 0
				? await GetSymptomCountDictionary(
					dc,
					srSymptomIds,
					ct
				)
				: new Dictionary<long, int>();

		// The total is the number of matched rows that have a SymptomId. For example, rows mapping
		// to symptoms 1, 1 and 2 give {1:2, 2:1} and a total of 3.
		var totalSymptomCount
			= srSymptomIdCountMap.Count > 0
				? srSymptomIdCountMap.Values.Sum(it => it)
				: 0;

		foreach (var symptom in CaseSymptoms)
		{
			symptom.TotalItemsCount = totalSymptomCount;
			symptom.CompletedItemsCount = srSymptomIdCountMap.GetOrDefault(
				symptom.Id,
				_ => 0
			);

			symptom.IsDataCalculationComplete = true;
		}

		logger.LogInformation(
			"{TypeName} completed. Elapsed: {Elapsed}",
			TypeName,
			StopwatchUtils.GetElapsedTime(totalStartTimestamp)
		);
	}

	/// <summary>
	/// Rows with a null SymptomId are filtered out before grouping. A symptom with no matching rows
	/// is absent from the dictionary, so the caller supplies 0 for it.
	/// </summary>
	private static Task<Dictionary<long, int>> GetSymptomCountDictionary(
		DbContext dc,
		IEnumerable<long> srSymptomIds,

		CancellationToken
			ct
	)
	{
		return dc.Set<SRSymptom>()
			.Where(
				(it) =>
					srSymptomIds.Contains(it.Id)
					&& it.SymptomId.HasValue
			)
			.GroupBy(
				(it) =>
					it.SymptomId!.Value
			)
			.Select(
				(it) =>
					new
					{
						it.Key,
						Count = it.Count(),
					}
			)
			.ToDictionaryAsync(
				it => it.Key,
				it => it.Count,
				ct
			);
	}
}
