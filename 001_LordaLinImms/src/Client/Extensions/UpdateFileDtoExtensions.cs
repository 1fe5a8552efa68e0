/*
 * Builds a multi-line diagnostic string for an UpdateFile_DTO, with one labeled line per field
 * that has meaningful content. Blank strings, empty collections, a non-positive size and an empty
 * digest are left out. Metadata fields appear only when metadata is present.
 */
using System.Text;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Client.Extensions;

public static class UpdateFileDtoExtensions
{
    public static string GetDebugStringRepresentation(this UpdateFile_DTO updateFileDto)
    {
        // The header line is always present, so the result is never empty even when every field is
        // blank.
        var builder = new StringBuilder("UpdateFileDto: ").AppendLine();

        if (!string.IsNullOrWhiteSpace(updateFileDto.FileName))
        {
            builder.AppendLine($"FileName: {updateFileDto.FileName}");
        }

        if (!string.IsNullOrWhiteSpace(updateFileDto.Uuid))
        {
            builder.AppendLine($"Uuid: {updateFileDto.Uuid}");
        }

        if (updateFileDto.Thumbnails is { Count: > 0 })
        {
            builder.AppendLine($"Thumbnail Count: {updateFileDto.Thumbnails.Count}");
        }

        // Without metadata, the text ends after the file name, Uuid and thumbnail count lines.
        if (updateFileDto.MetaData is not { } metaData)
        {
            return builder.ToString();
        }

        // The metadata Id is written unconditionally, unlike every other field.
        builder.AppendLine($"MetaData Id: {metaData.Id}");

        if (metaData.Size > 0)
        {
            builder.AppendLine($"FileSize: {metaData.Size}");
        }

        if (!string.IsNullOrWhiteSpace(metaData.ContentType))
        {
            builder.AppendLine($"ContentType: {metaData.ContentType}");
        }

        if (!string.IsNullOrWhiteSpace(metaData.OriginalName))
        {
            builder.AppendLine($"OriginalName: {metaData.OriginalName}");
        }

        if (metaData.Digest is { Length: > 0 })
        {
            // The digest bytes appear as uppercase hexadecimal, two characters per byte.
            builder.AppendLine($"Digest: {Convert.ToHexString(metaData.Digest)}");
        }

        return builder.ToString();
    }
}
