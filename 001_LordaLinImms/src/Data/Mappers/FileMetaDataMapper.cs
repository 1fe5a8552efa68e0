/*
 * Converts file metadata between the stored FileMetaData and two transfer forms. The
 * FileMetaData_DTO pair does the actual work: EntityWithIdMapper fills the base fields and the
 * owning user goes through the mapper. Content type, digest, size, name, modification time and
 * thumbnail flags are copied directly. The WorkFormDataFileMetaData_MDTO pair reuses that pair
 * through a cast.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

static class FileMetaDataMapper
{
    internal static FileMetaData Map(FileMetaData_DTO input, FileMetaData output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.ContentType = input.ContentType;
        output.Digest = input.Digest;
        output.LastModified = input.LastModified;
        output.OriginalName = input.OriginalName;
        output.Size = input.Size;
        output.ThumbnailGenerationFailed = input.ThumbnailGenerationFailed;
        output.ThumbnailSupported = input.ThumbnailSupported;
        // The owning user is the only field converted through the mapper; the rest are plain
        // copies.
        output.User = mapper.Map<User>(input.User);
        return output;
    }

    internal static FileMetaData_DTO Map(FileMetaData input, FileMetaData_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.ContentType = input.ContentType;
        output.Digest = input.Digest;
        output.LastModified = input.LastModified;
        output.OriginalName = input.OriginalName;
        output.Size = input.Size;
        output.ThumbnailGenerationFailed = input.ThumbnailGenerationFailed;
        output.ThumbnailSupported = input.ThumbnailSupported;
        output.User = mapper.Map<User_DTO>(input.User);
        return output;
    }

    internal static FileMetaData Map(WorkFormDataFileMetaData_MDTO input, FileMetaData output, IMapper mapper)
    {
        // The cast makes overload resolution pick the FileMetaData_DTO overload. Without it, this
        // call would bind to this same method and recurse until the stack overflows.
        Map((FileMetaData_DTO)input, output, mapper);
        return output;
    }

    internal static WorkFormDataFileMetaData_MDTO Map(FileMetaData input, WorkFormDataFileMetaData_MDTO output, IMapper mapper)
    {
        // The same cast on the output side is needed for the same recursion reason.
        Map(input, (FileMetaData_DTO)output, mapper);
        return output;
    }
}
