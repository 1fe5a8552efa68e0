/*
 * Maps a work-form attribute definition in both directions. EavAttributeMapper fills the shared
 * attribute fields and FieldPath is copied. Each association is mapped through the IMapper, into
 * an observable hash set toward the entity and an array toward the client.
 */
namespace LordaLin.Imms.Data.Mappers;

using System.Linq;

internal static class WorkFormAttributeDefinitionMapper
{
  internal static LordaLin.Imms.Data.Entities.WorkFormAttributeDefinition Map(
    LordaLin.Imms.Client.WorkFormAttributeDefinition_DTO input,
    LordaLin.Imms.Data.Entities.WorkFormAttributeDefinition output, 
    IMapper mapper)
  {
    EavAttributeMapper.Map(input, output, mapper);
    // A null Associations list stays null on the output instead of becoming empty.
    output.Associations = input.Associations?.Map<LordaLin.Imms.Data.Entities.WorkFormAttribute>(mapper).ToObservableHashSet();
    output.FieldPath = input.FieldPath;
    return output;
  }

  internal static LordaLin.Imms.Client.WorkFormAttributeDefinition_DTO Map(
    LordaLin.Imms.Data.Entities.WorkFormAttributeDefinition input,
    LordaLin.Imms.Client.WorkFormAttributeDefinition_DTO output, 
    IMapper mapper)
  {
    EavAttributeMapper.Map(input, output, mapper);
    output.Associations = input.Associations?.Map<LordaLin.Imms.Client.WorkFormAttribute_DTO>(mapper).ToArray();
    output.FieldPath = input.FieldPath;
    return output;
  }
} // class
