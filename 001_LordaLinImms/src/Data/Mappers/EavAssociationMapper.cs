// ReSharper disable once CheckNamespace

using LordaLin.Imms.Client;
using Entities = LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers
{
    /// <summary>
    /// Mirrors an EAV association between DTO and entity. Both directions copy the same nine fields
    /// after EntityWithIdMapper has set the identity fields, so adding a field means editing both
    /// methods.
    /// </summary>
    internal static class EavAssociationMapper
    {
        internal static Entities.EavAssociation Map(EavAssociation_DTO input, Entities.EavAssociation output, IMapper mapper)
        {
            // Runs first so the base identity fields are in place before the association-specific
            // ones. The later assignments do not touch those fields.
            EntityWithIdMapper.Map(input, output, mapper);
            output.Attribute            = mapper.Map<Entities.EavAttribute>(input.Attribute);
            output.Behavior             = input.Behavior;
            // A default can come as a chosen AttributeChoice, as a DefaultFile, or as the plain
            // DefaultValue. Each reference is converted separately by the mapper, and nothing here
            // checks that only one of them is set.
            output.ChoiceDefaultValue   = mapper.Map<Entities.AttributeChoice>(input.ChoiceDefaultValue);
            output.DefaultFile          = mapper.Map<Entities.FileMetaData>(input.DefaultFile);
            output.DefaultValue         = input.DefaultValue;
            output.Formula              = input.Formula;
            output.InstanceCountMax     = input.InstanceCountMax;
            output.LastModified         = input.LastModified;
            output.Uuid                 = input.Uuid;
            return output;
        }

        internal static EavAssociation_DTO Map(Entities.EavAssociation input, EavAssociation_DTO output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Attribute            = mapper.Map<EavAttribute_DTO>(input.Attribute);
            output.Behavior             = input.Behavior;
            output.ChoiceDefaultValue   = mapper.Map<AttributeChoice_DTO>(input.ChoiceDefaultValue);
            output.DefaultFile          = mapper.Map<FileMetaData_DTO>(input.DefaultFile);
            output.DefaultValue         = input.DefaultValue;
            output.Formula              = input.Formula;
            output.InstanceCountMax     = input.InstanceCountMax;
            output.LastModified         = input.LastModified;
            output.Uuid                 = input.Uuid;
            return output;
        }
    }
}
