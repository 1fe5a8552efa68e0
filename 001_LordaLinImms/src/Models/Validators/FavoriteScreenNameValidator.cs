/*
 * Requires a favorite screen to have a name: null or empty fails, while a whitespace-only name
 * passes, and the Stop cascade ends each rule at its first failure.
 */
using FluentValidation;

namespace LordaLin.Imms.Models.Validators
{
    public class FavoriteScreenNameValidator : AbstractValidator<FavoriteScreenModel>
    {
        public FavoriteScreenNameValidator()
        {
            this.RuleLevelCascadeMode = CascadeMode.Stop;
            
            this.RuleFor(model => model.Name)
                .Must(name => !string.IsNullOrEmpty(name))
                .WithName(AppResources.ScreenName)
                .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
        }
    }
}
