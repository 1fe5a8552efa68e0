/*
 * Receives a FluentValidation ValidationResult so that the implementer can handle its errors; the
 * alias fixes the name to FluentValidation's type.
 */
using FluentValidation.Results;
using ValidationResult = FluentValidation.Results.ValidationResult;

namespace LordaLin.Imms.Models
{
    public interface IValidationResultProcessor
    {
        void ProcessValidationErrors(ValidationResult result);
    }
}
