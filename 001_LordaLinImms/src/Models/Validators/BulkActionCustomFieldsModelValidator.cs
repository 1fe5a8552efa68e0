/*
 * Validates every custom field value of a bulk action with CustomFieldValidator, and skips this
 * when the model has no custom fields.
 */
using System;
using System.Linq;
using FluentValidation;
using FluentValidation.Results;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Models.Validators;

public class BulkActionCustomFieldsModelValidator : AbstractValidator<BaseBulkActionModel>
{
    public BulkActionCustomFieldsModelValidator(DbContext dc)
    {
        ArgumentNullException.ThrowIfNull(dc);

        When(model => model.CustomFieldsModel != null, () =>
        {
            // Values from all groups are flattened into one list, so each one is checked once with
            // the same rules.
            RuleForEach(model => model.CustomFieldsModel.GroupTypeMap.SelectMany(x => x.Value).ToList())
                .SetValidator(new CustomFieldValidator(dc, true))
                .WithName(AppResources.CustomFields);
        });
    }
}
