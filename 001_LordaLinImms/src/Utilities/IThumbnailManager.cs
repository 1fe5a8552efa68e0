/*
 * Declares async creation of thumbnails for a collection of FileMetaData entities.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Utilities
{
    public interface IThumbnailManager
    {
        Task CreateThumbnailsAsync(ICollection<FileMetaData> fileMetaData, CancellationToken ct = default);
    }
}
