using System;
using System.Linq;
using FluentValidation;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Models.Validators
{
    /// <summary>
    /// Validator for the <see cref="LocationUpdateModel"/> class.
    /// </summary>
    public class LocationUpdateModelValidator : AbstractValidator<LocationUpdateModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LocationUpdateModelValidator"/> class.
        /// </summary>
        /// <param name="dc">
        /// The <see cref="DbContext"/> that is making access to the registered <see cref="CustomField"/> objects.
        /// </param>
        public LocationUpdateModelValidator(DbContext dc)
        {
            // The context is handed to every CustomFieldValidator, so it is checked before any
            // rules are built.
            ArgumentNullException.ThrowIfNull(dc, nameof(dc));
            When(model => model.CustomFieldsModel != null, () =>
            {
                // The flattened list of fields from every group is rebuilt on each validation.
                // Each field goes through CustomFieldValidator with the flag true, and errors are
                // named with the CustomFields resource.
                RuleForEach(model => model.CustomFieldsModel!.GroupTypeMap.SelectMany(x => x.Value).ToList())
                    .SetValidator(new CustomFieldValidator(dc, true))
                    .WithName(AppResources.CustomFields);
                return;
            });
            return;
        }
    }
}
