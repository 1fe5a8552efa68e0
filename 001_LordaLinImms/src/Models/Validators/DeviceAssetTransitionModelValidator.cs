/*
 * Validates a device asset transition by turning a pending dependency message into an error,
 * delegating the uninstall and install parts to their own validators built on the same DbContext,
 * and adding cross-field checks on install versus uninstall time, state reason, expected release
 * date and custom fields. Each rule sits in a When block, so it runs only when its condition holds
 * for the model. The async entry point calls the model's ResetErrorMessages before the rules run.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Validators;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models.Validators
{
    public sealed class DeviceAssetTransitionModelValidator
        : AbstractValidator<DeviceAssetTransitionModel>
    {
        public DeviceAssetTransitionModelValidator(Microsoft.EntityFrameworkCore.DbContext dc)
        {
            ArgumentNullException.ThrowIfNull(dc);

            // Null() fails whenever the message is non-blank, so any dependency message held on
            // the model becomes a validation error whose text is that message; a null or blank
            // message adds no error.
            this.RuleFor(model => model.TransitionStatusDependencyMessage).Null().When(model => !string.IsNullOrWhiteSpace(model.TransitionStatusDependencyMessage)).WithMessage(model => model.TransitionStatusDependencyMessage);

            // The uninstall part is validated when it exists and uninstalling is either mandatory
            // or optional and selected; an optional, unselected uninstall is skipped even when its
            // model is filled.
            this.When
            (
                model => model.UnInstallModel is not null &&
                         (!model.IsUninstallOptional || model.IsUninstallOptional && model.IsUninstallSelected),
                () =>
                {
                    this.RuleFor(model => model.UnInstallModel)
                        .SetValidator(new AssetUnInstallModelValidator(dc));
                }
            );

            this.When
            (
                model => model.InstallModel is not null,
                () =>
                {
                    this.RuleFor(model => model.InstallModel)
                        .SetValidator(new AssetInstallModelValidator(dc));
                }
            );

            // Both Install & UnInstall times were set
            this.When
            (
                model => model.InstallModel is { InstallTime: not null } &&
                         model.UnInstallModel is { UnInstallTime: not null },
                () =>
                {
                    this.RuleFor(model => model)
                        .Must((model) =>
                        {
                            if (model.InstallModel.InstallTime is not null &&
                                model.UnInstallModel.UnInstallTime is not null)
                            {
                                // Passes when installation is at or after uninstallation, so equal
                                // times are allowed; the failure is reported under the name
                                // AssetModelsDateConflict rather than a real property.
                                return model.InstallModel.InstallTime.Value >= model.UnInstallModel.UnInstallTime.Value;
                            }

                            return false;
                        })
                        .OverridePropertyName("AssetModelsDateConflict")
                        .WithMessage(AppResources.UninstallationDateCannotBeAfterInstallationDate);
                }
            );

            // A reason is demanded only when one is required and there are reasons to pick from;
            // with an empty reason list, no reason is checked.
            this.When
            (
                model => model.IsStateReasonRequired && model.TargetStateReasons.Any(),
                () =>
                {
                    this.RuleFor(model => model.TargetStateReason)
                        .NotNull()
                        .WithName("Reason")
                        .WithMessage(AppResources.PropertyNameDashRequiresAValue);
                }
            );

            this.When
            (
                model => model.IsExpectedReleaseDateRequired,
                () =>
                {
                    this.RuleFor(model => model.ExpectedReleaseDate)
                        .NotNull()
                        .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
                }
            );

            this.When
            (
                model => model.Transition != null && model.ExpectedReleaseDate.HasValue,
                () =>
                {
                    // Compared with local DateTime.Now at validation time, so a date that passed
                    // when it was entered can fail on a later run.
                    this.RuleFor(model => model.ExpectedReleaseDate)
                        .Must(expectedReleaseDate => expectedReleaseDate >= DateTime.Now)
                        .WithMessage(AppResources.PropertyNameDashCannotBeInThePast);
                }
            );

            // Transition Custom Fields Set IsVisible or not.
            this.When
            (
                model => model.CustomFieldsModel is not null && model.Transition == null,
                () =>
                {
                    // The two rules below are mutually exclusive on Transition.
                    this.RuleForEach(model => model.CustomFieldsModel.GroupTypeMap.SelectMany(x => x.Value).ToList())
                        .SetValidator(new CustomFieldValidator(dc))
                        .WithName(AppResources.CustomFields);
                }
            );

            // Custom fields are validated whether or not a transition is set; the flattened list
            // holds every field from all groups of GroupTypeMap.
            this.When
            (
                model => model.CustomFieldsModel is not null && model.Transition != null,
                () =>
                {
                    this.RuleForEach(model => model.CustomFieldsModel.GroupTypeMap.SelectMany(x => x.Value).ToList())
                        .SetValidator(new CustomFieldValidator(dc))
                        .WithName(AppResources.CustomFields);
                }
            );
        }

        public override async Task<FluentValidation.Results.ValidationResult> ValidateAsync(
            ValidationContext<DeviceAssetTransitionModel> context, CancellationToken ct = default)
        {
            // The model's ResetErrorMessages runs ahead of the base rules, so whatever it resets
            // is reset before any rule reads the model.
            context.InstanceToValidate.ResetErrorMessages();

            return await base.ValidateAsync(context, ct);
        }
    }
}
