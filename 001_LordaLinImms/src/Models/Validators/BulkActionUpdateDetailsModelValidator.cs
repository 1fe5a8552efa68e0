/*
 * Checks a bulk update of details: each selected state that needs a reason or a release date must
 * have one, and a description is always required. Besides the usual errors, failures are written
 * into the model's per-state error dictionaries.
 */
using System.Linq;
using FluentValidation;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models.Validators;

public sealed class BulkActionUpdateDetailsModelValidator : AbstractValidator<BulkActionUpdateDetailsModel>
{
    public BulkActionUpdateDetailsModelValidator()
    {
        RuleForEach(model => model.States)
            .Must((model, state) =>
            {
                // A state passes if it needs no reason or some reason item has its Id. On failure
                // the message is stored under the state's Id, replacing any earlier entry for that
                // Id.
                var hasReason = !state.RequiresReason || model.StateReasons.Items.Any(it => it.StateId == state.Id);

                if (!hasReason)
                {
                    model.StateReasonErrors[state.Id] = $"{AppResources.Reason} {AppResources.DashValueIsNotSet}";
                }

                return hasReason;
            })
            .WithName(AppResources.Reason)
            .WithMessage(AppResources.PropertyNameDashValueIsNotSet);

        RuleForEach(model => model.States)
            .Must((model, state) =>
            {
                // Same pattern for release dates: an entry is required only when the state asks
                // for one, and a failure is recorded under the state's Id.
                var hasReleaseDate = !state.RequiresReleaseDate ||
                    model.ExpectedReleaseDates.Items.Any(it => it.StateId == state.Id);

                if (!hasReleaseDate)
                {
                    model.ExpectedReleaseDateErrors[state.Id] = $"{AppResources.ExpectedReleaseDate} {AppResources.DashValueIsNotSet}";
                }

                return hasReleaseDate;
            })
            .WithName(AppResources.ExpectedReleaseDate)
            .WithMessage(AppResources.PropertyNameDashValueIsNotSet);

        // Unlike the update form, the description is required here whatever the flags are; null
        // and empty both fail.
        RuleFor(model => model.Description)
            .Must(description => !string.IsNullOrEmpty(description))
            .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
    }
}
