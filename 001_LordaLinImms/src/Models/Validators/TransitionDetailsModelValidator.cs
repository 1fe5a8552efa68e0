/*
 * Validates a state transition. A reason and an expected release date are required only when their
 * flags ask for them. Any release date that is given must not be earlier than the current local
 * time.
 */
using System;
using FluentValidation;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models.Validators
{
    /// <summary>
    /// Validator for the <see cref="TransitionDetailsModel"/> class.
    /// </summary>
    public sealed class TransitionDetailsModelValidator : AbstractValidator<TransitionDetailsModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TransitionDetailsModelValidator"/> class.
        /// </summary>
        public TransitionDetailsModelValidator()
        {
            When(model => model.IsStateReasonRequired, () =>
            {
                RuleFor(model => model.StateReason)
                    .NotNull()
                    .WithName(AppResources.Reason)
                    .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
                return;
            });
            // When the date is required but missing, only this group fails, because the next group
            // skips null dates.
            When(model => model.IsExpectedReleaseDateRequired, () =>
            {
                RuleFor(model => model.ExpectedReleaseDate)
                    .NotNull()
                    .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
                return;
            });
            // A supplied date is checked even when it is not required.
            When(model => model.ExpectedReleaseDate.HasValue, () =>
            {
                // The full date and time is compared with the current time, so today at 00:00
                // fails when validated at 10:00.
                RuleFor(model => model.ExpectedReleaseDate)
                    .Must(expectedReleaseDate => expectedReleaseDate >= DateTime.Now)
                    .WithMessage(AppResources.PropertyNameDashCannotBeInThePast);
                return;
            });
            return;
        }
    }
}
