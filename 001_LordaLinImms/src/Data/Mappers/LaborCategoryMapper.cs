/*
 * Copies labor categories between LaborCategory_DTO and the LaborCategory entity in both
 * directions. Each overload lets EntityWithIdMapper handle the id-level fields, then assigns
 * Description, Disabled and Name directly and returns the output object the caller supplied.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class LaborCategoryMapper
{
    #region Methods
    internal static LaborCategory Map(LaborCategory_DTO input, LaborCategory output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Description = input.Description;
        output.Disabled = input.Disabled;
        output.Name = input.Name;
        return output;
    }
    # endregion

    #region Methods
    internal static LaborCategory_DTO Map(LaborCategory input, LaborCategory_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Description = input.Description;
        output.Disabled = input.Disabled;
        output.Name = input.Name;
        return output;
    }
    # endregion
}
