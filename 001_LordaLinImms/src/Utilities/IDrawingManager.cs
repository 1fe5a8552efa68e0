/*
 * Contract for storing, checking, loading and removing downloaded drawing files by drawing id.
 */
using System.Diagnostics.CodeAnalysis;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

public interface IDrawingManager
{
    Task Save(long drawingId, Stream stream, byte[] hash, CancellationToken ct = default);
    bool Exists(long drawingId);
    IReadOnlySet<long> GetExistingDrawingIds();
    void Remove(IEnumerable<long> drawingIds);
    Task Parse(long drawingId, CancellationToken ct = default);
    bool DigestMatch(long drawingId, byte[] hash);
    Task<SplnxDocumentModel?> LoadDocument(long drawingSyncId, bool loadImage = true, bool forceLoadImage = false, CancellationToken ct = default);
    Task<byte[]?> LoadThumbnail(long drawingSyncId, CancellationToken ct = default);
    int GetSplnxFilesCount();
    /// <summary>
    /// This default body derives the answer from the count; DrawingManager supplies its own public
    /// HasSplnxFiles, which replaces it.
    /// </summary>
    public bool HasSplnxFiles() => GetSplnxFilesCount() is not 0;
}
