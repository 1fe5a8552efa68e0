/*
 * Copies the fields shared by template-based entities. EntityWithIdMapper handles the inherited
 * ones, then TemplateId is copied as it is. The task template and task set template mappers call
 * this before copying their own fields.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class TemplateBasedEntityMapper
{
    internal static TemplateBasedEntity Map(
        TemplateBasedEntity_DTO input,
        TemplateBasedEntity output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.TemplateId = input.TemplateId;
        return output;
    }

    internal static TemplateBasedEntity_DTO Map(
        TemplateBasedEntity input,
        TemplateBasedEntity_DTO output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.TemplateId = input.TemplateId;
        return output;
    }
}
