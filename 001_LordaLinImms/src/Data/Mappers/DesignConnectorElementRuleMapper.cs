/*
 * Converts a design connector element rule between DTO and entity. After EntityWithIdMapper sets
 * identity, the nested attribute is mapped with the output's current attribute as destination. The
 * parent profile and device type go through IMapper, and Comment, DesignElementName, Disabled,
 * Source and Uuid are copied directly.
 */
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore.ChangeTracking;
namespace LordaLin.Imms.Data.Mappers;

internal static class DesignConnectorElementRuleMapper
{
    internal static LordaLin.Imms.Data.Entities.DesignConnectorElementRule Map(LordaLin.Imms.Client.DesignConnectorElementRule_DTO input, LordaLin.Imms.Data.Entities.DesignConnectorElementRule output, LordaLin.Imms.Data.IMapper mapper)
    {
        LordaLin.Imms.Data.Mappers.EntityWithIdMapper.Map((LordaLin.Imms.Client.EntityWithId_DTO)input, (LordaLin.Imms.Data.Entities.EntityWithId)output, mapper);
        // Attribute is the only reference in this class passed with its current output value as
        // the destination, in both directions. Profile and Type use the single-type overload.
        output.Attribute = mapper.Map<LordaLin.Imms.Client.DesignConnectorElementRuleAttribute_DTO, LordaLin.Imms.Data.Entities.DesignConnectorElementRuleAttribute>(input.Attribute, output.Attribute);
        output.Comment = input.Comment;
        output.DesignElementName = input.DesignElementName;
        output.Disabled = input.Disabled;
        // Profile points back to DesignConnectorProfile, whose mapper maps its ElementRules
        // through this class, so the two mappers call into each other through IMapper.
        output.Profile = mapper.Map<LordaLin.Imms.Data.Entities.DesignConnectorProfile>(input.Profile);
        output.Source = input.Source;
        // The property is named Type but holds a DeviceType.
        output.Type = mapper.Map<LordaLin.Imms.Data.Entities.DeviceType>(input.Type);
        output.Uuid = input.Uuid;
        return output;
    }

    internal static LordaLin.Imms.Client.DesignConnectorElementRule_DTO Map(LordaLin.Imms.Data.Entities.DesignConnectorElementRule input, LordaLin.Imms.Client.DesignConnectorElementRule_DTO output, LordaLin.Imms.Data.IMapper mapper)
    {
        LordaLin.Imms.Data.Mappers.EntityWithIdMapper.Map((LordaLin.Imms.Data.Entities.EntityWithId)input, (LordaLin.Imms.Client.EntityWithId_DTO)output, mapper);
        output.Attribute = mapper.Map<LordaLin.Imms.Data.Entities.DesignConnectorElementRuleAttribute, LordaLin.Imms.Client.DesignConnectorElementRuleAttribute_DTO>(input.Attribute, output.Attribute);
        output.Comment = input.Comment;
        output.DesignElementName = input.DesignElementName;
        output.Disabled = input.Disabled;
        output.Profile = mapper.Map<LordaLin.Imms.Client.DesignConnectorProfile_DTO>(input.Profile);
        output.Source = input.Source;
        output.Type = mapper.Map<LordaLin.Imms.Client.DeviceType_DTO>(input.Type);
        output.Uuid = input.Uuid;
        return output;
    }
}
