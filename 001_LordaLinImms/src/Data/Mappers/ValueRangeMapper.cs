/*
 * Maps a value range in both directions, copying its limits and regex and mapping its choices.
 * Toward the entity it also reads the owner from the mapping context's parent.
 */
namespace LordaLin.Imms.Data.Mappers;

using System;
using System.Linq;

internal static class ValueRangeMapper
{
  internal static LordaLin.Imms.Data.Entities.ValueRange Map(
    LordaLin.Imms.Client.ValueRange_DTO input,
    LordaLin.Imms.Data.Entities.ValueRange output,
    IMapper mapper)
  {
    DataEntityMapper.Map(input, output, mapper);
    // A null SyncId on the parent output throws NotSupportedException, and a parent output that is
    // not a DataEntity fails the cast.
    output.OwnerSyncId =
      ((DataEntity)mapper.Context.Parent.Output!).SyncId ??
      throw new NotSupportedException();
    // Each choice is mapped with this range as its context parent, which
    // ValueRangeAttributeChoiceMapper casts to ValueRange.
    output.Choices = input.Choices?.Map<LordaLin.Imms.Data.Entities.ValueRangeAttributeChoice>(mapper)
      .ToObservableHashSet();
    output.Max = input.Max;
    output.Min = input.Min;
    output.Regex = input.Regex;
    output.RegexMessage = input.RegexMessage;
    return output;
  }

  internal static LordaLin.Imms.Client.ValueRange_DTO Map(
    LordaLin.Imms.Data.Entities.ValueRange input,
    LordaLin.Imms.Client.ValueRange_DTO output, 
    IMapper mapper)
  {
    DataEntityMapper.Map(input, output, mapper);
    output.Choices = input.Choices?.Map<LordaLin.Imms.Client.AttributeChoice_DTO>(mapper).ToArray();
    output.Max = input.Max;
    output.Min = input.Min;
    output.Regex = input.Regex;
    output.RegexMessage = input.RegexMessage;
    return output;
  }

  /// <summary>
  /// The key is the fixed label plus the parent input's key. A range is therefore identified by its
  /// owner, not by its own fields.
  /// </summary>
  internal static object MapCompositeKey(
    LordaLin.Imms.Client.ValueRange_DTO input, MappingContext context) =>
    UniqueKey.CompositeOf(
      "ValueRange.OwnerSyncId", 
      UniqueKey.Of(context.Parent.Input));
} // class
