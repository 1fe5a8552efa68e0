using System;
using System.IO;
using FluentValidation;

namespace LordaLin.Imms.Models.Validators
{
    /// <summary>
    /// Validator for the <see cref="FileRenameModel"/> class.
    /// </summary>
    public sealed class FileRenameModelValidator : AbstractValidator<FileRenameModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FileRenameModelValidator"/> class.
        /// </summary>
        public FileRenameModelValidator()
        {
            // Stop makes each rule end at its first failing check. The three FileName rules are
            // separate rules, so a null name still reaches the rules below.
            RuleLevelCascadeMode = CascadeMode.Stop;
            RuleFor(model => model.FileName)
                .Must(fileName => !string.IsNullOrEmpty(fileName))
                .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
            // Fails when any character that Path.GetInvalidFileNameChars reports for the current
            // platform appears in the name.
            RuleFor(model => model.FileName)
                .Must(fileName => fileName == null || fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
                .WithMessage(AppResources.PropertyNameDashHasInvalidCharacters);
            // Path.HasExtension is false for a name with no dot or one ending in a dot, for
            // example "report." fails.
            RuleFor(model => model.FileName)
                .Must(Path.HasExtension)
                .WithMessage(AppResources.PropertyNameDashMustHaveAnExtension);
            return;
        }
    }
}
