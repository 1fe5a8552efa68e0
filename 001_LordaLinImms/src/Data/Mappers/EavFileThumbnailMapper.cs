/*
 * Maps thumbnails of EAV files in both directions. ThumbnailMapper fills the fields common to all
 * thumbnails, and then the ThumbnailFor reference to the owning EavFile is converted through the
 * IMapper. It follows the same pattern as DrawingThumbnailMapper and differs only in the owner
 * type.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class EavFileThumbnailMapper
    {
        internal static Data.Entities.EavFileThumbnail Map(EavFileThumbnail_DTO input, 
                                                           Data.Entities.EavFileThumbnail output, 
                                                           IMapper mapper)
        {
            ThumbnailMapper.Map(input, output, mapper);
            output.ThumbnailFor = mapper.Map<Data.Entities.EavFile>(input.ThumbnailFor);
            return output;
        }

        internal static EavFileThumbnail_DTO Map(Data.Entities.EavFileThumbnail input, 
                                                 EavFileThumbnail_DTO output, 
                                                 IMapper mapper)
        {
            ThumbnailMapper.Map(input, output, mapper);
            output.ThumbnailFor = mapper.Map<EavFile_DTO>(input.ThumbnailFor);
            return output;
        }
    }
}
