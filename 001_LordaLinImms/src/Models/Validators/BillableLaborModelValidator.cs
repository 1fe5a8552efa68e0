/*
 * Checks a billable labor entry: category, rate and duration must be set and the duration must be
 * positive. No rule runs at all while the entry is disabled.
 */
using System;
using FluentValidation;

namespace LordaLin.Imms.Models.Validators;

public sealed class BillableLaborModelValidator : AbstractValidator<BillableLaborModel>
{
    public BillableLaborModelValidator()
    {
        When(model => !model.Disabled, () =>
        {
            RuleFor(model => model.Category)
                .NotNull()
                .WithName(AppResources.LaborCategory)
                .WithMessage(AppResources.PropertyNameDashValueIsNotSet)
                .OverridePropertyName("LaborCategory");

            RuleFor(model => model.Rate)
                .NotNull()
                .WithName(AppResources.RateTerm)
                .WithMessage(AppResources.PropertyNameDashValueIsNotSet)
                .OverridePropertyName("RateTerm");

            RuleFor(model => model.Duration)
                .NotNull()
                .WithName(AppResources.BillableTimeSpent)
                .WithMessage(AppResources.PropertyNameDashValueIsNotSet)
                .OverridePropertyName(nameof(BillableLaborModel.Duration));

            // A separate rule from the null check: FluentValidation comparison rules skip null
            // values, so a missing duration gives one error, while 00:00 passes the null check and
            // fails only here.
            RuleFor(model => model.Duration)
                .GreaterThan(TimeSpan.Zero)
                .WithName(AppResources.BillableTimeSpent)
                .WithMessage(AppResources.PropertyNameDashValueMustBeGreaterThanZero)
                .OverridePropertyName(nameof(BillableLaborModel.Duration));
        });
    }
}
