/*
 * Maps a rule's locations where the DTO side holds plain Location_DTO values and the entity side
 * holds PMRuleLocation link rows.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;

namespace LordaLin.Imms.Data.Mappers;

internal static class PMRuleLocationMapper
{
    internal static PMRuleLocation Map(Location_DTO input, PMRuleLocation output, IMapper mapper)
    {
        // The rule comes from the parent mapping context, so this mapping only works while nested
        // inside a PMRule mapping.
        output.Rule = (PMRule)mapper.Context.Parent!.Output!;
        output.Location = mapper.Map<Location>(input);
        return output;
    }

    internal static Location_DTO Map(PMRuleLocation input, Location_DTO output, IMapper mapper)
    {
        return mapper.Map<LordaLin.Imms.Data.Entities.Location, Location_DTO>(input.Location, output);
    }

    /// <summary>
    /// Pairing the parent rule with the location gives the same location under two rules two
    /// distinct keys.
    /// </summary>
    internal static object MapCompositeKey(Location_DTO input, MappingContext context)
    {
        return UniqueKey.CompositeOf(
            UniqueKey.Of((PMRule_DTO)context.Parent!.Input!),
            UniqueKey.Of(input));
    }
}
