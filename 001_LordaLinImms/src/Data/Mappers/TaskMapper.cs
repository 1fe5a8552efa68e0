/*
 * Copies every Task field in both directions between Task_DTO and the entity. Plain values such as
 * dates, counts, flags, names and Uuid are assigned as they are. Related objects, namely the
 * users, the form with its data and image, the last completion update, the status reason, the task
 * set and the task template, are converted through mapper. The two methods are mirror images,
 * except that UnitsEstimate needs a conversion when going to the DTO.
 */
namespace LordaLin.Imms.Data.Mappers {
    internal static class TaskMapper {
        internal static Entities.Task Map(Client.Task_DTO input, Entities.Task output, IMapper mapper) {
            // The base members are filled first, so any member that is also set below ends up with
            // the value assigned here.
            EntityWithIdMapper.Map(input, output, mapper);
            output.AllowOverride = input.AllowOverride;
            output.CalendarDurationDays = input.CalendarDurationDays;
            output.Color = input.Color;
            output.Completed = input.Completed;
            // Related objects such as the completing user are not assigned directly; they are
            // converted through mapper into the target side's type.
            output.CompletedBy = mapper.Map<Entities.User>(input.CompletedBy);
            output.Created = input.Created;
            output.CreatedBy = mapper.Map<Entities.User>(input.CreatedBy);
            output.Description = input.Description;
            output.DueDate = input.DueDate;
            output.EstimatedMinutes = input.EstimatedMinutes;
            output.ExternalNumber = input.ExternalNumber;
            output.FirstProgress = input.FirstProgress;
            output.Form = mapper.Map<Entities.WorkForm>(input.Form);
            output.FormData = mapper.Map<Entities.WorkFormData>(input.FormData);
            output.FormImage = mapper.Map<Entities.WorkFormImage>(input.FormImage);
            output.LastCompletionUpdate = mapper.Map<Entities.TaskUpdate>(input.LastCompletionUpdate);
            output.LastModified = input.LastModified;
            output.Moved = input.Moved;
            output.Name = input.Name;
            output.Optional = input.Optional;
            output.OrderNum = input.OrderNum;
            output.Orphaned = input.Orphaned;
            output.PlannedStart = input.PlannedStart;
            output.Progress = input.Progress;
            output.Repeating = input.Repeating;
            // Status is copied as a plain value, while StatusReason is a related object converted
            // through mapper.
            output.Status = input.Status;
            output.StatusReason = mapper.Map<Entities.TaskStatusReason>(input.StatusReason);
            // TaskSet refers to the set that holds this task, and TaskSetMapper maps that set's
            // Tasks collection, so a task and its set reference each other.
            output.TaskSet = mapper.Map<Entities.TaskSet>(input.TaskSet);
            output.TaskTemplate = mapper.Map<Entities.TaskTemplate>(input.TaskTemplate);
            output.UnitOfMeasure = input.UnitOfMeasure;
            output.UnitsEstimate = input.UnitsEstimate;
            output.Updated = input.Updated;
            output.UpdatedBy = mapper.Map<Entities.User>(input.UpdatedBy);
            output.Uuid = input.Uuid;
            output.WorkDurationMinutes = input.WorkDurationMinutes;
            return output;
        }
        internal static Client.Task_DTO Map(Entities.Task input, Client.Task_DTO output, IMapper mapper) {
            EntityWithIdMapper.Map(input, output, mapper);
            output.AllowOverride = input.AllowOverride;
            output.CalendarDurationDays = input.CalendarDurationDays;
            output.Color = input.Color;
            output.Completed = input.Completed;
            output.CompletedBy = mapper.Map<Client.User_DTO>(input.CompletedBy);
            output.Created = input.Created;
            output.CreatedBy = mapper.Map<Client.User_DTO>(input.CreatedBy);
            output.Description = input.Description;
            output.DueDate = input.DueDate;
            output.EstimatedMinutes = input.EstimatedMinutes;
            output.ExternalNumber = input.ExternalNumber;
            output.FirstProgress = input.FirstProgress;
            output.Form = mapper.Map<Client.WorkForm_DTO>(input.Form);
            output.FormData = mapper.Map<Client.WorkFormData_DTO>(input.FormData);
            output.FormImage = mapper.Map<Client.WorkFormImage_DTO>(input.FormImage);
            output.LastCompletionUpdate = mapper.Map<Client.TaskUpdate_DTO>(input.LastCompletionUpdate);
            output.LastModified = input.LastModified;
            output.Moved = input.Moved;
            output.Name = input.Name;
            output.Optional = input.Optional;
            output.OrderNum = input.OrderNum;
            output.Orphaned = input.Orphaned;
            output.PlannedStart = input.PlannedStart;
            output.Progress = input.Progress;
            output.Repeating = input.Repeating;
            output.Status = input.Status;
            output.StatusReason = mapper.Map<Client.TaskStatusReason_DTO>(input.StatusReason);
            output.TaskSet = mapper.Map<Client.TaskSet_DTO>(input.TaskSet);
            output.TaskTemplate = mapper.Map<Client.TaskTemplate_DTO>(input.TaskTemplate);
            output.UnitOfMeasure = input.UnitOfMeasure;
            // UnitsEstimate is nullable on the entity but not on the DTO, so a null becomes the
            // default value of its type. After this, the DTO cannot tell a missing estimate from
            // one equal to that default. Mapping the DTO back stores that default value, not null.
            output.UnitsEstimate = input.UnitsEstimate.GetValueOrDefault();
            output.Updated = input.Updated;
            output.UpdatedBy = mapper.Map<Client.User_DTO>(input.UpdatedBy);
            output.Uuid = input.Uuid;
            output.WorkDurationMinutes = input.WorkDurationMinutes;
            return output;
        }
    }
}
