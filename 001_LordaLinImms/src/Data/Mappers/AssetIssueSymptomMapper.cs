/*
 * Maps one symptom attached to an asset issue between DTO and entity form. The parent issue and
 * the symptom record pass through the IMapper, and the other members are copied by assignment
 * after EntityWithIdMapper fills the base members.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;
internal static class AssetIssueSymptomMapper
{
    internal static AssetIssueSymptom Map(AssetIssueSymptom_DTO input, AssetIssueSymptom output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.AssetIssue = mapper.Map<AssetIssue>(input.AssetIssue);
        output.Severity = input.Severity;
        output.Symptom = mapper.Map<Symptom>(input.Symptom);
        // SymptomName, SymptomUUID and SymptomPurgedDate are copied beside the Symptom object
        // rather than read from it, so they keep whatever values the input holds even if these
        // differ from that object.
        output.SymptomName = input.SymptomName;
        output.SymptomPurgedDate = input.SymptomPurgedDate;
        output.SymptomUUID = input.SymptomUUID;
        output.Uuid = input.Uuid;
        return output;
    }
    /// <summary>
    /// The reverse overload copies the same members, mapping AssetIssue and Symptom to their _DTO
    /// types.
    /// </summary>
    internal static AssetIssueSymptom_DTO Map(AssetIssueSymptom input, AssetIssueSymptom_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.AssetIssue = mapper.Map<AssetIssue_DTO>(input.AssetIssue);
        output.Severity = input.Severity;
        output.Symptom = mapper.Map<Symptom_DTO>(input.Symptom);
        output.SymptomName = input.SymptomName;
        output.SymptomPurgedDate = input.SymptomPurgedDate;
        output.SymptomUUID = input.SymptomUUID;
        output.Uuid = input.Uuid;
        return output;
    }
}
