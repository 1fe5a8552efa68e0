/*
 * Copies a design connector element rule attribute, a Name, Operand and Value triple, between DTO
 * and entity after DataComponentMapper handles its class code part. All three are plain
 * assignments, so their types must stay assignable on both sides.
 */
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore.ChangeTracking;
namespace LordaLin.Imms.Data.Mappers;

internal static class DesignConnectorElementRuleAttributeMapper
{
    internal static LordaLin.Imms.Data.Entities.DesignConnectorElementRuleAttribute Map(LordaLin.Imms.Client.DesignConnectorElementRuleAttribute_DTO input, LordaLin.Imms.Data.Entities.DesignConnectorElementRuleAttribute output, LordaLin.Imms.Data.IMapper mapper)
    {
        // DesignConnectorElementRuleMapper maps this object with its current value passed as the
        // destination, so this overload may be filling an existing attribute rather than a new
        // one.
        LordaLin.Imms.Data.Mappers.DataComponentMapper.Map((LordaLin.Imms.Client.IClassCode)input, (DataComponent)output, mapper);
        output.Name = input.Name;
        output.Operand = input.Operand;
        output.Value = input.Value;
        return output;
    }

    internal static LordaLin.Imms.Client.DesignConnectorElementRuleAttribute_DTO Map(LordaLin.Imms.Data.Entities.DesignConnectorElementRuleAttribute input, LordaLin.Imms.Client.DesignConnectorElementRuleAttribute_DTO output, LordaLin.Imms.Data.IMapper mapper)
    {
        LordaLin.Imms.Data.Mappers.DataComponentMapper.Map((DataComponent)input, (LordaLin.Imms.Client.IClassCode)output, mapper);
        output.Name = input.Name;
        output.Operand = input.Operand;
        output.Value = input.Value;
        return output;
    }
}
