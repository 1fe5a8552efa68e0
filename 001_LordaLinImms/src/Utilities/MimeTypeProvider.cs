/*
 * Works out which MIME types are accepted for files, using the instance settings read through the
 * data-action executor. If there are no settings, or the file-type settings are undefined, it
 * returns an empty set. Otherwise it starts from every value in MimeTypes.Mappings, keeps only the
 * allowed list if one is given, and then removes the prohibited list.
 */
using System.Collections.Immutable;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Queries;

namespace LordaLin.Imms.Utilities
{
    /// <summary>
    /// MIME 类型提供器的实现。
    /// </summary>
    public sealed class MimeTypeProvider : IMimeTypeProvider
    {
        readonly IDataActionExecutor dataActionExecutor;

        /// <summary>
        /// 构造 <see cref="MimeTypeProvider"/> 类型的实例。
        /// </summary>
        public MimeTypeProvider(IDataActionExecutor dataActionExecutor)
        {
            this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        }

        /// <inheritdoc />
        public async Task<IEnumerable<string>> GetValidMimeTypes(CancellationToken ct = default)
        {
            var fileTypeSettings = await dataActionExecutor.Run(async (dc, ct)
                => (await dc.GetInstanceSettingAsync(ct))?.FileTypes, ct);

            if (fileTypeSettings is null || !fileTypeSettings.Defined)
                return ImmutableHashSet<string>.Empty;

            var mimeTypes = MimeTypes.Mappings.Values.ToHashSet();

            // The lists are split on commas without trimming, so a space after a comma stays part
            // of the next entry and must match exactly.
            var allowedMimeTypes = !string.IsNullOrWhiteSpace(fileTypeSettings.AllowContentTypes)
                ? fileTypeSettings.AllowContentTypes.Split(',').ToHashSet()
                : null;
            var prohibitedMimeTypes = !string.IsNullOrWhiteSpace(fileTypeSettings.ProhibitContentTypes)
                ? fileTypeSettings.ProhibitContentTypes.Split(',').ToHashSet()
                : null;

            if (allowedMimeTypes is not null)
                mimeTypes.IntersectWith(allowedMimeTypes);

            // Prohibition is applied last and wins. For example, allowing "image/png,image/jpeg"
            // and prohibiting "image/jpeg" leaves image/png.
            if (prohibitedMimeTypes is not null)
                mimeTypes.ExceptWith(prohibitedMimeTypes);

            return mimeTypes;
        }
    }
}
