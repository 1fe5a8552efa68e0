/*
 * Maps an update file between its client DTO and its data entity: file name, Uuid, metadata,
 * thumbnails and the owning update. Scalars are copied, single references go through the IMapper,
 * and the thumbnails are mapped item by item. Toward the entity they become an observable hash
 * set, and toward the client an array.
 */
namespace LordaLin.Imms.Data.Mappers;

using System.Linq;

internal static class UpdateFileMapper
{
  internal static LordaLin.Imms.Data.Entities.UpdateFile Map(
    LordaLin.Imms.Client.UpdateFile_DTO input,
    LordaLin.Imms.Data.Entities.UpdateFile output, 
    IMapper mapper)
  {
    EntityWithIdMapper.Map(input, output, mapper);
    output.FileName = input.FileName;
    output.MetaData = mapper.Map<LordaLin.Imms.Data.Entities.FileMetaData>(input.MetaData);
    // The ?. keeps a null Thumbnails as null, so the output's collection is replaced by null, not
    // emptied.
    output.Thumbnails = input.Thumbnails
      ?.Map<LordaLin.Imms.Data.Entities.UpdateFileThumbnail>(mapper).ToObservableHashSet();
    output.Update = mapper.Map<LordaLin.Imms.Data.Entities.EntityUpdate>(input.Update);
    output.Uuid = input.Uuid;
    return output;
  }

  internal static LordaLin.Imms.Client.UpdateFile_DTO Map(
    LordaLin.Imms.Data.Entities.UpdateFile input,
    LordaLin.Imms.Client.UpdateFile_DTO output, 
    IMapper mapper)
  {
    EntityWithIdMapper.Map(input, output, mapper);
    output.FileName = input.FileName;
    output.MetaData = mapper.Map<LordaLin.Imms.Client.FileMetaData_DTO>(input.MetaData);
    output.Thumbnails = input.Thumbnails?.Map<LordaLin.Imms.Client.UpdateFileThumbnail_DTO>(mapper).ToArray();
    output.Update = mapper.Map<LordaLin.Imms.Client.EntityUpdate_DTO>(input.Update);
    output.Uuid = input.Uuid;
    return output;
  }
} // class
