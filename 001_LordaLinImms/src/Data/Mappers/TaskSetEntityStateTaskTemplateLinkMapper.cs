/*
 * Converts TaskSetEntityStateTaskTemplateLink between DTO and entity. After the base members,
 * Optional and Repeating are copied directly. The Preconditions collection becomes an
 * ObservableHashSet or an array, with null kept as null. The owning link and the template are
 * converted through mapper.
 */
using System.Linq;

namespace LordaLin.Imms.Data.Mappers {
    internal static class TaskSetEntityStateTaskTemplateLinkMapper {
        internal static Entities.TaskSetEntityStateTaskTemplateLink Map(Client.TaskSetEntityStateTaskTemplateLink_DTO input, Entities.TaskSetEntityStateTaskTemplateLink output, IMapper mapper) {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Optional = input.Optional;
            output.Preconditions = input.Preconditions?.Map<Entities.TaskToTaskTemplatePrecondition>(mapper).ToObservableHashSet();
            output.Repeating = input.Repeating;
            output.TaskSetEntityState = mapper.Map<Entities.TaskSetEntityStateLink>(input.TaskSetEntityState);
            // The template is converted as ImmsTaskTemplate or ImmsTaskTemplate_DTO, a different
            // target type from the TaskTemplate that TaskMapper uses.
            output.TaskTemplate = mapper.Map<Entities.ImmsTaskTemplate>(input.TaskTemplate);
            return output;
        }
        internal static Client.TaskSetEntityStateTaskTemplateLink_DTO Map(Entities.TaskSetEntityStateTaskTemplateLink input, Client.TaskSetEntityStateTaskTemplateLink_DTO output, IMapper mapper) {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Optional = input.Optional;
            output.Preconditions = input.Preconditions?.Map<Client.TaskToTaskTemplatePrecondition_DTO>(mapper).ToArray();
            output.Repeating = input.Repeating;
            output.TaskSetEntityState = mapper.Map<Client.TaskSetEntityStateLink_DTO>(input.TaskSetEntityState);
            output.TaskTemplate = mapper.Map<Client.ImmsTaskTemplate_DTO>(input.TaskTemplate);
            return output;
        }
    }
}
