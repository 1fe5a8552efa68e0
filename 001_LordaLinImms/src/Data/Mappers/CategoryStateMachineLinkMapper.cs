/*
 * Copies a link between a category and a state machine in both directions. The methods are generic
 * over the concrete entity classes at each end of the link. EntityWithIdMapper handles the base
 * part first, then Category and Machine are converted through the mapper.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class CategoryStateMachineLinkMapper {
    /// <summary>
    /// The caller's type arguments decide which concrete category and state machine entity types
    /// the mapper is asked to produce.
    /// </summary>
    internal static Entities.CategoryStateMachineLink<TEntityStateMachine, TEntityCategory> Map<TEntityStateMachine, TEntityCategory>(Client.CategoryStateMachineLink_DTO input, Entities.CategoryStateMachineLink<TEntityStateMachine, TEntityCategory> output, IMapper mapper)
    where TEntityStateMachine : Entities.EntityStateMachine
    where TEntityCategory : Entities.EntityCategory {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Category = mapper.Map<TEntityCategory>(input.Category);
        output.Machine = mapper.Map<TEntityStateMachine>(input.Machine);

        return output;
    }

    internal static Client.CategoryStateMachineLink_DTO Map<TEntityStateMachine, TEntityCategory>(Entities.CategoryStateMachineLink<TEntityStateMachine, TEntityCategory> input, Client.CategoryStateMachineLink_DTO output, IMapper mapper)
    where TEntityStateMachine : Entities.EntityStateMachine
    where TEntityCategory : Entities.EntityCategory {
        EntityWithIdMapper.Map(input, output, mapper);

        // Toward the DTO, both ends map to the general EntityCategory_DTO and
        // EntityStateMachine_DTO, so the concrete type arguments are not carried into the DTO.
        output.Category = mapper.Map<Client.EntityCategory_DTO>(input.Category);
        output.Machine = mapper.Map<Client.EntityStateMachine_DTO>(input.Machine);

        return output;
    }
}
