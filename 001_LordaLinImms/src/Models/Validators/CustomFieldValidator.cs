/*
 * Validates a CustomField with FluentValidation by building conditional rules in the constructor:
 * required-value checks, per-value checks handed to CustomFieldValueValidator, duplicate detection
 * for multi-instance attributes, and required checks for fields the user may not update or view.
 * Validate and ValidateAsync clear the values' error messages, run the rules, then copy failures
 * onto the values and join them into the field's own ErrorMessage. Duplicate detection relies on
 * the nested equality comparer and, as a side effect of its Must predicate, writes messages
 * directly onto both values of each duplicate pair. Error messages on the field and its values are
 * therefore shared state changed by both validation and the duplicate check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using ValidationResult = FluentValidation.Results.ValidationResult;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Models.Validators;

public sealed class CustomFieldValidator : AbstractValidator<CustomField>
{
    /// <summary>
    /// Every rule is decided per instance at validation time; passing checkRequired as false turns
    /// off the required-value rule and the whole forbidden-field block below, and sends each value
    /// to CustomFieldValueValidator with true.
    /// </summary>
    public CustomFieldValidator(DbContext dc, bool checkRequired = true)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // Within each rule chain the first failing validator ends that chain, so a failed Must
        // does not produce further messages for the same rule.
        RuleLevelCascadeMode = CascadeMode.Stop;

        // Editing rules apply only to fields the user can see and change; read-only or hidden
        // fields skip value and duplicate checks entirely.
        When(
            customField => !customField.IsReadOnly && !customField.IsHidden && customField.IsVisible,
            () =>
            {
                // The two branches differ only in the boolean handed to CustomFieldValueValidator:
                // false when the field is required and required checks are on, true otherwise.
                When(customField => customField.IsRequired && checkRequired, () =>
                {
                    // The required check on the field as a whole runs only for file attributes and
                    // is skipped when a bulk edit still has previous values.
                    RuleFor(customField => customField)
                        .Must(customField => customField.VisibleValues.Count != 0)
                        // skip check if bulk-editing has previous values:
                        .When(customField => customField.TypeAttributeModel.Attribute.IsFile && !customField.BulkHasPreviousValues)
                        .WithName(customField => customField.TypeAttributeModel.Attribute.Name)
                        .WithMessage(AppResources.PropertyNameDashValueIsNotSet);

                    // Values are copied with ToList, and Continue lets every value be validated
                    // even after one of them fails.
                    RuleForEach(customField => customField.Values.ToList())
                        .Cascade(CascadeMode.Continue)
                        .SetValidator(
                            customField => new CustomFieldValueValidator(
                                dc,
                                customField,
                                false
                            )
                        )
                        .OverridePropertyName("Values");
                }).Otherwise(() =>
                {
                    RuleForEach(customField => customField.Values.ToList())
                        .Cascade(CascadeMode.Continue)
                        .SetValidator(
                            customField => new CustomFieldValueValidator(
                                dc,
                                customField,
                                true
                            )
                        )
                        .OverridePropertyName("Values");
                });


                // Used as a Must predicate that returns true when no duplicates exist; every pair
                // it finds also gets an error message set through
                // CheckAreDuplicatesAndSetErrorMessage.
                bool CheckIfDuplicats(CustomField customField)
                {
                    var propertyName = customField.TypeAttributeModel.Attribute.Name;

                    bool HandelDuplicats(CustomFieldValue x, CustomFieldValue y)
                    {
                        return CheckAreDuplicatesAndSetErrorMessage(x, y, propertyName);
                    }

                    // Deleted values are left out, and the remaining values are compared in
                    // reverse order.
                    var values = customField.Values.Where(v => !v.IsDeleted).Reverse().ToArray();
                    // When a bulk edit keeps previous values, each bulk value is compared against
                    // the current values; ToArray walks every bulk value, so each duplicate pair
                    // is marked, not just the first one.
                    if (!customField.BulkDeletePreviousValues && customField.AllBulkValuesForValidation.Count > 0)
                    {
                        return customField.AllBulkValuesForValidation
                            .Where(x => values.Any(y => HandelDuplicats(x, y)))
                            .ToArray().Length == 0;
                    }

                    // Each value is compared with the values after it, and a file value takes the
                    // left side only when it is new. Example: values A, B, A reversed give A, B,
                    // A; index 0 matches index 2, both are marked, the count is 1 and the check
                    // fails.
                    return values
                        .Where((x, i) => (!x.IsFile || (x.IsFile && x.IsNewFile)) && values.Skip(i + 1).Any(y => HandelDuplicats(x, y)))
                        .ToArray().Length == 0;
                }

                // Duplicates are only possible when a multi-instance attribute has more than one
                // value or bulk values to compare against.
                When(customField => customField.TypeAttributeModel.Attribute.MultiInstance &&
                                    (customField.Values.Count > 1 || customField.AllBulkValuesForValidation.Count > 0), () =>
                    RuleFor(customField => customField)
                        .Must(CheckIfDuplicats)
                        .WithName(customField => customField.TypeAttributeModel.Attribute.Name)
                        .WithMessage(AppResources.PropertyNameDashHasDuplicateValues));
            }
        );


        // This block sits outside the editable-field condition, so required fields the user may
        // not update or view are still checked unless a restricted value exists.
        When(customField =>
                ((customField.IsUpdateForbidden || customField.IsViewingForbidden) &&
                 customField.IsVisible && customField.IsRequired && !customField.HasRestrictedValue) && checkRequired,
            () =>
            {
                // When only updating is forbidden the message names the attribute; when viewing is
                // forbidden the generic message is used without the attribute name.
                When(customField => !customField.IsViewingForbidden, () =>
                        RuleFor(customField => customField)
                            .Must(
                                customField =>
                                    customField.VisibleValues.Count != 0
                                    // for mutli instance it has to be valid
                                    && customField.VisibleValues.All(v => !v.IsDeleted && v.HasValue())
                            )
                            .WithName(customField => customField.TypeAttributeModel.Attribute.Name)
                            .WithMessage(AppResources.PropertyNameDashValueIsNotSet))
                    .Otherwise(() =>
                        RuleFor(customField => customField)
                            .Must(
                                customField =>
                                    customField.VisibleValues.Count != 0
                                    // for mutli instance it has to be valid
                                    && customField.VisibleValues.All(v => !v.IsDeleted && v.HasValue())
                            )
                            .WithMessage(AppResources.CertainFieldsCantBeSet)
                    );
            }
        );
    }


    public override ValidationResult Validate(ValidationContext<CustomField> context)
    {
        // Clearing first matters because SetErrorMessage keeps any message already on a value, so
        // messages from an earlier run would otherwise survive.
        context.InstanceToValidate.ResetCustomFieldValuesErrorMessage();
        var result = base.Validate(context);
        SetErrorMessage(context, result);
        return result;
    }

    public override async Task<ValidationResult> ValidateAsync(ValidationContext<CustomField> context,
        CancellationToken ct = default)
    {
        context.InstanceToValidate.ResetCustomFieldValuesErrorMessage();
        var result = await base.ValidateAsync(context, ct);
        SetErrorMessage(context, result);
        return result;
    }

    /// <summary>
    /// Only failures whose attempted value is this field or one of its visible values are taken;
    /// field-level failures count toward the field message but are not copied to any value.
    /// </summary>
    private static void SetErrorMessage(ValidationContext<CustomField> context, ValidationResult result)
    {
        // no error message was set for the field -> set it
        var customFieldValueValidationFailures = result.Errors.Where(validationFailure =>
        {
            // Rules built with RuleFor(customField => customField) report the field itself as the
            // attempted value, compared here by reference.
            if (validationFailure.AttemptedValue == context.InstanceToValidate) return true;

            return validationFailure.AttemptedValue is CustomFieldValue cfv &&
                   context.InstanceToValidate.VisibleValues.Contains(cfv);
        }).ToArray();

        foreach (var customFieldValueValidationFailure in customFieldValueValidationFailures)
        {
            if (customFieldValueValidationFailure.AttemptedValue is not CustomFieldValue cfv) continue;

            // if the error message is already set for the CustomFieldValue we leave it as is
            if (cfv.ErrorMessage != null) continue;

            cfv.ErrorMessage = customFieldValueValidationFailure.ErrorMessage;
        }

        // The field message is the distinct failure messages joined by newlines, or null when
        // there are none; two values failing with the same text add one line.
        context.InstanceToValidate.ErrorMessage = customFieldValueValidationFailures
            .Select(validationFailure => validationFailure.ErrorMessage).Distinct().Count() > 0
            ? string.Join("\n", customFieldValueValidationFailures
                .Select(validationFailure => validationFailure.ErrorMessage).Distinct())
            : null;
    }

    /// <summary>
    /// Each value's message names the other value's original file name for files, or the attribute
    /// name otherwise; it overwrites any earlier message, and SetErrorMessage then keeps it in
    /// place of the rule's message.
    /// </summary>
    private static bool CheckAreDuplicatesAndSetErrorMessage(CustomFieldValue x, CustomFieldValue y,
        string propertyName)
    {
        var isEqual = CustomFieldValueEqualityComparer.Instance.Equals(x, y);

        if (isEqual)
        {
            // ReSharper disable once EnforceIfStatementBraces
            x.ErrorMessage = y.IsFile
                ? string.Format(AppResources.FileDuplicatesX, y.FileData!.OriginalName)
                : propertyName + " " + AppResources.DashIsADuplicate;
            y.ErrorMessage = x.IsFile
                ? string.Format(AppResources.FileDuplicatesX, x.FileData!.OriginalName)
                : propertyName + " " + AppResources.DashIsADuplicate;
        }

        return isEqual;
    }


    public sealed class CustomFieldValueEqualityComparer : EqualityComparer<CustomFieldValue>
    {
        public new static readonly IEqualityComparer<CustomFieldValue> Instance =
            new CustomFieldValueEqualityComparer();

        /// <summary>
        /// When true, deletion state is ignored and both sides are compared by their old value or
        /// old file data; Instance keeps the default of false.
        /// </summary>
        public bool CompareOnlyOldValue { get; init; } = false;


        public override bool Equals(CustomFieldValue? x, CustomFieldValue? y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x is null || y is null) return false;
            if (x.Attribute.Datatype != y.Attribute.Datatype) return false;
            // Unless only old values are compared, a deleted value never equals a live one.
            if (!CompareOnlyOldValue && x.IsDeleted != y.IsDeleted) return false;

            // Deleted values are compared by what they held before deletion.
            var lhs = GetValue(x);
            var rhs = GetValue(y);

            if (lhs is not null && rhs is null ||
                lhs is null && rhs is not null)
            {
                return false;
            }

            // The == here is reference equality on objects, so it also covers two nulls; boxed
            // values of the same content fall through to the datatype comparison.
            return lhs == rhs || AreEqual(x.Attribute.Datatype, lhs, rhs);
        }


        private object? GetValue(CustomFieldValue customFieldValue)
        {
            if (customFieldValue.IsDeleted || CompareOnlyOldValue)
            {
                return customFieldValue.IsFile
                    ? customFieldValue.OldFileData
                    : customFieldValue.OldValue;
            }

            return customFieldValue.IsFile
                ? customFieldValue.FileData
                : customFieldValue.Value;
        }

        /// <summary>
        /// A runtime type that does not match the datatype gives false; a null or unlisted datatype
        /// throws. Boolean values are compared as long, and Double and Counter match within
        /// 0.00001, so 1.000001 and 1.000005 count as equal.
        /// </summary>
        public static bool AreEqual(EavDatatype? datatype, object? lhsValue, object? rhsValue)
        {
            return datatype switch
            {
                EavDatatype.Boolean => lhsValue is long a && rhsValue is long b && a == b,
                EavDatatype.Long => lhsValue is long a && rhsValue is long b && a == b,
                EavDatatype.Choice => lhsValue is AttributeChoice a && rhsValue is AttributeChoice b && a.Equals(b),
                EavDatatype.Date => lhsValue is DateTime a && rhsValue is DateTime b && DateTime.Compare(a, b) == 0,
                EavDatatype.Datetime => lhsValue is DateTime a && rhsValue is DateTime b && DateTime.Compare(a, b) == 0,
                EavDatatype.Double => lhsValue is double a && rhsValue is double b && Math.Abs(a - b) < 0.00001,
                EavDatatype.Counter => lhsValue is double a && rhsValue is double b && Math.Abs(a - b) < 0.00001,
                EavDatatype.Email => lhsValue is string a && rhsValue is string b && a == b,
                EavDatatype.Phone => lhsValue is string a && rhsValue is string b && a == b,
                EavDatatype.String => lhsValue is string a && rhsValue is string b && a == b,
                EavDatatype.Url => lhsValue is string a && rhsValue is string b && a == b,
                EavDatatype.File => lhsValue is FileMetaData a && rhsValue is FileMetaData b &&
                                    // for File and Signature we use the StructuralEqualityComparer to compare the hash. There is no need to compare size and origionalname, too.
                                    StructuralEqualityComparer<byte[]>.Default.Equals(a.Digest, b.Digest),
                EavDatatype.Signature => lhsValue is FileMetaData a && rhsValue is FileMetaData b &&
                                         StructuralEqualityComparer<byte[]>.Default.Equals(a.Digest, b.Digest),
                _ => throw new ArgumentOutOfRangeException(),
            };
        }

        /// <summary>
        /// Hashing by datatype alone agrees with Equals, which needs equal datatypes, but every
        /// value of one datatype lands in the same hash bucket.
        /// </summary>
        public override int GetHashCode(CustomFieldValue obj) => obj.Attribute.Datatype.GetHashCode();
    }
}
