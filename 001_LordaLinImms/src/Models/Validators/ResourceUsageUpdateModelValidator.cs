/*
 * Validates a resource usage entry. The name must be non-blank and contain an alphanumeric
 * character, the amount must be set and above zero, and the unit of measurement and cost must be
 * set. Name errors are labelled with the model's own TypeName, and the other errors use fixed
 * resource labels.
 */
using FluentValidation;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Models.Validators
{
    /// <summary>
    /// Validator for the <see cref="ResourceUsageUpdateModel"/> class.
    /// </summary>
    public class ResourceUsageUpdateModelValidator : AbstractValidator<ResourceUsageUpdateModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceUsageUpdateModelValidator"/> class.
        /// </summary>
        public ResourceUsageUpdateModelValidator()
        {
            // The display name is read from the model being validated, so each resource type names
            // itself in the message.
            RuleFor(model => model.Name)
                .Must(name => !string.IsNullOrWhiteSpace(name))
                .WithName(model => model.TypeName)
                .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
            // Running the pattern only for non-blank names means a blank name reports just the
            // not-set message.
            When(model => !string.IsNullOrWhiteSpace(model.Name), () =>
            {
                // Matches is unanchored, so one alphanumeric character anywhere is enough: "-a-"
                // passes, "---" fails.
                RuleFor(model => model.Name!)
                    .Matches("[a-zA-Z0-9]+")
                    .WithName(model => model.TypeName)
                    .WithMessage(AppResources.PropertyNameDashValueMustContainAtLeastOneAlphanumericCharacter);
                return;
            });
            RuleFor(model => model.ResourceAmount)
                .NotNull()
                .WithName(AppResources.Amount)
                .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
            // A strict comparison, so 0 fails and 0.01 passes.
            RuleFor(model => model.ResourceAmount)
                .GreaterThan(0m)
                .WithName(AppResources.Amount)
                .WithMessage(AppResources.PropertyNameDashValueMustBeGreaterThanZero);
            RuleFor(model => model.Uom)
                .NotNull()
                .WithName(AppResources.UnitOfMeasurement)
                .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
            // Only presence is checked for cost; no range rule applies to it.
            RuleFor(model => model.CostAmount)
                .NotNull()
                .WithName(AppResources.TotalCost)
                .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
            return;
        }
    }
}
