/*
 * Requires an asset selection to carry an asset, a transition and an install time; each missing
 * value yields its own not-set error, so an empty model produces three.
 */
using FluentValidation;

namespace LordaLin.Imms.Models.Validators
{
    public sealed class DeviceSelectAssetModelValidator : AbstractValidator<DeviceAssetSelectModel>
    {
        public DeviceSelectAssetModelValidator()
        {
            this.RuleFor(model => model.Asset)
                .NotNull()
                .WithMessage(AppResources.PropertyNameDashValueIsNotSet);

            this.RuleFor(model => model.Transition)
                .NotNull()
                .WithMessage(AppResources.PropertyNameDashValueIsNotSet);

            this.RuleFor(model => model.InstallTime)
                .NotNull()
                .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
        }
    }
}
