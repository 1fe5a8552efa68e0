/*
 * Maps a value range's choice between a plain AttributeChoice_DTO and the join entity
 * ValueRangeAttributeChoice. Both the entity mapping and the key depend on a ValueRange being the
 * parent in the mapping context.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class ValueRangeAttributeChoiceMapper
{
  internal static LordaLin.Imms.Data.Entities.ValueRangeAttributeChoice Map(
    LordaLin.Imms.Client.AttributeChoice_DTO input,
    LordaLin.Imms.Data.Entities.ValueRangeAttributeChoice output, 
    IMapper mapper)
  {
    // The owning range is read from the parent context's output. A parent output that is not a
    // ValueRange fails this cast.
    output.ValueRange = (LordaLin.Imms.Data.Entities.ValueRange)mapper.Context.Parent.Output!;
    output.Choice = mapper.Map<LordaLin.Imms.Data.Entities.AttributeChoice>(input);
    return output;
  }

  internal static LordaLin.Imms.Client.AttributeChoice_DTO Map(
    LordaLin.Imms.Data.Entities.ValueRangeAttributeChoice input,
    LordaLin.Imms.Client.AttributeChoice_DTO output, 
    IMapper mapper) => mapper.Map(input.Choice, output);

  /// <summary>
  /// The key joins the parent range's key with the choice's own key, so one choice under two ranges
  /// yields two keys.
  /// </summary>
  internal static object MapCompositeKey(
    LordaLin.Imms.Client.AttributeChoice_DTO input, MappingContext context) =>
    UniqueKey.CompositeOf(
      ValueRangeMapper.MapCompositeKey(
        (LordaLin.Imms.Client.ValueRange_DTO)context.Parent.Input!, 
        context.Parent),
      UniqueKey.Of(input));
} // class
