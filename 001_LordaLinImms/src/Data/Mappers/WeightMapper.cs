/*
 * Maps a weight in both directions after DataComponentMapper fills the shared fields. Units pass
 * through unchanged. The number is named Weight on the DTO but Value on the entity, so those two
 * properties stay paired.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class WeightMapper
{
  internal static LordaLin.Imms.Data.Entities.Weight Map(
    LordaLin.Imms.Client.Weight_DTO input,
    LordaLin.Imms.Data.Entities.Weight output, 
    IMapper mapper)
  {
    DataComponentMapper.Map(input, output, mapper);
    output.Units = input.Units;
    output.Value = input.Weight;
    return output;
  }

  internal static LordaLin.Imms.Client.Weight_DTO Map(
    LordaLin.Imms.Data.Entities.Weight input,
    LordaLin.Imms.Client.Weight_DTO output, 
    IMapper mapper)
  {
    DataComponentMapper.Map(input, output, mapper);
    output.Units = input.Units;
    output.Weight = input.Value;
    return output;
  }
} // class
