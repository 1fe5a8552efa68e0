/*
 * Validates a native form's fields and its overall result; checkRequired is passed down to the
 * field validator and also gates the result rule.
 */
using System;
using System.Linq;
using FluentValidation;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Models.Validators
{
    public sealed class EntityNativeFormModelValidator : AbstractValidator<EntityNativeFormModel>
    {
        public EntityNativeFormModelValidator(DbContext dc, bool checkRequired)
        {
            ArgumentNullException.ThrowIfNull(dc);

            // Only fields in groups whose key is visible are validated, so hidden groups are
            // skipped entirely.
            this.RuleForEach(model => model.GroupTypeMap.Where(x => x.Key.IsVisible).SelectMany(x => x.Value).ToList())
                .SetValidator(new CustomFieldValidator(dc, checkRequired))
                .WithName(AppResources.FormFields);

            this.When
            (
                model => model.IsFormResultVisible & checkRequired,
                () =>
                {
                    RuleFor(model => model.Result)
                        .Must(it => it != FormResult.NotSet)
                        .WithName(AppResources.OverallResults)
                        .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
                }
            );
        }
    }
}
