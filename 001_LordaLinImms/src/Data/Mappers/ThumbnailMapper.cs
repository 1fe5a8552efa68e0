/*
 * Maps thumbnail records in both directions. After EntityWithIdMapper fills the inherited fields,
 * the file name, height and width are copied as they are, with no checks. The file metadata is
 * converted through IMapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class ThumbnailMapper
{
    internal static Thumbnail Map(
        Thumbnail_DTO input,
        Thumbnail output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.FileMetaData = mapper.Map<FileMetaData>(input.FileMetaData);
        output.FileName = input.FileName;
        output.Height = input.Height;
        output.Width = input.Width;
        return output;
    }

    internal static Thumbnail_DTO Map(
        Thumbnail input,
        Thumbnail_DTO output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.FileMetaData = mapper.Map<FileMetaData_DTO>(input.FileMetaData);
        output.FileName = input.FileName;
        output.Height = input.Height;
        output.Width = input.Width;
        return output;
    }
}
