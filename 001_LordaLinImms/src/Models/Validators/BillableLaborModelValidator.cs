using System;
using FluentValidation;

namespace LordaLin.Imms.Models.Validators;

public sealed class BillableLaborModelValidator : AbstractValidator<BillableLaborModel>
{
    public BillableLaborModelValidator()
    {
        // Disabled labor entries skip every check, so an unused row never blocks saving.
        When(model => !model.Disabled, () =>
        {
            RuleFor(model => model.Category)
                .OverridePropertyName("LaborCategory")
                .NotNull()
                .WithName(AppResources.LaborCategory)
                .WithMessage(AppResources.PropertyNameDashValueIsNotSet);

            RuleFor(model => model.Rate)
                .OverridePropertyName("RateTerm")
                .NotNull()
                .WithName(AppResources.RateTerm)
                .WithMessage(AppResources.PropertyNameDashValueIsNotSet);

            RuleFor(model => model.Duration)
                .OverridePropertyName(nameof(BillableLaborModel.Duration))
                .NotNull()
                .WithName(AppResources.BillableTimeSpent)
                .WithMessage(AppResources.PropertyNameDashValueIsNotSet);

            // Kept apart from the null check so each failure has its own message; a null duration
            // fails only the first rule.
            RuleFor(model => model.Duration)
                .OverridePropertyName(nameof(BillableLaborModel.Duration))
                .GreaterThan(TimeSpan.Zero)
                .WithName(AppResources.BillableTimeSpent)
                .WithMessage(AppResources.PropertyNameDashValueMustBeGreaterThanZero);
        });
    }
}
