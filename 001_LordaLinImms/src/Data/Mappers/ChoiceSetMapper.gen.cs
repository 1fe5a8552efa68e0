/*
 * Maps a choice set between DTO and entity forms. EntityWithIdMapper copies the identity members,
 * the scalar fields are assigned directly, and the Values collection is mapped element by element
 * through the IMapper.
 */
namespace LordaLin.Imms.Data.Mappers
{
    using System.Linq;
    using LordaLin.Imms.Client;

    internal static class ChoiceSetMapper
    {
        internal static LordaLin.Imms.Data.Entities.ChoiceSet Map(ChoiceSet_DTO input, LordaLin.Imms.Data.Entities.ChoiceSet output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Description = input.Description;
            output.Name = input.Name;
            output.Ordinal = input.Ordinal;
            output.Uuid = input.Uuid;
            // A null Values is left null by the ?. operator rather than turned into an empty set.
            // Otherwise the entity receives an observable hash set, while the DTO direction below
            // produces an array.
            output.Values = input.Values?.Map<LordaLin.Imms.Data.Entities.ChoiceSetValue>(mapper).ToObservableHashSet();
            return output;
        }

        internal static ChoiceSet_DTO Map(LordaLin.Imms.Data.Entities.ChoiceSet input, ChoiceSet_DTO output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Description = input.Description;
            output.Name = input.Name;
            output.Ordinal = input.Ordinal;
            output.Uuid = input.Uuid;
            output.Values = input.Values?.Map<ChoiceSetValue_DTO>(mapper).ToArray();
            return output;
        }
    }
}
