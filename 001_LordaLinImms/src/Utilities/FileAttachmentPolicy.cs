/*
 * Flags a path whose extension is .exe or .jar, compared ignoring case. A null, empty or
 * whitespace path is never flagged.
 */
using System.Linq;
using System.Collections.Generic;
using System;
using System.IO;
namespace LordaLin.Imms.Utilities;

public static class FileAttachmentPolicy
{
    private static readonly HashSet<string> UnsupportedExecutableExtensions = new (StringComparer.OrdinalIgnoreCase)
    {
        ".exe",
        ".jar"
    };

    public static bool IsUnsupportedExecutableExtension(string? filePath)
    {
        return !string.IsNullOrWhiteSpace(filePath)
               && UnsupportedExecutableExtensions.Contains(Path.GetExtension(filePath));
    }
}
