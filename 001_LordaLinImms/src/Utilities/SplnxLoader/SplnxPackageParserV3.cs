/*
 * Extends the V2 parser with a thumbnail read as raw PNG bytes from the standard package thumbnail
 * relationship, the one SplnxWriter writes; the result is null when the package has none.
 */
using System.IO.Packaging;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities.SplnxLoader;

internal class SplnxPackageParserV3 : SplnxPackageParserV2
{
    private const string ThumbnailRelType = "http://schemas.openxmlformats.org/package/2006/relationships/metadata/thumbnail";

    public override Task<byte[]?> LoadThumbnailAsync(Package pkg, CancellationToken ct = default) => LoadPngAsync(pkg, ThumbnailRelType, ct);
}
