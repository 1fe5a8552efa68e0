/*
 * Maps an update-file thumbnail in both directions. ThumbnailMapper fills the shared thumbnail
 * fields, and then the owning update file is mapped through the IMapper.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class UpdateFileThumbnailMapper
{
  internal static LordaLin.Imms.Data.Entities.UpdateFileThumbnail Map(
    LordaLin.Imms.Client.UpdateFileThumbnail_DTO input,
    LordaLin.Imms.Data.Entities.UpdateFileThumbnail output, 
    IMapper mapper)
  {
    ThumbnailMapper.Map(input, output, mapper);
    // UpdateFileMapper maps that file's Thumbnails in turn, so this reference and that list point
    // at each other.
    output.ThumbnailFor = mapper.Map<LordaLin.Imms.Data.Entities.UpdateFile>(input.ThumbnailFor);
    return output;
  }

  internal static LordaLin.Imms.Client.UpdateFileThumbnail_DTO Map(
    LordaLin.Imms.Data.Entities.UpdateFileThumbnail input,
    LordaLin.Imms.Client.UpdateFileThumbnail_DTO output, 
    IMapper mapper)
  {
    ThumbnailMapper.Map(input, output, mapper);
    output.ThumbnailFor = mapper.Map<LordaLin.Imms.Client.UpdateFile_DTO>(input.ThumbnailFor);
    return output;
  }
} // class
