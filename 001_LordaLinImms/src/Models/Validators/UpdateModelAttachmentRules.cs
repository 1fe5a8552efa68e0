/*
 * Adds attachment rules to any UpdateModel validator. Every entry in Files is checked for an
 * allowed content type and an allowed extension against the database, and the list is checked for
 * duplicate content. Each failing check also writes a readable message into the model's
 * FileErrors, keyed by the file's digest. Callers can therefore show a message per file beside the
 * validator's general message.
 */
using FluentValidation;
using LordaLin.Imms.Models.Validators.EqualityComparers;
using LordaLin.Imms.Utilities;

#pragma warning disable CS1591 //Missing XML comment for publicly visible type or member

namespace LordaLin.Imms.Models.Validators;

public static class UpdateModelAttachmentRules
{
    public static void AddAttachmentRules<TModel>(this AbstractValidator<TModel> validator, DbContext dc) where TModel : UpdateModel
    {
        // dc is not checked here. It is only used once the async rules run.
        ArgumentNullException.ThrowIfNull(validator);

        Should_Have_Valid_File_MetaData(validator, dc);
        Should_Not_Have_Duplicate_File_MetaData(validator);
    }

    private static void Should_Have_Valid_File_MetaData<TModel>(AbstractValidator<TModel> validator, DbContext dc) where TModel : UpdateModel
    {
        validator.RuleForEach(model => model.Files)
            .MustAsync(async (model, file, ct) =>
            {
                var isContentTypeValid = await FileValidator.ValidateContentTypeAsync(dc, file, ct);

                // Keyed by digest, so when both the content type and the extension checks fail for
                // one file, only one message per digest survives.
                if (!isContentTypeValid)
                    model.FileErrors[file.Digest] = string.Format(AppResources.FileContentTypeIsNotAllowed, file.ContentType);

                return isContentTypeValid;
            })
            .WithName(AppResources.Files)
            .WithMessage(AppResources.PropertyNameDashContentTypeIsNotAllowed);

        validator.RuleForEach(model => model.Files)
            .MustAsync(async (model, file, ct) =>
            {
                var isExtensionValid = await FileValidator.ValidateExtensionAsync(dc, file, ct);

                if (!isExtensionValid)
                    model.FileErrors[file.Digest] = string.Format(AppResources.FileExtensionIsNotAllowed, FileValidator.GetFileExtension(file));

                return isExtensionValid;
            })
            .WithName(AppResources.Files)
            .WithMessage(AppResources.PropertyNameDashExtensionIsNotAllowed);
    }

    /// <summary>
    /// Declared with this, but called above as a plain static method.
    /// </summary>
    private static void Should_Not_Have_Duplicate_File_MetaData<TModel>(this AbstractValidator<TModel> validator) where TModel : UpdateModel
    {
        // The predicate ignores its element and scans the whole list, so it runs once per file.
        // When any duplicate exists, every file fails with the same message. The lazy Where and
        // the outer Any stop at the first file that has a later copy. For example, with files A,
        // B, A2 where A2 has A's digest, FileErrors gets only A's digest, with A's and A2's names.
        validator.RuleForEach(model => model.Files)
            .Must((model, _) => !model.Files.Where((x, i) => model.Files.Skip(i + 1).Any(y =>
                {
                    var isEqual = FileMetaDataEqualityComparer.Instance.Equals(x, y);

                    if (isEqual)
                        model.FileErrors[x.Digest] = string.Format(AppResources.XAndYAreDuplicates, x.OriginalName, y.OriginalName);

                    return isEqual;
                }))
                .Any())
            .WithName(AppResources.Files)
            .WithMessage(AppResources.PropertyNameDashCannotUploadDuplicateFileForTheUpdate);
    }
}
