using FluentValidation;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models.Validators
{
    /// <summary>
    /// Validator for the <see cref="FormResultModel"/> class.
    /// </summary>
    public sealed class FormResultModelValidator : AbstractValidator<FormResultModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FormResultModelValidator"/> class.
        /// </summary>
        public FormResultModelValidator()
        {
            // FormResult.NotSet stands for no choice yet, so the overall result must be some other
            // value.
            RuleFor(model => model.Result)
                .Must(it => it != FormResult.NotSet)
                .WithName(AppResources.OverallResults)
                .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
            return;
        }
    }
}
