/*
 * Copies SR update data in both directions between the client DTOs and the SRUpdate entity. Each
 * method fills a target object supplied by the caller and returns that same object. The MDTO
 * overloads do no copying of their own: they forward to the SRUpdate_DTO overloads. Those
 * overloads run ImmsEntityUpdateMapper for the shared base members, then copy the fields specific
 * to this type.
 */
using System.Linq;

namespace LordaLin.Imms.Data.Mappers {
    internal static class SRUpdateMapper {
        internal static Entities.SRUpdate Map(Client.SRUpdate_MDTO input, Entities.SRUpdate output, IMapper mapper) {
            // The cast makes overload resolution pick the SRUpdate_DTO overload. Without it, this
            // call would resolve to this same method and recurse until the stack overflows.
            Map((Client.SRUpdate_DTO)input, output, mapper);
            return output;
        }
        internal static Client.SRUpdate_MDTO Map(Entities.SRUpdate input, Client.SRUpdate_MDTO output, IMapper mapper) {
            Map(input, (Client.SRUpdate_DTO)output, mapper);
            return output;
        }
        internal static Entities.SRUpdate Map(Client.SRUpdate_DTO input, Entities.SRUpdate output, IMapper mapper) {
            ImmsEntityUpdateMapper.Map(input, output, mapper);
            // A null Assigned stays null rather than becoming an empty set. The entity side gets
            // an ObservableHashSet, while the DTO direction produces an array.
            output.Assigned = input.Assigned?.Map<Entities.SRUpdateAssignee>(mapper).ToObservableHashSet();
            output.Geolocation = mapper.Map<Entities.Geolocation>(input.Geolocation);
            output.History = mapper.Map<Entities.SRHistory>(input.History);
            output.RestartMetrics = input.RestartMetrics;
            return output;
        }
        internal static Client.SRUpdate_DTO Map(Entities.SRUpdate input, Client.SRUpdate_DTO output, IMapper mapper) {
            ImmsEntityUpdateMapper.Map(input, output, mapper);
            output.Assigned = input.Assigned?.Map<Client.SRUpdateAssignee_DTO>(mapper).ToArray();
            output.Geolocation = mapper.Map<Client.Geolocation_DTO>(input.Geolocation);
            output.History = mapper.Map<Client.SRHistory_DTO>(input.History);
            output.RestartMetrics = input.RestartMetrics;
            return output;
        }
    }
}
