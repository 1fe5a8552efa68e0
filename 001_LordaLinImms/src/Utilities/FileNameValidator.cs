/*
 * Returns a file name unchanged when it is not blank and holds no character the platform forbids.
 * Otherwise each forbidden character is replaced by an underscore through split and join. For
 * example, "a:b" becomes "a_b" where ':' is invalid, while a whitespace-only name comes back
 * unchanged.
 */
using System.Buffers;
using System.Linq;
using System;
using System.IO;
namespace LordaLin.Imms.Utilities;

public static class FileNameValidator
{
    private static readonly char[] InvalidFileNameChars = Path.GetInvalidFileNameChars();
    private static readonly SearchValues<char> InvalidFileNameCharSearchValues = SearchValues.Create(InvalidFileNameChars);

    public static string GetSafeFilename(string filename) {
        return IsValidName(filename) ? filename : (string.Join("_", filename.Split(InvalidFileNameChars)));
    }

    private static bool IsValidName(string fileName) { 
        return !string.IsNullOrWhiteSpace(fileName) && fileName.AsSpan().IndexOfAny(InvalidFileNameCharSearchValues) < 0; 
    }
}
