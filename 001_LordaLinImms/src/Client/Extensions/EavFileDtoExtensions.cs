/*
 * Builds a multi-line debug text for an EavFile_DTO, writing a labelled line only for fields that
 * hold data and then, if present, the nested Value metadata. Calling it on a null DTO throws
 * NullReferenceException at the first field read.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace LordaLin.Imms.Client.Extensions;

public static class EavFileDtoExtensions
{
    [SuppressMessage("ReSharper","UnusedMethodReturnValue.Global")]
    public static string GetDebugStringRepresentation(this EavFile_DTO updateFileDto)
    {
        StringBuilder sb = new StringBuilder("EavFileDto: ").AppendLine();
        if (!string.IsNullOrWhiteSpace(updateFileDto.FileName))
        {
            sb.AppendLine($"FileName: {updateFileDto.FileName}");
        }

        if (!string.IsNullOrWhiteSpace(updateFileDto.Uuid))
        {
            sb.AppendLine($"Uuid: {updateFileDto.Uuid}");
        }

        // A null Thumbnails list makes this comparison false, so no line is written.
        if (updateFileDto.Thumbnails?.Count > 0)
        {
            sb.AppendLine($"Thumbnail Count: {updateFileDto.Thumbnails.Count}");
        }

        var fileMetaDataDto = updateFileDto.Value;
        
        if (fileMetaDataDto == null)
        {
            return sb.ToString();
        }
        
        // Id is written whenever Value exists, with no check on its value.
        sb.AppendLine($"MetaData Id: {fileMetaDataDto.Id}");
        if (fileMetaDataDto.Size > 0)
        {
            sb.AppendLine($"FileSize: {fileMetaDataDto.Size}");
        }

        if (!string.IsNullOrWhiteSpace(fileMetaDataDto.ContentType))
        {
            sb.AppendLine($"ContentType: {fileMetaDataDto.ContentType}");
        }
        
        if (!string.IsNullOrWhiteSpace(fileMetaDataDto.OriginalName))
        {
            sb.AppendLine($"OriginalName: {fileMetaDataDto.OriginalName}");
        }

        if (fileMetaDataDto.Digest is not { Length: > 0 })
        {
            return sb.ToString();
        }

        // The hex is upper-case, two characters per byte: bytes 0x0A and 0xFF give 0AFF.
        sb.AppendLine($"Digest: {Convert.ToHexString(fileMetaDataDto.Digest)}");

        return sb.ToString();
    }
}
