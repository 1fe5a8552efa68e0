/*
 * Converts drawing thumbnails between DTO and entity form. ThumbnailMapper copies the fields
 * shared by all thumbnails, and then only the ThumbnailFor reference to the owning drawing is
 * mapped through the IMapper. Each method fills and returns the output it was given.
 */
using LordaLin.Imms.Client;

// ReSharper disable once CheckNamespace
namespace LordaLin.Imms.Data.Mappers
{
    internal static class DrawingThumbnailMapper
    {
        internal static Data.Entities.DrawingThumbnail Map(DrawingThumbnail_DTO input,
            Data.Entities.DrawingThumbnail     output, IMapper mapper)
        {
            ThumbnailMapper.Map(input, output, mapper);
            output.ThumbnailFor = mapper.Map<Data.Entities.Drawing>(input.ThumbnailFor);
            return output;
        }

        internal static DrawingThumbnail_DTO Map(Data.Entities.DrawingThumbnail input, DrawingThumbnail_DTO output, IMapper mapper)
        {
            ThumbnailMapper.Map(input, output, mapper);
            output.ThumbnailFor = mapper.Map<Drawing_DTO>(input.ThumbnailFor);
            return output;
        }
    }
}
