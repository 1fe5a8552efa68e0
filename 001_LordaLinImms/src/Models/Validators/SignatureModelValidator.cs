/*
 * Requires a full name and a drawn signature, but only while the model is editable. A model that
 * is not editable gets no checks.
 */
using FluentValidation;

namespace LordaLin.Imms.Models.Validators
{
    /// <summary>
    /// Validator for the <see cref="SignatureModel"/> class.
    /// </summary>
    public sealed class SignatureModelValidator : AbstractValidator<SignatureModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SignatureModelValidator"/> class.
        /// </summary>
        public SignatureModelValidator()
        {
            When(model => model.IsEditable, () =>
            {
                // OverridePropertyName sets the key the error is stored under, and WithName sets
                // the label shown inside the message.
                RuleFor(model => model.Name)
                    .Must(name => !string.IsNullOrEmpty(name))
                    .OverridePropertyName("Name")
                    .WithName(AppResources.FullName)
                    .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
                // The rule reads the IsSignatureBlank flag but files its error under "Signature".
                // A true flag fails.
                RuleFor(model => model.IsSignatureBlank)
                    .Must(isBlank => !isBlank)
                    .OverridePropertyName("Signature")
                    .WithName(AppResources.Signature)
                    .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
                return;
            });
            return;
        }
    }
}
