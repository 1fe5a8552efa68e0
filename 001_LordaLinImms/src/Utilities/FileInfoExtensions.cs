/*
 * Reads a file's text, returning null for a null FileInfo, a missing file or any read failure.
 */
using LordaLin.Imms.Diagnostics;
using System;
using System.IO;
namespace LordaLin.Imms.Utilities;

public static class FileInfoExtensions
{
    public static string? TryReadAllText(this FileInfo fileInfo)
    {
        if (fileInfo is null || !File.Exists(fileInfo.FullName))
        {
            return null;
        }

        try
        {
            return File.ReadAllText(fileInfo.FullName);
        }
        catch (Exception ex)
        {
            ExceptionHandler.OnIgnoredException(ex);
            return null;
        }
    }
}
