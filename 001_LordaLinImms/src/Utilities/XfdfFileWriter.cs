/*
 * Writes an XFDF string to a file as UTF-8 without a byte order mark, replacing any existing file.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities;

public static class XfdfFileWriter
{
    public static Task WriteAsync(
        string path,
        string xfdf,
        CancellationToken ct = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        ArgumentNullException.ThrowIfNull(xfdf);

        return File.WriteAllTextAsync(path, xfdf, Utf8WithoutByteOrderMark, ct);
    }

    /// <summary>
    /// With no byte order mark, the file starts with the xfdf text itself.
    /// </summary>
    private static readonly Encoding Utf8WithoutByteOrderMark = new UTF8Encoding(
        encoderShouldEmitUTF8Identifier: false);
}
