/*
 * Loads one case by the id given to the constructor and flattens it into a
 * CaseAdditionalDetailsModel of display strings and counts. When no case matches, it logs a
 * warning and returns null, and every path logs the elapsed time.
 */
using System.Text;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Represents an action that retrieves additional details for a specific case by its identifier.
/// </summary>
/// <param name="caseId">The unique identifier of the case for which to retrieve the form model.</param>
public class GetCaseAdditionalDetailsModelAction(long caseId) : IDataAction<CaseAdditionalDetailsModel>
{
    private readonly ILogger logger = Logging.GetLogger<GetCaseAdditionalDetailsModelAction>();

    private const string TypeName = nameof(GetCaseAdditionalDetailsModelAction);

    /// <inheritdoc/>
    public async Task<CaseAdditionalDetailsModel?> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        ct.ThrowIfCancellationRequested();

        var totalStartTimestamp = Stopwatch.GetTimestamp();

        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // caseId is captured from the primary constructor, so one instance always looks up the
        // same case.
        var sr = await CaseQueries.GetCaseAsync(dc, caseId, ct);

        if (sr == null)
        {
            logger.LogWarning("{TypeName}: Case with ID {CaseId} not found.", TypeName, caseId);

            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalStartTimestamp));

            return null;
        }

        var notifiedPeople = sr.GetNotified().Select(it => it.FullName).ToArray();

        // The field behavior list combines the case category with its category-state behaviors,
        // passing false for the flag that enables those behaviors on non-problem categories.
        var model = new CaseAdditionalDetailsModel
        {
            FieldBehaviorModel = new SRFieldBehaviorListModel(sr.Category, SRCategoryStateFieldBehaviorQueries.GetSRCategoryStateFieldBehaviors(dc, sr), enableCategoryStateBehaviorsForNonProblemCategories: false),
            Number = sr.Number,
        };

        model.ContractName = sr.Contract?.Name;
        model.ExternalNumber = sr.ExternalNumber;
        model.CompositeJobNumber = sr.JobNumber?.CompositeJobNumber;
        // The report time falls back to the creation time and stays null if both are missing.
        model.ReportedOn = sr.ReportedOn?.ToString(AppConstants.DateTimeFormat12Hour) ?? sr.Created?.ToString(AppConstants.DateTimeFormat12Hour);
        model.ReportedBy = sr.CreatedBy?.FullName ?? AppResources.NotAvailable;
        model.EstimatedCost = sr.EstimatedCost?.ToString(false);
        model.InitialEstimatedCost = sr.InitialEstimatedCost?.ToString(false);
        model.ServiceBudget = sr.Budget?.Name;
        // Notified names are joined with commas, so names "A" and "B" give "A, B" and a count of
        // 2; with nobody notified the text is empty and the count is 0.
        model.Notify = new StringBuilder().AppendJoin(", ", notifiedPeople).ToString();
        model.NotifyCount = notifiedPeople.Length;
        model.CategoryType = sr.Category?.Type;
        model.Description = sr.Description;

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalStartTimestamp));

        return model;
    }
}
