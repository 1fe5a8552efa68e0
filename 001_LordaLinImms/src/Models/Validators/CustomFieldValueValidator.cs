/*
 * Checks one custom field value against the rules of its attribute's datatype with
 * FluentValidation. When allowEmpty is false, a presence check runs first. Then, for values that
 * are not deleted and hold a value, one datatype branch checks the runtime type of Value and after
 * that any range or format rule. Range checks are dependent rules, so they run only once the type
 * check has passed, and the casts to double or long only see values of that type. New file values
 * are checked against allowed content types and extensions through FileValidator, using the given
 * DbContext.
 */
using LordaLin.Imms.Utilities;
using FluentValidation;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Models.Validators;

public sealed class CustomFieldValueValidator : AbstractValidator<CustomFieldValue> {
    public CustomFieldValueValidator (DbContext dc, CustomField customField, bool allowEmpty = true) {
        ArgumentNullException.ThrowIfNull (dc);
        ArgumentNullException.ThrowIfNull (customField);

        // Within a single rule, checking stops at its first failure. Separate RuleFor rules below
        // still all run and can each add a message.
        RuleLevelCascadeMode = CascadeMode.Stop;

        // This check runs only when allowEmpty is false. It passes if the custom field reports
        // BulkHasPreviousValues, even when this value itself is empty.
        RuleFor (it => it)
            .Must (it => customField.BulkHasPreviousValues || it.HasValue ())
            .When (_ => !allowEmpty)
            .WithName (it => it.CustomFieldName)
            .WithMessage (AppResources.PropertyNameDashValueIsNotSet);

        // Deleted or empty values skip every datatype check, so an optional empty field produces
        // no errors here.
        When (it => !it.IsDeleted && it.HasValue (), () => {
            When (it => it.Attribute.Datatype == Client.EavDatatype.Boolean, () => {
                RuleFor (it => it)
                    .Must (it => it.Value is long)
                    .WithName (it => it.CustomFieldName)
                    .WithMessage (AppResources.PropertyNameDashValueIsNotABoolean)
                    .DependentRules (() => {
                        // A required boolean must be exactly 1. For example, Value 0L with
                        // allowEmpty false passes the type check but fails here as not set.
                        RuleFor (it => it)
                            .Must (it => it.Value is long l && l == 1)
                            .When (_ => !allowEmpty)
                            .WithName (it => it.CustomFieldName)
                            .WithMessage (AppResources.PropertyNameDashValueIsNotSet);
                    });
            });

            When (it => it.Attribute.Datatype is Client.EavDatatype.Date or Client.EavDatatype.Time, () => {
                RuleFor (it => it)
                    .Must (it => it.Value is DateTime)
                    .WithName (it => it.CustomFieldName)
                    .WithMessage (AppResources.PropertyNameDashValueIsNotADate);
            });

            When (it => it.Attribute.Datatype == Client.EavDatatype.Double, () => {
                RuleFor (it => it)
                    .Must (it => it.Value is double)
                    .WithName (it => it.CustomFieldName)
                    .WithMessage (AppResources.PropertyNameDashValueIsNotAFloatingPointNumber)
                    .DependentRules (() => {
                        // The minimum applies only when Attribute.Min parses as a double. A
                        // missing or unparseable Min skips the check. For example, Min "2.5" with
                        // Value 1.0 fails. FluentValidation fills the {PropertyName} placeholder
                        // from WithName.
                        RuleFor (it => it)
                            .Must (it => !double.TryParse (it.Attribute.Min, out var minValue) || (double) it.Value >= minValue)
                            .WithName (it => it.CustomFieldName)
                            .WithMessage (it => "{PropertyName} " + string.Format (AppResources.DashIsLessThanMinValue, it.Attribute.Min));

                        // Works the same as the minimum check: Max "10" with Value 10.5 fails, and
                        // a Max that does not parse lets any double through.
                        RuleFor (it => it)
                            .Must (it => !double.TryParse (it.Attribute.Max, out var maxValue) || (double) it.Value <= maxValue)
                            .WithName (it => it.CustomFieldName)
                            .WithMessage (it => "{PropertyName} " + string.Format (AppResources.DashIsGreaterThanMaxValue, it.Attribute.Max));
                    });
            });

            When (it => it.Attribute.Datatype == Client.EavDatatype.Long, () => {
                RuleFor (it => it)
                    .Must (it => it.Value is long)
                    .WithName (it => it.CustomFieldName)
                    .WithMessage (AppResources.PropertyNameDashValueIsNotAnInteger)
                    .DependentRules (() => {
                        // Bounds must parse as long. For example, Min "10" with Value 7L fails,
                        // while Min "1.5" does not parse as long, so no minimum is enforced.
                        RuleFor (it => it)
                            .Must (it => !long.TryParse (it.Attribute.Min, out var minValue) || (long) it.Value >= minValue)
                            .WithName (it => it.CustomFieldName)
                            .WithMessage (it => "{PropertyName} " + string.Format (AppResources.DashIsLessThanMinValue, it.Attribute.Min));

                        RuleFor (it => it)
                            .Must (it => !long.TryParse (it.Attribute.Max, out var maxValue) || (long) it.Value <= maxValue)
                            .WithName (it => it.CustomFieldName)
                            .WithMessage (it => "{PropertyName} " + string.Format (AppResources.DashIsGreaterThanMaxValue, it.Attribute.Max));
                    });
            });

            // The email, URL and phone branches test only the string form from StringValue. They
            // have no separate runtime type check first.
            When (it => it.Attribute.Datatype == Client.EavDatatype.Email, () => {
                RuleFor (it => it)
                    .Must (it => it.StringValue ().IsValidEmailString ())
                    .WithName (it => it.CustomFieldName)
                    .WithMessage (AppResources.PropertyNameDashEmailIsNotValid);
            });

            When (it => it.Attribute.Datatype == Client.EavDatatype.Url, () => {
                RuleFor (it => it)
                    .Must (it => it.StringValue ().IsValidUriString ())
                    .WithName (it => it.CustomFieldName)
                    .WithMessage (AppResources.PropertyNameDashUrlIsNotValid);
            });

            When (it => it.Attribute.Datatype == Client.EavDatatype.Phone, () => {
                RuleFor (it => it)
                    .Must (it => it.StringValue ().IsValidPhoneString ())
                    .WithName (it => it.CustomFieldName)
                    .WithMessage (AppResources.PropertyNameDashPhoneIsNotValid);
            });

            When (it => it.Attribute.Datatype == Client.EavDatatype.String, () => {
                RuleFor (it => it)
                    .Must (it => it.Value is string)
                    .WithName (it => it.CustomFieldName)
                    .WithMessage (AppResources.PropertyNameDashValueIsNotAString)
                    .DependentRules (() => {
                        // Runs only after Value is known to be a string. It rejects a string value
                        // whose StringValue is null or empty.
                        RuleFor (it => it)
                            .Must (it => !string.IsNullOrEmpty (it.StringValue ()))
                            .WithName (it => it.CustomFieldName)
                            .WithMessage (AppResources.PropertyNameDashValueIsNotValid);
                    });
            });

            // Only new files are checked, so stored files are not re-validated. The content type
            // and extension rules are independent and can both fail at once.
            When (it => (it.Attribute.Datatype == Client.EavDatatype.File) && it.IsNewFile, () => {
                RuleFor (it => it)
                    .MustAsync (async (it, ct) => await FileValidator.ValidateContentTypeAsync (dc, it.FileData, ct))
                    .WithName (it => it.CustomFieldName)
                    .WithMessage (it => "{PropertyName} " + string.Format (AppResources.DashContentTypeIsNotAllowed, it.FileData.ContentType));

                RuleFor (it => it)
                    .MustAsync (async (it, ct) => await FileValidator.ValidateExtensionAsync (dc, it.FileData, ct))
                    .WithName (it => it.CustomFieldName)
                    .WithMessage (it => "{PropertyName} " + string.Format (AppResources.DashExtensionIsNotAllowed, FileValidator.GetFileExtension (it.FileData)));
            });
        });
    }
}
