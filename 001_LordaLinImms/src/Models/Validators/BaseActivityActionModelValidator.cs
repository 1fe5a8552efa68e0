/*
 * Validates activity action models with FluentValidation, covering required fields, a positive
 * duration, mileage for travel categories, nested billable labor items, and the order of the start
 * and end dates. Rules that need the database use the DbContext passed to the constructor, which
 * their async lambdas capture and query when validation runs. One pair of rules checks that the
 * UTC start is not before the reported-on or created date of the related record. Another searches
 * for other activities of the same assignees whose time range overlaps and turns every hit into a
 * multi-line error. All rules are registered once, in the constructor, and derived validators fix
 * the concrete model type.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Models.Validators;

public abstract class BaseActivityActionModelValidator<TModel> : AbstractValidator<TModel>
    where TModel : BaseActivityActionModel
{
    /// <summary>
    /// Backing field for Logger, created on first access so that the logger is keyed to the
    /// concrete derived type returned by GetType().
    /// </summary>
    private ILogger logger;
    private ILogger Logger => LazyInitializer.EnsureInitialized(ref logger, () => Logging.GetLogger(GetType()));

    protected BaseActivityActionModelValidator(DbContext dc)
    {
        // The async rules below capture dc and use it only later, when validation runs, so a null
        // context has to be rejected here.
        ArgumentNullException.ThrowIfNull(dc);

        RuleFor(model => model.Contract)
            .NotNull()
            .WithMessage(AppResources.PropertyNameDashValueIsNotSet);

        RuleFor(model => model.Category)
            .NotNull()
            .WithName(AppResources.Category)
            .WithMessage(AppResources.PropertyNameDashValueIsNotSet);

        RuleFor(model => model.StartDate)
            .NotNull()
            .WithName(AppResources.StartDate)
            .WithMessage(AppResources.PropertyNameDashValueIsNotSet);

        RuleFor(model => model.Duration)
            .NotNull()
            .WithName(AppResources.TimeSpent)
            .WithMessage(AppResources.PropertyNameDashValueIsNotSet);

        // The null case is reported by the rule above; this one rejects a zero or negative span,
        // so TimeSpan.Zero fails.
        RuleFor(model => model.Duration)
            .GreaterThan(TimeSpan.Zero)
            .WithName(AppResources.TimeSpent)
            .WithMessage(AppResources.PropertyNameDashValueMustBeGreaterThanZero);

        RuleFor(model => model.EndDate)
            .NotNull()
            .WithName(AppResources.EndDate)
            .WithMessage(AppResources.PropertyNameDashValueIsNotSet);

        // The property pattern is false when Category is null, so mileage is only required once a
        // category of type Travel is chosen.
        When(
            model => model.Category is { Type: ActivityCategoryType.Travel },
            () =>
            {
                RuleFor(model => model.Mileage)
                    .NotNull()
                    .WithMessage(AppResources.PropertyNameDashValueIsNotSet);

                RuleFor(model => model.Mileage)
                    .GreaterThan(0)
                    .WithMessage(AppResources.PropertyNameDashValueMustBeGreaterThanZero);
            }
        );

        // Labor items are checked only for billable models with at least one item, and each item's
        // Model is passed to a new BillableLaborModelValidator.
        When(model => model.IsBillable && model.UserBillableLaborModels.Count > 0, () =>
        {
            RuleForEach(m => m.UserBillableLaborModels.Items).ChildRules(labor =>
            {
                labor.RuleFor(x => x.Model).SetValidator(new BillableLaborModelValidator());
            });
        });


        When(model => model.StartDate.HasValue && model.Duration.HasValue, () =>
        {
            // Start plus duration is the implied end, hence the EndDate name: for a start at 09:00
            // with two hours spent, validating at 10:30 fails because 11:00 is later than the
            // local time now.
            RuleFor(model => model.StartDate)
                .Must((model, startDate) =>
                    startDate.HasValue &&
                    model.Duration.HasValue &&
                    startDate.Value.Add(model.Duration.Value) < DateTime.Now)
                .WithName(AppResources.EndDate)
                .WithMessage(AppResources.PropertyNameDashCannotBeInTheFuture);
        });

        When(model => model.EndDate.HasValue, () =>
        {
            // The comparison is strict, so an end equal to the start fails, and a missing start
            // also fails here on top of the StartDate NotNull rule.
            RuleFor(model => model.EndDate)
                .Must((model, endDate) =>
                    endDate.HasValue &&
                    model.StartDate.HasValue &&
                    endDate.Value > model.StartDate.Value)
                .WithMessage($"{{PropertyName}} {string.Format(AppResources.DashShouldBeAfter, AppResources.StartDate)}");
        });

        When(model =>
            model.RelatedObjectType == ActivityRelatedObjectType.ServiceRequest && model.StartDate.HasValue, () =>
            {
                // The rule targets the whole model because it needs the related id and the UTC
                // start together, while OverridePropertyName files its failure under StartDate.
                RuleFor(model => model)
                    .MustAsync(async (model, ct) =>
                    {
                        var relatedObjectId = model.GetRelatedObjectId();
                        // The guard only checks the related object type, so a model of that type
                        // with no id makes validation throw instead of reporting a failure.
                        if (!relatedObjectId.HasValue)
                        {
                            throw new InvalidOperationException(nameof(relatedObjectId));
                        }

                        var c = await dc.Set<SR>()
                            .Where(it => it.Id == relatedObjectId.Value)
                            .Select(it => new
                            {
                                it.Created,
                                it.ReportedOn
                            })
                            .FirstOrDefaultAsync(ct);

                        if (c == null)
                        {
                            Logger.LogWarning("Activity action model validation failed: related case not found for ID {RelatedObjectId}",
                                relatedObjectId.Value);
                            return false;
                        }

                        // ReportedOn takes precedence and Created is the fallback; when both are
                        // null the rule fails.
                        var reportedDate = c.ReportedOn ?? c.Created;
                        if (!reportedDate.HasValue)
                        {
                            return false;
                        }

                        var utcStartDate = model.GetUtcStartDate();

                        // There's no "end" time in the UI, so checking startDate is sufficient
                        return utcStartDate.HasValue && utcStartDate.Value >= reportedDate.Value;
                    })
                    .OverridePropertyName("StartDate")
                    .WithName(AppResources.StartDate)
                    .WithMessage(AppResources.PropertyNameDashValueIsSetBeforeCaseReportedOnDate);
            });

        When(model =>
            model.RelatedObjectType == ActivityRelatedObjectType.WorkTicket && model.StartDate.HasValue, () =>
            {
                RuleFor(model => model)
                    .MustAsync(async (model, ct) =>
                    {
                        var relatedObjectId = model.GetRelatedObjectId();
                        if (!relatedObjectId.HasValue)
                        {
                            throw new InvalidOperationException(nameof(relatedObjectId));
                        }

                        // Rows without an Sr are filtered out, so a ticket that has none gives a
                        // null result and is logged as not found. The reported date is read from
                        // the Sr record.
                        var w = await dc.Set<WT>()
                            .Include(it => it.Sr)
                            .Where(it => it.Id == relatedObjectId.Value && it.Sr != null)
                            .Select(it => new
                            {
                                SrCreated = it.Sr!.Created,
                                SrReportedOn = it.Sr!.ReportedOn
                            })
                            .FirstOrDefaultAsync(ct);

                        if (w == null)
                        {
                            Logger.LogWarning("Activity action model validation failed: related work ticket not found for ID {RelatedObjectId}",
                                relatedObjectId.Value);
                            return false;
                        }

                        var reportedDate = w.SrReportedOn ?? w.SrCreated;
                        if (!reportedDate.HasValue)
                        {
                            return false;
                        }

                        var utcStartDate = model.GetUtcStartDate();

                        // There's no "end" time in the UI, so checking startDate is sufficient
                        return utcStartDate.HasValue && utcStartDate.Value >= reportedDate.Value;
                    })
                    .OverridePropertyName("StartDate")
                    .WithName(AppResources.StartDate)
                    .WithMessage(AppResources.PropertyNameDashValueIsSetBeforeCaseReportedOnDate);
            });

        // The overlap search needs both ends of the range and at least one assignee; the MustAsync
        // overload with the context lets the rule pass a computed message.
        When(model =>
                model.StartDate.HasValue &&
                model.EndDate.HasValue &&
                model.GetAssigneeIdsList().Count > 0, () =>
            {
                RuleFor(model => model)
                    .MustAsync(async (model, _, context, ct) =>
                    {
                        // The When guard ensures both dates have values, so the throw expressions
                        // only unwrap the nullable types.
                        var errorText = await GetOverlappingActivitiesMessageAsync(dc, 
                            startDate: model.StartDate ?? throw new InvalidOperationException(nameof(model.StartDate)),
                            endDate: model.EndDate ?? throw new InvalidOperationException(nameof(model.EndDate)), 
                            assigneeIds: model.GetAssigneeIdsList(), 
                            activityId: model.Id, 
                            ct);

                        // A null or blank result means that no overlap was found.
                        if (string.IsNullOrWhiteSpace(errorText))
                        {
                            return true;
                        }

                        // Supplies the value for the {errorText} placeholder used in WithMessage
                        // below; the failure is filed under ActivityOverlap, not under a model
                        // property.
                        context.MessageFormatter.AppendArgument("errorText", errorText);
                        return false;
                    })
                    .OverridePropertyName("ActivityOverlap")
                    .WithMessage("{errorText}");
            }
        );

        // NotEmpty rejects null, empty and whitespace-only descriptions, but only when the model
        // says that one is required.
        When(model => model.IsDescriptionRequired, () =>
        {
            RuleFor(model => model.Description)
                .NotEmpty()
                .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
        });
    }

    /// <summary>
    /// Writes one information entry per existing activity, skipping any entry without both dates,
    /// with times formatted to the millisecond so that close boundaries can be told apart.
    /// </summary>
    protected void LogOverlappingActivities(DateTime startDate, DateTime endDate, IEnumerable<(DateTime? StartDate, DateTime? EndDate)> activityDates)
    {
        var overlapStartStr = startDate.ToString("MM/dd/yyyy HH:mm:ss.fff");
        var overlapEndStr = endDate.ToString("MM/dd/yyyy HH:mm:ss.fff");
        
        foreach (var activityDate in activityDates)
        {
            if (!activityDate.StartDate.HasValue || !activityDate.EndDate.HasValue) continue;
            var startStr = activityDate.StartDate.Value.ToString("MM/dd/yyyy HH:mm:ss.fff");
            var endStr = activityDate.EndDate.Value.ToString("MM/dd/yyyy HH:mm:ss.fff");
            Logger.LogInformation(
                "Chosen activity dates [Start: {Start}, End: {End}] overlaps with existing activity [Start: {ActivityStart}, End: {ActivityEnd}]",
                overlapStartStr, overlapEndStr, startStr, endStr);
        }
    }
    
    /// <summary>
    /// Two ranges overlap when the existing start is before the new end and the existing end is
    /// after the new start. With a new range of 09:00 to 10:00, an existing one from 10:00 to 11:00
    /// only touches it and is not returned. Disabled rows, rows without an assignee, and the
    /// activity with the same id are excluded, so an activity being edited never conflicts with its
    /// own stored row.
    /// </summary>
    private async Task<string> GetOverlappingActivitiesMessageAsync(DbContext dc, DateTime startDate, DateTime endDate, List<long> assigneeIds, long activityId, CancellationToken ct)
    {
        var overlapping = await dc.Set<Activity>()
            .Where(it => !it.Disabled &&
                         it.Id != activityId &&
                         it.AssigneeId.HasValue && assigneeIds.Contains(it.AssigneeId.Value) &&
                         it.StartDate < endDate &&
                         it.EndDate > startDate)
            .Select(it => new
            {
                it.StartDate,
                it.EndDate,
                TaskName = it.Task != null ? it.Task.Name : null,
                WtNumber = it.Wt != null ? it.Wt.Number : null,
                SrNumber = it.Sr != null ? it.Sr.Number : null,
            })
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync(ct);

        // Returns null when nothing overlaps, which the calling rule treats as a pass.
        if (overlapping.Count == 0)
        {
            return null;
        }
        
        LogOverlappingActivities(startDate, endDate, 
            overlapping.Select(it => (it.StartDate, it.EndDate)));

        // Each overlap is labelled by its task name, then by its WT number, then by its SR number,
        // and falls back to the miscellaneous message when none of these is set.
        var lines = overlapping.Select(record =>
        {
            var aStart = record.StartDate?.ToString("MM/dd/yy HH:mm") ??
                         throw new InvalidOperationException(nameof(record.StartDate));
            var aEnd = record.EndDate?.ToString("MM/dd/yy HH:mm") ??
                       throw new InvalidOperationException(nameof(record.EndDate));
            if (!string.IsNullOrWhiteSpace(record.TaskName))
                return string.Format(AppResources.ActivityOverlapsWithActivityOnXBetweenYAndZ,
                    AppResources.Task, record.TaskName, aStart, aEnd);
            if (!string.IsNullOrWhiteSpace(record.WtNumber))
                return string.Format(AppResources.ActivityOverlapsWithActivityOnXBetweenYAndZ,
                    AppResources.WorkTicketPound, record.WtNumber, aStart, aEnd);
            if (!string.IsNullOrWhiteSpace(record.SrNumber))
                return string.Format(AppResources.ActivityOverlapsWithActivityOnXBetweenYAndZ,
                    AppResources.CasePound, record.SrNumber, aStart, aEnd);
            return string.Format(AppResources.ActivityOverlapsWithMiscellaneousActivityBetweenYAndZ,
                aStart, aEnd);
        }).ToList();

        // One line per overlapping activity, in the order the query returned them.
        return string.Join("\n", lines);
    }
}
