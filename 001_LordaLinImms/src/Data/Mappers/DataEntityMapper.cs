/*
 * Carries identity between DTOs and data entities through SyncId, in both directions, when the DTO
 * implements IHasId.
 */
namespace LordaLin.Imms.Data.Mappers;
internal static class DataEntityMapper
{
    internal static DataEntity Map(Client.IClassCode input, DataEntity output, IMapper mapper)
    {
        if (input is Client.IHasId source)
        {
            output.SyncId = source.Id;
        }
        return output;
    }

    internal static Client.IClassCode Map(DataEntity input, Client.IClassCode output, IMapper mapper)
    {
        if (output is Client.IHasId target)
        {
            // A null SyncId leaves the DTO's existing Id unchanged rather than overwriting it.
            if (input.SyncId.HasValue)
            {
                target.Id = input.SyncId.Value;
            }
        }
        return output;
    }
}
