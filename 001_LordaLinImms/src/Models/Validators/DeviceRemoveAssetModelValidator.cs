/*
 * Requires a device asset removal to name a warehouse, a transition, a condition code and an
 * uninstall time; each of the four rules fails on its own with the same not-set message, so an
 * empty model gets four errors.
 */
using FluentValidation;

namespace LordaLin.Imms.Models.Validators
{
    public class DeviceRemoveAssetModelValidator : AbstractValidator<DeviceAssetRemoveModel>
    {
        public DeviceRemoveAssetModelValidator()
        {
            this.RuleFor(model => model.Warehouse)
                .NotNull()
                .WithMessage(AppResources.PropertyNameDashValueIsNotSet);

            this.RuleFor(model => model.Transition)
                .NotNull()
                .WithMessage(AppResources.PropertyNameDashValueIsNotSet);

            this.RuleFor(model => model.ConditionCode)
                .NotNull()
                .WithMessage(AppResources.PropertyNameDashValueIsNotSet);

            this.RuleFor(model => model.UnInstallTime)
                .NotNull()
                .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
        }
    }
}
