/*
 * Validates an asset install request with FluentValidation. The asset and install time must be
 * set, and the install time must be earlier than the current local clock. A status transition is
 * required once an asset is chosen, and each custom field goes through CustomFieldValidator using
 * the given DbContext. ValidateAsync resets the model's error messages before the rules run.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models.Validators;

public sealed class AssetInstallModelValidator : AbstractValidator<AssetInstallModel>
{
    public AssetInstallModelValidator(DbContext dc)
    {
        ArgumentNullException.ThrowIfNull(dc, nameof(dc));

        RuleFor(model => model.Asset).NotNull().WithMessage(AppResources.PropertyNameDashRequiresAValue);
        RuleFor(model => model.InstallTime).NotNull()
            .WithMessage(AppResources.PropertyNameDashRequiresAValue);

        // The comparison with DateTime.Now is strict, so a time equal to the moment of validation
        // fails, as does any later time.
        RuleFor(model => model.InstallTime).Must(reportedDate => reportedDate < DateTime.Now)
            .WithMessage(AppResources.PropertyNameDashCannotBeInTheFuture);

        When(model => model.Asset != null,
            () =>
            {
                RuleFor(model => model.Transition).NotNull()
                    .WithName(AppResources.AssetStatus)
                    .WithMessage(AppResources.PropertyNameDashRequiresAValue);
            });

        // This block and the next differ only in whether Transition is null, so together they
        // validate custom fields whenever CustomFieldsModel is present.
        When(model => model.CustomFieldsModel is not null && model.Transition is null,
            () =>
            {
                RuleForEach(model => model.CustomFieldsModel.GroupTypeMap.SelectMany(x => x.Value))
                    .Cascade(CascadeMode.Continue)
                    .SetValidator(new CustomFieldValidator(dc, true))
                    .WithName(AppResources.CustomFields);
            });

        When(model => model.CustomFieldsModel is not null && model.Transition is not null,
            () =>
            {
                RuleForEach(model => model.CustomFieldsModel.GroupTypeMap.SelectMany(x => x.Value))
                    .Cascade(CascadeMode.Continue)
                    .SetValidator(new CustomFieldValidator(dc, true))
                    .WithName(AppResources.CustomFields);
            });
    }

    public override async Task<FluentValidation.Results.ValidationResult> ValidateAsync(
        ValidationContext<AssetInstallModel> context, CancellationToken ct = default)
    {
        // Runs before base validation on the asynchronous path only.
        context.InstanceToValidate.ResetErrorMessages();
        return await base.ValidateAsync(context, ct);
    }
}
