/*
 * Converts Symptom between DTO and entity. HierarchicalObjectMapper runs first for the inherited
 * members, then plain fields are copied and the user references go through mapper. The two child
 * collections, Occurrences and SrSymptoms, are converted element by element into
 * ObservableHashSets on the entity side and arrays on the DTO side.
 */
using System.Linq;

namespace LordaLin.Imms.Data.Mappers {
    internal static class SymptomMapper {
        internal static Entities.Symptom Map(Client.Symptom_DTO input, Entities.Symptom output, IMapper mapper) {
            HierarchicalObjectMapper.Map(input, output, mapper);
            output.Approved = input.Approved;
            output.ApprovedBy = mapper.Map<Entities.User>(input.ApprovedBy);
            output.Created = input.Created;
            output.CreatedBy = mapper.Map<Entities.User>(input.CreatedBy);
            output.GroupLabel = input.GroupLabel;
            output.LastModified = input.LastModified;
            output.Minutes = input.Minutes;
            // A null collection stays null. Each SymptomOccurrences holds a Symptom reference that
            // SymptomOccurrencesMapper passes back to mapper, so symptoms and their occurrences
            // are linked in both directions.
            output.Occurrences = input.Occurrences?.Map<Entities.SymptomOccurrences>(mapper).ToObservableHashSet();
            output.Order = input.Order;
            output.Severity = input.Severity;
            output.SrSymptoms = input.SrSymptoms?.Map<Entities.SRSymptom>(mapper).ToObservableHashSet();
            output.Updated = input.Updated;
            output.UpdatedBy = mapper.Map<Entities.User>(input.UpdatedBy);
            return output;
        }
        internal static Client.Symptom_DTO Map(Entities.Symptom input, Client.Symptom_DTO output, IMapper mapper) {
            HierarchicalObjectMapper.Map(input, output, mapper);
            output.Approved = input.Approved;
            output.ApprovedBy = mapper.Map<Client.User_DTO>(input.ApprovedBy);
            output.Created = input.Created;
            output.CreatedBy = mapper.Map<Client.User_DTO>(input.CreatedBy);
            output.GroupLabel = input.GroupLabel;
            output.LastModified = input.LastModified;
            output.Minutes = input.Minutes;
            // The array's element order is whatever order the entity's set yields when enumerated.
            output.Occurrences = input.Occurrences?.Map<Client.SymptomOccurrences_DTO>(mapper).ToArray();
            output.Order = input.Order;
            output.Severity = input.Severity;
            output.SrSymptoms = input.SrSymptoms?.Map<Client.SRSymptom_DTO>(mapper).ToArray();
            output.Updated = input.Updated;
            output.UpdatedBy = mapper.Map<Client.User_DTO>(input.UpdatedBy);
            return output;
        }
    }
}
