/*
 * Converts a subscription category option between its DTO and entity forms, one method per
 * direction. Each method fills the output it is given and returns that same instance, so the
 * caller can pass either a new object or an existing one.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRSubscriptionSRCategoryMapper
{
    internal static SRSubscriptionSRCategory Map(
        SRSubscriptionSRCategory_DTO input,
        SRSubscriptionSRCategory output,
        IMapper mapper)
    {
        SRSubscriptionOptionMapper.Map(input, output, mapper);

        output.Category = mapper.Map<SRCategory>(input.Category);

        return output;
    }

    internal static SRSubscriptionSRCategory_DTO Map(
        SRSubscriptionSRCategory input,
        SRSubscriptionSRCategory_DTO output,
        IMapper mapper)
    {
        SRSubscriptionOptionMapper.Map(input, output, mapper);

        output.Category = mapper.Map<SRCategory_DTO>(input.Category);

        return output;
    }
}
