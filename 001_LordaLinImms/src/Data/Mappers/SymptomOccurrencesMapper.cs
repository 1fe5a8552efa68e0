/*
 * Converts SymptomOccurrences between DTO and entity. After the base members are copied, Disabled
 * and the Occurrences count are copied directly, while Contract, DeviceType and Symptom are
 * converted through mapper.
 */
namespace LordaLin.Imms.Data.Mappers {
    internal static class SymptomOccurrencesMapper {
        internal static Entities.SymptomOccurrences Map(Client.SymptomOccurrences_DTO input, Entities.SymptomOccurrences output, IMapper mapper) {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Contract = mapper.Map<Entities.Contract>(input.Contract);
            output.DeviceType = mapper.Map<Entities.DeviceType>(input.DeviceType);
            output.Disabled = input.Disabled;
            output.Occurrences = input.Occurrences;
            // Symptom points back to the owning symptom, and SymptomMapper maps that symptom's
            // Occurrences collection, so the pair forms a two-way link.
            output.Symptom = mapper.Map<Entities.Symptom>(input.Symptom);
            return output;
        }
        internal static Client.SymptomOccurrences_DTO Map(Entities.SymptomOccurrences input, Client.SymptomOccurrences_DTO output, IMapper mapper) {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Contract = mapper.Map<Client.Contract_DTO>(input.Contract);
            output.DeviceType = mapper.Map<Client.DeviceType_DTO>(input.DeviceType);
            output.Disabled = input.Disabled;
            output.Occurrences = input.Occurrences;
            output.Symptom = mapper.Map<Client.Symptom_DTO>(input.Symptom);
            return output;
        }
    }
}
