/*
 * Treats two file metadata objects as equal when their digests are equal byte by byte. Names and
 * content types are ignored, so a file uploaded twice under different names counts as a duplicate.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models.Validators.EqualityComparers;

public sealed class FileMetaDataEqualityComparer : EqualityComparer<FileMetaData>
{
    public static readonly IEqualityComparer<FileMetaData> Instance = new FileMetaDataEqualityComparer();

    public override bool Equals(FileMetaData x, FileMetaData y)
    {
        if (ReferenceEquals(x, y))
            return true;

        if (x is null || y is null)
            return false;

        return ReferenceEquals(x, y) || AreEqual(x, y);
    }

    private static bool AreEqual(FileMetaData lhsValue, FileMetaData rhsValue)
    {
        return StructuralEqualityComparer<byte[]>.Default.Equals(lhsValue.Digest, rhsValue.Digest);
    }

    public override int GetHashCode(FileMetaData obj)
    {
        // A null object and a null digest both hash to 0. Otherwise the hash covers every digest
        // byte, so equal digests always hash the same.
        if (obj?.Digest is null)
            return 0;

        var hash = new HashCode();
        hash.AddBytes(obj.Digest);
        return hash.ToHashCode();
    }
}
