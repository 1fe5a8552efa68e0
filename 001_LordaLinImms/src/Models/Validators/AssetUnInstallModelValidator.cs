/*
 * Validates an asset uninstall request. The asset, warehouse location, uninstall time, status
 * transition and condition code must all be set, and each custom field goes through
 * CustomFieldValidator backed by the given DbContext. Unlike the install rules, Transition is
 * required whatever the asset, and the uninstall time is not compared with the clock.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models.Validators;

public sealed class AssetUnInstallModelValidator : AbstractValidator<AssetUnInstallModel>
{
    public AssetUnInstallModelValidator(DbContext dc)
    {
        ArgumentNullException.ThrowIfNull(dc, nameof(dc));

        RuleFor(model => model.Asset).NotNull().WithMessage(AppResources.PropertyNameDashRequiresAValue);
        // WithName makes failures report this property under the Warehouse resource text instead
        // of as Location.
        RuleFor(model => model.Location).NotNull()
            .WithMessage(AppResources.PropertyNameDashRequiresAValue)
            .WithName(AppResources.Warehouse);

        RuleFor(model => model.UnInstallTime).NotNull()
            .WithMessage(AppResources.PropertyNameDashRequiresAValue);

        RuleFor(model => model.Transition).NotNull()
            .WithName(AppResources.AssetStatus)
            .WithMessage(AppResources.PropertyNameDashRequiresAValue);

        RuleFor(model => model.ConditionCode).NotNull()
            .WithMessage(AppResources.PropertyNameDashRequiresAValue);

        When(model => model.CustomFieldsModel is not null && model.Transition is null,
            () =>
            {
                // SelectMany flattens the field lists of every group into one sequence, and ToList
                // materialises it, so that RuleForEach checks each field. The Continue cascade
                // mode keeps the rule running after a failure.
                RuleForEach(model => model.CustomFieldsModel.GroupTypeMap.SelectMany(x => x.Value).ToList())
                    .Cascade(CascadeMode.Continue)
                    .SetValidator(new CustomFieldValidator(dc, true))
                    .WithName(AppResources.CustomFields);
            });

        When(model => model.CustomFieldsModel is not null && model.Transition is not null,
            () =>
            {
                RuleForEach(model => model.CustomFieldsModel.GroupTypeMap.SelectMany(x => x.Value).ToList())
                    .Cascade(CascadeMode.Continue)
                    .SetValidator(new CustomFieldValidator(dc, true))
                    .WithName(AppResources.CustomFields);
            });
    }

    public override async Task<FluentValidation.Results.ValidationResult> ValidateAsync(
        ValidationContext<AssetUnInstallModel> context, CancellationToken ct = default)
    {
        // The inherited synchronous Validate runs the same rules without this reset.
        context.InstanceToValidate.ResetErrorMessages();
        return await base.ValidateAsync(context, ct);
    }
}
