/*
 * Converts TaskSet between DTO and entity: base members first, then the Tasks collection element
 * by element and the TaskSetTemplate through mapper. A null Tasks stays null, and each task's own
 * TaskSet reference links back to the set.
 */
using System.Linq;

namespace LordaLin.Imms.Data.Mappers {
    internal static class TaskSetMapper {
        internal static Entities.TaskSet Map(Client.TaskSet_DTO input, Entities.TaskSet output, IMapper mapper) {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Tasks = input.Tasks?.Map<Entities.Task>(mapper).ToObservableHashSet();
            output.TaskSetTemplate = mapper.Map<Entities.TaskSetTemplate>(input.TaskSetTemplate);
            return output;
        }
        internal static Client.TaskSet_DTO Map(Entities.TaskSet input, Client.TaskSet_DTO output, IMapper mapper) {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Tasks = input.Tasks?.Map<Client.Task_DTO>(mapper).ToArray();
            output.TaskSetTemplate = mapper.Map<Client.TaskSetTemplate_DTO>(input.TaskSetTemplate);
            return output;
        }
    }
}
