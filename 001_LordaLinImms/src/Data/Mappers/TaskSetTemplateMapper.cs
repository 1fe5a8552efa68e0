/*
 * Copies a task set template between its client DTO and its data entity, with one method for each
 * direction. Each method first runs TemplateBasedEntityMapper for the inherited fields and
 * TemplateId. It then copies text and timestamps as they are and passes users, the state machine
 * and every collection element to the supplied IMapper. Collections become an ObservableHashSet on
 * the entity side and an array on the DTO side.
 */
using System.Linq;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace LordaLin.Imms.Data.Mappers;

internal static class TaskSetTemplateMapper
{
    internal static TaskSetTemplate Map(
        TaskSetTemplate_DTO input,
        TaskSetTemplate output,
        IMapper mapper)
    {
        TemplateBasedEntityMapper.Map(input, output, mapper);
        // The null-conditional leaves the entity collection null when the DTO has none. Otherwise
        // the mapped elements are gathered into an ObservableHashSet, which keeps only one of any
        // elements that compare equal.
        output.AttributeChoices = input.AttributeChoices?.Map<TaskSetTemplateAttributeChoice>(mapper).ToObservableHashSet();
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User>(input.CreatedBy);
        output.Description = input.Description;
        output.EntityStates = input.EntityStates?.Map<TaskSetEntityStateLink>(mapper).ToObservableHashSet();
        output.Name = input.Name;
        output.NoValueAttributes = input.NoValueAttributes?.Map<TaskSetTemplateNoValueAttribute>(mapper).ToObservableHashSet();
        output.StateMachine = mapper.Map<EntityStateMachine>(input.StateMachine);
        output.TaskSetTemplateInstances = input.TaskSetTemplateInstances?.Map<TaskSet>(mapper).ToObservableHashSet();
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User>(input.UpdatedBy);
        return output;
    }

    internal static TaskSetTemplate_DTO Map(
        TaskSetTemplate input,
        TaskSetTemplate_DTO output,
        IMapper mapper)
    {
        TemplateBasedEntityMapper.Map(input, output, mapper);
        // The same null rule applies as in the other direction, but the result is an array whose
        // order follows the entity set's enumeration.
        output.AttributeChoices = input.AttributeChoices?.Map<TaskSetTemplateAttributeChoice_DTO>(mapper).ToArray();
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User_DTO>(input.CreatedBy);
        output.Description = input.Description;
        output.EntityStates = input.EntityStates?.Map<TaskSetEntityStateLink_DTO>(mapper).ToArray();
        output.Name = input.Name;
        output.NoValueAttributes = input.NoValueAttributes?.Map<TaskSetTemplateNoValueAttribute_DTO>(mapper).ToArray();
        output.StateMachine = mapper.Map<EntityStateMachine_DTO>(input.StateMachine);
        output.TaskSetTemplateInstances = input.TaskSetTemplateInstances?.Map<TaskSet_DTO>(mapper).ToArray();
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User_DTO>(input.UpdatedBy);
        return output;
    }
}
