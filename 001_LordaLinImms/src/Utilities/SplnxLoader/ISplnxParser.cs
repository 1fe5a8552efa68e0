using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities.SplnxLoader;

/// <summary>
/// Parses drawing packages into document models.
/// </summary>
internal interface ISplnxParser
{
    /// <summary>Parses file contents into the supplied <see cref="SplnxDocumentModel"/>.</summary>
    /// <remarks>Converted via source generator. Do not modify.</remarks>
    Task Fill(SplnxDocumentModel documentModel, System.IO.Packaging.Package pkg, bool loadImage = true, CancellationToken ct = default);
    
    /// <summary>Parses the thumbnail out of the file.</summary>
    /// <remarks>Converted via source generator. Do not modify.</remarks>
    Task<byte[]?> LoadThumbnailAsync(System.IO.Packaging.Package pkg, CancellationToken ct = default);
}
