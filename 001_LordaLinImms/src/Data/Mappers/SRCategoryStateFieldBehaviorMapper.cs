/*
 * Maps SRCategoryStateFieldBehavior, a field behaviour that carries both an SRState and an
 * SRStateMachineLink, between entity and client DTO. Identity members come from
 * EntityWithIdMapper, Behavior and Field are copied directly, and State and StateMachineLink are
 * each converted through the mapper as separate references.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class SRCategoryStateFieldBehaviorMapper
{
    public static SRCategoryStateFieldBehavior Map(SRCategoryStateFieldBehavior_DTO input, SRCategoryStateFieldBehavior output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Behavior = input.Behavior;
        output.Field = input.Field;
        output.State = mapper.Map<Data.Entities.SRState>(input.State);
        output.StateMachineLink = mapper.Map<Data.Entities.SRStateMachineLink>(input.StateMachineLink);
        return output;
    }

    public static SRCategoryStateFieldBehavior_DTO Map(SRCategoryStateFieldBehavior input, SRCategoryStateFieldBehavior_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Behavior = input.Behavior;
        output.Field = input.Field;
        output.State = mapper.Map<Client.SRState_DTO>(input.State);
        output.StateMachineLink = mapper.Map<Client.SRStateMachineLink_DTO>(input.StateMachineLink);
        return output;
    }
}
