/*
 * Converts an EAV attribute definition between DTO and entity, with one method for each direction.
 * Both methods copy the same field list into the caller's output object and return it.
 * EntityWithIdMapper runs first and sets the identity fields. Display, format and validation
 * settings are copied directly. References to other attributes, the group and the permissions go
 * through the IMapper, and each element of the choice list goes through the collection Map
 * extension. Both methods list the fields in the same alphabetical order, so a field present on
 * only one side stands out when the two are compared.
 */
using System.Linq;
using LordaLin.Imms.Client;

using Entities = LordaLin.Imms.Data.Entities;

// ReSharper disable once CheckNamespace
namespace LordaLin.Imms.Data.Mappers
{
    internal static class EavAttributeMapper
    {
        internal static Entities.EavAttribute Map(EavAttribute_DTO input, Entities.EavAttribute output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.BoolNo               = input.BoolNo;
            output.BoolYes              = input.BoolYes;
            // BoundTo and FilterBy point at other attributes and are sent back through the same
            // mapper as EavAttribute entities. Converting one attribute can therefore start the
            // conversion of the attributes it refers to.
            output.BoundTo              = mapper.Map<Entities.EavAttribute>(input.BoundTo);
            // Null ChoiceValues stays null. Otherwise every choice is mapped and collected into an
            // observable hash set.
            output.ChoiceValues         = input.ChoiceValues?.Map<Entities.AttributeChoice>(mapper).ToObservableHashSet();
            output.Datatype             = input.Datatype;
            output.DateFormat           = input.DateFormat;
            output.Description          = input.Description;
            output.FilterBy             = mapper.Map<Entities.EavAttribute>(input.FilterBy);
            output.FloatFormat          = input.FloatFormat;
            output.Format               = input.Format;
            output.Group                = mapper.Map<Entities.AttributeGroup>(input.Group);
            output.Height               = input.Height;
            output.InlineImage          = input.InlineImage;
            output.LastModified         = input.LastModified;
            // Min, Max, MaxLength and Regex are copied as plain values. Mapping does not check
            // them against each other or compile the pattern.
            output.Max                  = input.Max;
            output.MaxLength            = input.MaxLength;
            output.Min                  = input.Min;
            output.MultiInstance        = input.MultiInstance;
            output.Name                 = input.Name;
            output.Order                = input.Order;
            output.OrdinalChoice        = input.OrdinalChoice;
            // Read and update permissions are separate references, and each is converted in its
            // own mapper call.
            output.ReadPermission       = mapper.Map<Entities.Permission>(input.ReadPermission);
            output.Regex                = input.Regex;
            output.RegexMessage         = input.RegexMessage;
            output.ShowEmpty            = input.ShowEmpty;
            output.Time24Hours          = input.Time24Hours;
            output.UpdatePermission     = mapper.Map<Entities.Permission>(input.UpdatePermission);
            output.Uuid                 = input.Uuid;
            output.Width                = input.Width;
            return output;
        }

        internal static EavAttribute_DTO Map(Entities.EavAttribute input, EavAttribute_DTO output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.BoolNo               = input.BoolNo;
            output.BoolYes              = input.BoolYes;
            output.BoundTo              = mapper.Map<EavAttribute_DTO>(input.BoundTo);
            // Toward the DTO the choices become an array. A null collection on the entity still
            // yields null, not an empty array.
            output.ChoiceValues         = input.ChoiceValues?.Map<AttributeChoice_DTO>(mapper).ToArray();
            output.Datatype             = input.Datatype;
            output.DateFormat           = input.DateFormat;
            output.Description          = input.Description;
            output.FilterBy             = mapper.Map<EavAttribute_DTO>(input.FilterBy);
            output.FloatFormat          = input.FloatFormat;
            output.Format               = input.Format;
            output.Group                = mapper.Map<AttributeGroup_DTO>(input.Group);
            output.Height               = input.Height;
            output.InlineImage          = input.InlineImage;
            output.LastModified         = input.LastModified;
            output.Max                  = input.Max;
            output.MaxLength            = input.MaxLength;
            output.Min                  = input.Min;
            output.MultiInstance        = input.MultiInstance;
            output.Name                 = input.Name;
            output.Order                = input.Order;
            output.OrdinalChoice        = input.OrdinalChoice;
            output.ReadPermission       = mapper.Map<Permission_DTO>(input.ReadPermission);
            output.Regex                = input.Regex;
            output.RegexMessage         = input.RegexMessage;
            output.ShowEmpty            = input.ShowEmpty;
            output.Time24Hours          = input.Time24Hours;
            output.UpdatePermission     = mapper.Map<Permission_DTO>(input.UpdatePermission);
            output.Uuid                 = input.Uuid;
            output.Width                = input.Width;
            return output;
        }
    }
}
