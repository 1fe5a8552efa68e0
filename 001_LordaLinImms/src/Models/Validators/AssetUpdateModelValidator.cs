/*
 * Validates an asset update. With no status transition, the description is required unless other
 * changes are recorded. Attachment rules are added from UpdateModelAttachmentRules, and custom
 * fields are checked only when the constructor flag allows it.
 */
using FluentValidation;
using FluentValidation.Validators;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models.Validators;

public class AssetUpdateModelValidator : AbstractValidator<AssetUpdateModel>
{
    public AssetUpdateModelValidator(DbContext dc, bool validateCustomFields)
    {
        When(model => model.Transition is null,
            () =>
            {
                RuleFor(model => model.Description)
                    .Must((model, description) => !string.IsNullOrWhiteSpace(description) || model.ChangeMonitor.HasChanges)
                    .WithMessage(AppResources.PropertyNameDashCannotBeEmptyForAssetUpdate);
            });

        UpdateModelAttachmentRules.AddAttachmentRules<AssetUpdateModel>(this, dc);

        When(model => validateCustomFields && model.CustomFieldsModel is not null,
            () =>
            {
                RuleForEach(model => model.CustomFieldsModel.GroupTypeMap.SelectMany(x => x.Value))
                    .SetValidator(new CustomFieldValidator(dc, true)).WithName(AppResources.CustomFields);
            });
    }
}
