/*
 * Converts TaskSetEntityStateLink between DTO and entity. After the base members, AutoTransition
 * is copied directly, ScopeState and TaskSetTemplate go through mapper, and the TaskTemplates
 * collection is converted element by element.
 */
using System.Linq;

namespace LordaLin.Imms.Data.Mappers {
    internal static class TaskSetEntityStateLinkMapper {
        internal static Entities.TaskSetEntityStateLink Map(Client.TaskSetEntityStateLink_DTO input, Entities.TaskSetEntityStateLink output, IMapper mapper) {
            EntityWithIdMapper.Map(input, output, mapper);
            output.AutoTransition = input.AutoTransition;
            output.ScopeState = mapper.Map<Entities.EntityState>(input.ScopeState);
            output.TaskSetTemplate = mapper.Map<Entities.TaskSetTemplate>(input.TaskSetTemplate);
            // A null collection stays null. Each element carries a TaskSetEntityState reference
            // back to this link, which its own mapper passes to mapper, giving a two-way link.
            output.TaskTemplates = input.TaskTemplates?.Map<Entities.TaskSetEntityStateTaskTemplateLink>(mapper).ToObservableHashSet();
            return output;
        }
        internal static Client.TaskSetEntityStateLink_DTO Map(Entities.TaskSetEntityStateLink input, Client.TaskSetEntityStateLink_DTO output, IMapper mapper) {
            EntityWithIdMapper.Map(input, output, mapper);
            output.AutoTransition = input.AutoTransition;
            output.ScopeState = mapper.Map<Client.EntityState_DTO>(input.ScopeState);
            output.TaskSetTemplate = mapper.Map<Client.TaskSetTemplate_DTO>(input.TaskSetTemplate);
            output.TaskTemplates = input.TaskTemplates?.Map<Client.TaskSetEntityStateTaskTemplateLink_DTO>(mapper).ToArray();
            return output;
        }
    }
}
