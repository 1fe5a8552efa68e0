/*
 * Maps the ordered link between an ImmsTask and a WT in both directions. EntityWithIdMapper fills
 * the inherited fields, OrderNum is copied as it is, and the task and WT references go through
 * IMapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace LordaLin.Imms.Data.Mappers;

internal static class TaskWTMapper
{
    internal static TaskWT Map(
        TaskWT_DTO input,
        TaskWT output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.OrderNum = input.OrderNum;
        output.Task = mapper.Map<ImmsTask>(input.Task);
        output.Wt = mapper.Map<WT>(input.Wt);
        return output;
    }

    internal static TaskWT_DTO Map(
        TaskWT input,
        TaskWT_DTO output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.OrderNum = input.OrderNum;
        output.Task = mapper.Map<ImmsTask_DTO>(input.Task);
        output.Wt = mapper.Map<WT_DTO>(input.Wt);
        return output;
    }
}
