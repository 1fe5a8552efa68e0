/*
 * Validates a task update through independent conditional groups. Effective time, status reason,
 * comments and progress are each checked only when the model's flags or values call for it. The
 * conditions are read at validation time, so the same instance can pass or fail as its flags
 * change.
 */
using System;
using FluentValidation;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models.Validators
{
    /// <summary>
    /// Validator for the <see cref="TaskUpdateModel"/> class.
    /// </summary>
    public sealed class TaskUpdateModelValidator : AbstractValidator<TaskUpdateModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TaskUpdateModelValidator"/> class.
        /// </summary>
        public TaskUpdateModelValidator()
        {
            // A set time is always checked, and an empty one is rejected once backdating is
            // enabled. With neither, a null time passes.
            When(model => model.EffectiveTime.HasValue || model.IsBackdatingEnabled, () =>
            {
                // The check compares against the local clock at validation time, so a time one
                // minute ahead fails.
                RuleFor(model => model.EffectiveTime)
                    .Must(effectiveTime => effectiveTime.HasValue && effectiveTime.Value <= DateTime.Now)
                    .WithMessage(model =>
                    {
                        // The message follows whichever half of the check failed: a missing value,
                        // otherwise a future time.
                        if (!model.EffectiveTime.HasValue)
                            return AppResources.PropertyNameDashRequiresAValue;
                        else
                            return "{PropertyName} - value cannot be in the future";
                    });
                return;
            });
            // The reason is required only when it is both visible and required.
            When(model => model.IsStatusReasonVisible && model.IsStatusReasonRequired, () =>
            {
                RuleFor(model => model.StatusReason)
                    .NotNull()
                    .WithName(AppResources.Reason)
                    .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
                return;
            });
            When(model => model.IsCommentsRequired, () =>
            {
                // Whitespace-only text such as "   " fails.
                RuleFor(model => model.Comments)
                    .Must(comments => !string.IsNullOrWhiteSpace(comments))
                    .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
                return;
            });
            When(model => model.IsProgressRequired, () =>
            {
                // The bounds are inclusive, so 0 and 100 fail and 50 passes.
                RuleFor(model => model.Progress)
                    .Must(progress => progress >= 1 && progress <= 99)
                    .WithName(AppResources.PercentComplete)
                    .WithMessage(AppResources.PropertyNameDashValueShouldBeBetween1and99);
                return;
            });
            return;
        }
    }
}
