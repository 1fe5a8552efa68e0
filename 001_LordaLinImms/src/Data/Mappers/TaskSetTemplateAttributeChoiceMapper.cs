/*
 * Converts TaskSetTemplateAttributeChoice between DTO and entity. Beyond the base members, only
 * its two references are mapped: the attribute choice and the task set template.
 */
namespace LordaLin.Imms.Data.Mappers {
    internal static class TaskSetTemplateAttributeChoiceMapper {
        internal static Entities.TaskSetTemplateAttributeChoice Map(Client.TaskSetTemplateAttributeChoice_DTO input, Entities.TaskSetTemplateAttributeChoice output, IMapper mapper) {
            EntityWithIdMapper.Map(input, output, mapper);
            // Both references are converted through mapper to the target side's types rather than
            // assigned directly.
            output.AttributeChoice = mapper.Map<Entities.AttributeChoice>(input.AttributeChoice);
            output.TaskSetTemplate = mapper.Map<Entities.TaskSetTemplate>(input.TaskSetTemplate);
            return output;
        }
        internal static Client.TaskSetTemplateAttributeChoice_DTO Map(Entities.TaskSetTemplateAttributeChoice input, Client.TaskSetTemplateAttributeChoice_DTO output, IMapper mapper) {
            EntityWithIdMapper.Map(input, output, mapper);
            output.AttributeChoice = mapper.Map<Client.AttributeChoice_DTO>(input.AttributeChoice);
            output.TaskSetTemplate = mapper.Map<Client.TaskSetTemplate_DTO>(input.TaskSetTemplate);
            return output;
        }
    }
}
