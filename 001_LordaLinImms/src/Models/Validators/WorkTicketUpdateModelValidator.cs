/*
 * Validates a work ticket update on top of the base update validator. The reported time must lie
 * in the past. The scheduled date must not precede the case's reported date. When backdating is
 * enabled on an existing ticket, an async rule checks the effective time against the database.
 * That rule writes its own message into EffectiveTimeError, and the validator then uses it as the
 * failure text.
 */
using FluentValidation;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;

namespace LordaLin.Imms.Models.Validators;

public sealed class WorkTicketUpdateModelValidator : BaseUpdateModelValidator<WorkTicketUpdateModel>
{
    public WorkTicketUpdateModelValidator(DbContext dc) : base(dc)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // Compares against DateTime.Now, which is local time. The failure is reported under
        // ReportedDate, and the label switches between created and reported time depending on
        // IsCreate.
        RuleFor(model => model.ReportedDateInTimeZone)
            .Must(reportedDate => reportedDate < DateTime.Now)
            .OverridePropertyName(nameof(WorkTicketUpdateModel.ReportedDate))
            .WithName(model => model.IsCreate ? AppResources.TimeCreated : AppResources.TimeReported)
            .WithMessage(AppResources.PropertyNameDashCannotBeInTheFuture);

        When(model => model.ScheduledDate.HasValue && model.CaseReportedDate.HasValue, () =>
        {
            // Equal dates pass. The rule only runs when both dates have values.
            RuleFor(model => model.ScheduledDate)
                .Must((model, scheduledDate) => scheduledDate.HasValue && model.CaseReportedDate.HasValue && scheduledDate.Value >= model.CaseReportedDate.Value)
                .WithMessage(AppResources.PropertyNameDashShouldBeAfterCaseReportedOnDate);
        });

        // Skipped on create, because the ticket has no stored updates or creation time to compare
        // with yet.
        When(model => model.IsBackdatingEnabled && model.EffectiveTime.HasValue && !model.IsCreate, () =>
        {
            RuleFor(model => model)
                .MustAsync(async (model, ct) =>
                {
                    // The When guard already ensures EffectiveTime has a value. A missing
                    // EntityDetails or Id surfaces as an exception, not as a validation failure.
                    var effectiveTime = model.EffectiveTime ?? throw new InvalidOperationException(nameof(model.EffectiveTime));
                    var workTicketId = model.EntityDetails?.Id ?? throw new InvalidOperationException(nameof(model.EntityDetails.Id));
                    // The checks run in order: the last update, then creation, then the future.
                    // The first one that fails sets the message and stops. For example, with the
                    // last update at 10:00 and an effective time of 09:30, the message ends with
                    // that 10:00 time in MM/dd/yy HH:mm form.
                    var lastWorkTicketUpdateEffectiveTime = await WorkTicketQueries.GetLastWorkTicketUpdateEffectiveTimeAsync(dc, workTicketId, ct);

                    if (lastWorkTicketUpdateEffectiveTime is not null && effectiveTime < lastWorkTicketUpdateEffectiveTime)
                    {
                        var formattedDateTime = ((DateTime)lastWorkTicketUpdateEffectiveTime).ToString("MM/dd/yy HH:mm");

                        model.EffectiveTimeError = $"{AppResources.EffectiveTimeAfterLastUpdateEffectiveTime} ({formattedDateTime})";

                        return false;
                    }

                    // A ticket with no row for this Id throws here, and this is not reported as a
                    // validation failure.
                    var created = await GetWorkTicketCreatedAsync(dc, workTicketId, ct) ?? throw new InvalidOperationException("created");

                    if (effectiveTime < created)
                    {
                        model.EffectiveTimeError = AppResources.EffectiveTimeAfterWorkTicketCreatedTime;

                        return false;
                    }

                    if (DateTime.Now < effectiveTime)
                    {
                        model.EffectiveTimeError = AppResources.EffectiveTimeCannotBeInTheFuture;

                        return false;
                    }

                    return true;
                })
                .OverridePropertyName(nameof(WorkTicketUpdateModel.EffectiveTime))
                .WithName(AppResources.EffectiveTime)
                .WithMessage(model => model.EffectiveTimeError);
        });
    }

    private static Task<DateTime?> GetWorkTicketCreatedAsync(DbContext dc, long id, CancellationToken ct)
    {
        // Returns null when no row has this Id.
        return dc.Set<WT>().Where(it => it.Id == id).Select(it => it.Created).FirstOrDefaultAsync(ct);
    }
}
