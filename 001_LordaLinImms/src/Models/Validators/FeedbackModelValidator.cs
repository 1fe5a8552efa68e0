/*
 * Validates a FeedbackModel with FluentValidation. No two attached files may be equal under the
 * file metadata comparer, and the comments must not be empty.
 */
using LordaLin.Imms.Data.Entities;
using FluentValidation;
using System.Linq;
using LordaLin.Imms.Models.Validators.EqualityComparers;

namespace LordaLin.Imms.Models.Validators
{
    /// <summary>
    /// Validator for the <see cref="FeedbackModel"/> class.
    /// </summary>
    public sealed class FeedbackModelValidator : AbstractValidator<FeedbackModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FeedbackModelValidator"/> class.
        /// </summary>
        public FeedbackModelValidator()
        {
            // The predicate ignores the current element and checks the whole list, so one
            // duplicate pair makes every file entry report the message.
            RuleForEach(model => model.Files)
                .Must((model, _) =>
                {
                    // Each file is compared only with the files after it, so files A, B, A' where
                    // A equals A' fail at index 0.
                    return !model.Files.Where((x, i) => model.Files.Skip(i + 1).Any(y => FileMetaDataEqualityComparer.Instance.Equals(x, y))).Any();
                })
                .WithMessage(AppResources.PropertyNameDashCannotUploadDuplicateFile);
            // Null or "" fails here, but whitespace-only text passes.
            RuleFor(model => model.Comments)
                .Must(comment => !string.IsNullOrEmpty(comment))
                .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
            return;
        }
    }
}
