/*
 * Copies a task template between DTO and entity in both directions. TemplateBasedEntityMapper runs
 * first for the inherited fields and TemplateId. Flags, durations, crew size, ordering, color and
 * audit timestamps are then copied as they are, while users, permission, type and collection
 * elements are converted through IMapper. Entity collections are rebuilt as ObservableHashSet and
 * DTO collections as arrays, and a null collection on the source stays null on the target.
 */
using System;
using System.Linq;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace LordaLin.Imms.Data.Mappers;
using Task = LordaLin.Imms.Data.Entities.Task;

internal static class TaskTemplateMapper
{
    internal static TaskTemplate Map(
        TaskTemplate_DTO input,
        TaskTemplate output,
        IMapper mapper)
    {
        TemplateBasedEntityMapper.Map(input, output, mapper);
        output.AllowPercentComplete = input.AllowPercentComplete;
        output.AllowSkip = input.AllowSkip;
        output.Color = input.Color;
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User>(input.CreatedBy);
        output.DefaultDurationMinutes = input.DefaultDurationMinutes;
        output.Description = input.Description;
        output.EavIncludes = input.EavIncludes?.Map<TaskTemplateEavInclude>(mapper).ToObservableHashSet();
        output.MinimumDurationMinutes = input.MinimumDurationMinutes;
        output.Name = input.Name;
        output.NormalCrewSize = input.NormalCrewSize;
        output.NoValueAttributes = input.NoValueAttributes?.Map<TaskTemplateNoValueAttribute>(mapper).ToObservableHashSet();
        output.OrderNum = input.OrderNum;
        output.Permission = mapper.Map<Permission>(input.Permission);
        // Each task instance is mapped through IMapper, so converting a template also converts its
        // tasks. The results are gathered in an ObservableHashSet, which drops elements that
        // compare equal.
        output.TaskInstances = input.TaskInstances?.Map<Task>(mapper).ToObservableHashSet();
        output.Type = mapper.Map<TaskTemplateType>(input.Type);
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User>(input.UpdatedBy);
        return output;
    }

    internal static TaskTemplate_DTO Map(
        TaskTemplate input,
        TaskTemplate_DTO output,
        IMapper mapper)
    {
        TemplateBasedEntityMapper.Map(input, output, mapper);
        output.AllowPercentComplete = input.AllowPercentComplete;
        output.AllowSkip = input.AllowSkip;
        output.Color = input.Color;
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User_DTO>(input.CreatedBy);
        output.DefaultDurationMinutes = input.DefaultDurationMinutes;
        output.Description = input.Description;
        output.EavIncludes = input.EavIncludes?.Map<TaskTemplateEavInclude_DTO>(mapper).ToArray();
        output.MinimumDurationMinutes = input.MinimumDurationMinutes;
        output.Name = input.Name;
        output.NormalCrewSize = input.NormalCrewSize;
        output.NoValueAttributes = input.NoValueAttributes?.Map<TaskTemplateNoValueAttribute_DTO>(mapper).ToArray();
        output.OrderNum = input.OrderNum;
        output.Permission = mapper.Map<Permission_DTO>(input.Permission);
        // Task instances go out as a Task_DTO array, in the order in which the entity set
        // enumerates them.
        output.TaskInstances = input.TaskInstances?.Map<Task_DTO>(mapper).ToArray();
        output.Type = mapper.Map<TaskTemplateType_DTO>(input.Type);
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User_DTO>(input.UpdatedBy);
        return output;
    }
}
