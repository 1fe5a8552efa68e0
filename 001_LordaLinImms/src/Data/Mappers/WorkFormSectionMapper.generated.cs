/*
 * Converts a WorkFormSection entity to and from WorkFormSection_DTO. The two directions differ in
 * collection types: on the entity side the collections become ObservableHashSet so EF Core change
 * tracking can observe them, and on the DTO side they become arrays. Nested objects, including the
 * parent and child sections, go through mapper, while scalar and text members are copied directly.
 */
using System.Linq;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore.ChangeTracking;

// This is a generated file, any changes will be lost.
namespace LordaLin.Imms.Data.Mappers
{
    internal static class WorkFormSectionMapper
    {
        internal static WorkFormSection Map(WorkFormSection_DTO input, WorkFormSection output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);

            // The null-conditional keeps a null source collection null instead of producing an
            // empty set. Because the result is a hash set, mapped elements that compare equal are
            // kept only once.
            output.Attributes = input.Attributes?.Map<WorkFormAttribute>(mapper).ToObservableHashSet();
            output.Condition = mapper.Map<WorkFormSectionCondition>(input.Condition);
            output.Description = input.Description;
            output.DeviceTypes = input.DeviceTypes?.Map<WorkFormSectionDeviceType>(mapper).ToObservableHashSet();
            output.LastModified = input.LastModified;
            output.Layout = input.Layout;
            output.Name = input.Name;
            output.OrderNum = input.OrderNum;
            // ParentSection, Condition and Revision are single nested objects, each converted
            // through mapper.
            output.ParentSection = mapper.Map<WorkFormSection>(input.ParentSection);
            output.PrintConfig = input.PrintConfig;
            output.Revision = mapper.Map<WorkFormRevision>(input.Revision);
            // SubSections uses the same null-preserving, set-building step as Attributes and
            // DeviceTypes.
            output.SubSections = input.SubSections?.Map<WorkFormSection>(mapper).ToObservableHashSet();

            return output;
        }

        internal static WorkFormSection_DTO Map(WorkFormSection input, WorkFormSection_DTO output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);

            // ToArray keeps every mapped element in source order, including duplicates. A null
            // source collection stays null.
            output.Attributes = input.Attributes?.Map<WorkFormAttribute_DTO>(mapper).ToArray();
            output.Condition = mapper.Map<WorkFormSectionCondition_DTO>(input.Condition);
            output.Description = input.Description;
            output.DeviceTypes = input.DeviceTypes?.Map<WorkFormSectionDeviceType_DTO>(mapper).ToArray();
            output.LastModified = input.LastModified;
            output.Layout = input.Layout;
            output.Name = input.Name;
            output.OrderNum = input.OrderNum;
            // The parent section is mapped through mapper just as in the entity direction.
            output.ParentSection = mapper.Map<WorkFormSection_DTO>(input.ParentSection);
            output.PrintConfig = input.PrintConfig;
            output.Revision = mapper.Map<WorkFormRevision_DTO>(input.Revision);
            output.SubSections = input.SubSections?.Map<WorkFormSection_DTO>(mapper).ToArray();

            return output;
        }
    }
}
