using LordaLin.Imms.Diagnostics;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Helpers that build annotation content and store it through IAnnotationsProvider.
/// </summary>
public static class AnnotationsProviderExtensions
{
    /// <summary>
    /// Generates a new text file with the provided <paramref name="contents" />
    /// and saves as an annotation, using
    /// <see cref="IAnnotationsProvider.Save(AnnotationType,Stream,CancellationToken)" />.
    /// </summary>
    /// <param name="annotationsProvider"></param>
    /// <param name="contents">Contents to add to the text file.</param>
    /// <returns>
    /// Identification GUID if successful, otherwise <c>null</c>.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// Thrown if <paramref name="annotationsProvider" /> is <c>null</c>.
    /// </exception>
    /// <exception cref="Exception">
    /// Thrown if saving the text file fails.
    /// </exception>
    public static async Task<Guid?> GenerateTextFileAsync(
        this IAnnotationsProvider annotationsProvider,
        string contents)
    {
        ArgumentNullException.ThrowIfNull(annotationsProvider, nameof(annotationsProvider));

        // Blank or whitespace-only contents produce no file and a null id.
        if (string.IsNullOrWhiteSpace(contents))
            return null;

        using MemoryStream stream = new();
        // The writer is disposed before the memory stream, so the stream stays open while Save
        // reads it.
        await using StreamWriter writer = new(stream);

        try
        {
            await writer.WriteAsync(contents);
            // Flushing pushes buffered text into the memory stream; without it the saved file
            // could be empty.
            await writer.FlushAsync();
            // Rewinding lets Save copy the stream from the start rather than from the end after
            // writing.
            stream.Seek(0, SeekOrigin.Begin);
        }
        catch (Exception e)
        {
            e.OnIgnoredException();

            return null;
        }

        return await annotationsProvider.Save(AnnotationType.TextFile, stream);
    }
}
