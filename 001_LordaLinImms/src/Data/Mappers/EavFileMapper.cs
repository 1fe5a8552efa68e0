/*
 * Maps file-typed EAV values after EavValueMapper has set the shared fields. FileName is copied,
 * Value (the file's metadata reference) is converted through the IMapper, and the thumbnail
 * collection is mapped element by element.
 */
using System.Linq;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class EavFileMapper
    {
        internal static Data.Entities.EavFile Map(EavFile_DTO input, Data.Entities.EavFile output, IMapper mapper)
        {
            EavValueMapper.Map(input, output, mapper);
            output.FileName = input.FileName;
            // A null Thumbnails collection stays null. The entity side gets an observable hash
            // set, and the DTO side gets an array.
            output.Thumbnails = input.Thumbnails?.Map<Data.Entities.EavFileThumbnail>(mapper).ToObservableHashSet();
            output.Value = mapper.Map<Data.Entities.FileMetaData>(input.Value);
            return output;
        }

        internal static EavFile_DTO Map(Data.Entities.EavFile input, EavFile_DTO output, IMapper mapper)
        {
            EavValueMapper.Map(input, output, mapper);
            output.FileName = input.FileName;
            output.Thumbnails = input.Thumbnails?.Map<EavFileThumbnail_DTO>(mapper).ToArray();
            output.Value = mapper.Map<FileMetaData_DTO>(input.Value);
            return output;
        }
    }
}
