/*
 * Maps form tasks in both directions by handing the whole job to TaskMapper. FormTask adds no
 * fields of its own here, so the result is just the task-level mapping.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

static class FormTaskMapper
{
    internal static FormTask Map(FormTask_DTO input, FormTask output, IMapper mapper)
    {
        TaskMapper.Map(input, output, mapper);
        return output;
    }

    internal static FormTask_DTO Map(FormTask input, FormTask_DTO output, IMapper mapper)
    {
        TaskMapper.Map(input, output, mapper);
        return output;
    }
}
