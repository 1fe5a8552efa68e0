/*
 * Maps the Version string from package metadata to a parser and creates a new instance on each
 * call. Versions 1.3, 1.4 and 1.5 share the V3 parser, and any other value, including null, throws
 * FileFormatException.
 */
using System;
using System.IO;

namespace LordaLin.Imms.Utilities.SplnxLoader;

internal static class SplnxParserSelector
{
    public static ISplnxParser GetParser(PackageMetadata metadata)
    {
        if (metadata == null)
        {
            throw new ArgumentNullException(nameof(metadata));
        }

        return metadata.Version switch
        {
            "1.1" => new SplnxPackageParserV1(),
            "1.2" => new SplnxPackageParserV2(),
            "1.3" => new SplnxPackageParserV3(),
            "1.4" => new SplnxPackageParserV3(),
            "1.5" => new SplnxPackageParserV3(),
            _ => throw new FileFormatException("Can't select appropriate parser for selected package")
        };
    }
}
