/*
 * Helpers that turn a FluentValidation result into user-facing errors. One yields each distinct
 * error message once. The other copies each failure onto a matching "<Property>Error" property of
 * a view object by reflection, and can narrow the failures to a property path prefix or a
 * collection index. It then lets the object post-process the whole result.
 */
using FluentValidation.Results;
using ValidationResult = FluentValidation.Results.ValidationResult;
using LordaLin.Imms.Diagnostics;

namespace LordaLin.Imms.Models.Validators;

public static class ValidationResultExtensions
{
    public static IEnumerable<string> GetValidationErrors(this ValidationResult result)
    {
        ArgumentNullException.ThrowIfNull(result);

        if (result.IsValid)
            yield break;

        // HashSet.Add returns false for a message already seen, so repeats are dropped and
        // first-seen order is kept.
        var seenMessages = new HashSet<string>();

        foreach (var failure in result.Errors)
            if (seenMessages.Add(failure.ErrorMessage))
                yield return failure.ErrorMessage;
    }

    /// <summary>
    /// result is not null-checked here. For example, prefix "Items." and index 2 turn the failure
    /// path "Items.Files[2]" into "Files" and set FilesError. Failures outside the prefix or under
    /// another index are skipped.
    /// </summary>
    public static void SetErrors(this ValidationResult result, object obj, string prefix = null, long index = -1)
    {
        ArgumentNullException.ThrowIfNull(obj);

        foreach (var failure in result.Errors)
        {
            var propertyName = failure.PropertyName;

            if (prefix is not null)
            {
                if (!propertyName.StartsWith(prefix))
                    continue;

                propertyName = propertyName[prefix.Length..];
            }

            if (index >= 0)
            {
                var itemIndex = $"[{index}]";

                if (!propertyName.EndsWith(itemIndex))
                    continue;

                propertyName = propertyName[..^itemIndex.Length];
            }

            // Objects without a matching "<name>Error" property simply ignore that failure.
            var propInfo = obj.GetType().GetProperty($"{propertyName}Error");

            if (propInfo is null)
                continue;

            // A setter that throws is handed to the exception handler and does not stop the
            // remaining failures.
            try { propInfo.SetValue(obj, failure.ErrorMessage); }
            catch (Exception ex) { ExceptionHandler.OnIgnoredException(ex); }
        }

        // Runs after every property has been set and receives the full result, including failures
        // skipped above.
        if (obj is IValidationResultProcessor processor)
            processor.ProcessValidationErrors(result);
    }
}
