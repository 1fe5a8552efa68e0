/*
 * Maps a task update in both directions. ImmsEntityUpdateMapper copies the inherited update fields
 * first. Progress, the reset flag and the status are then copied as they are, and only the status
 * reason is converted through IMapper.
 */
using System;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class TaskUpdateMapper
{
    internal static TaskUpdate Map(
        TaskUpdate_DTO input,
        TaskUpdate output,
        IMapper mapper)
    {
        ImmsEntityUpdateMapper.Map(input, output, mapper);
        output.Progress = input.Progress;
        output.TaskReset = input.TaskReset;
        output.TaskStatus = input.TaskStatus;
        output.TaskStatusReason = mapper.Map<TaskStatusReason>(input.TaskStatusReason);
        return output;
    }

    internal static TaskUpdate_DTO Map(
        TaskUpdate input,
        TaskUpdate_DTO output,
        IMapper mapper)
    {
        ImmsEntityUpdateMapper.Map(input, output, mapper);
        output.Progress = input.Progress;
        output.TaskReset = input.TaskReset;
        output.TaskStatus = input.TaskStatus;
        output.TaskStatusReason = mapper.Map<TaskStatusReason_DTO>(input.TaskStatusReason);
        return output;
    }
}
