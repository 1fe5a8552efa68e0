/*
 * Converts an assembly template element between its client DTO and entity forms, with one overload
 * for each direction; each writes into the output passed in and returns it. Base identity fields
 * are copied first by EntityWithIdMapper. Plain values are then copied as they are. Single
 * references such as the parent, peers, port types and owning template are converted by the
 * mapper. Each attribute collection is converted item by item, becoming an observable hash set on
 * the entity side and an array on the DTO side. Because the parent, the children and the template
 * are all converted, one call can reach the same element along several paths.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class AssemblyTemplateElementMapper
{
    /// <summary>
    /// Every assignment overwrites the output's property, so an existing entity passed in loses its
    /// previous collections and references rather than having them merged.
    /// </summary>
    internal static Entities.AssemblyTemplateElement Map(Client.AssemblyTemplateElement_DTO input, Entities.AssemblyTemplateElement output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input: input, output: output, mapper: mapper);
        output.ChangeDirection = input.ChangeDirection;
        // With the null-conditional operator, a null input collection leaves the output collection
        // null rather than empty, while a non-null one, even with zero items, yields a new set.
        // For example, null Children gives null, and three DTO children give a set of up to three
        // entities, since a hash set keeps no items it judges equal.
        output.Children = input.Children?.Map<Entities.AssemblyTemplateElement>(mapper).ToObservableHashSet();
        output.ChoiceConditions = input.ChoiceConditions?.Map<Entities.AssemblyTemplateElementAttributeChoiceCondition>(mapper).ToObservableHashSet();
        output.ChoiceFields = input.ChoiceFields?.Map<Entities.AssemblyTemplateElementAttributeChoice>(mapper).ToObservableHashSet();
        output.Description = input.Description;
        output.Disabled = input.Disabled;
        output.DisplayName = input.DisplayName;
        output.DoubleFields = input.DoubleFields?.Map<Entities.AssemblyTemplateElementAttributeDouble>(mapper).ToObservableHashSet();
        // Unlike the collections, single references have no null check here, so a null ElementPeer
        // is handed to the mapper as it is.
        output.ElementPeer = mapper.Map<Entities.AssemblyTemplateElement>(input.ElementPeer);
        output.ElementPortType = mapper.Map<Entities.DeviceType>(input.ElementPortType);
        output.FileFields = input.FileFields?.Map<Entities.AssemblyTemplateElementAttributeFile>(mapper).ToObservableHashSet();
        output.FollowLinkPeer = mapper.Map<Entities.AssemblyTemplateElement>(input.FollowLinkPeer);
        output.InitDeviceAttributes = input.InitDeviceAttributes;
        output.LinkAttributeMatch = input.LinkAttributeMatch?.Map<Entities.AssemblyTemplateElementLinkEavValueMatch>(mapper).ToObservableHashSet();
        output.LinkRule = input.LinkRule;
        output.LinkTargetTypes = input.LinkTargetTypes?.Map<Entities.AssemblyTemplateElementLinkTargetType>(mapper).ToObservableHashSet();
        output.LinkType = mapper.Map<Entities.DeviceLinkType>(input.LinkType);
        output.LongFields = input.LongFields?.Map<Entities.AssemblyTemplateElementAttributeLong>(mapper).ToObservableHashSet();
        output.MultiInstance = input.MultiInstance;
        output.Name = input.Name;
        output.NameOnly = input.NameOnly;
        output.Order = input.Order;
        // Parent is converted here and Children above, so a child refers back to its parent while
        // the parent lists the child, and the element graph is walked both upward and downward.
        output.Parent = mapper.Map<Entities.AssemblyTemplateElement>(input.Parent);
        output.Quantity = input.Quantity;
        output.Required = input.Required;
        output.RequireMatchedAttributes = input.RequireMatchedAttributes;
        output.StringFields = input.StringFields?.Map<Entities.AssemblyTemplateElementAttributeString>(mapper).ToObservableHashSet();
        output.TargetElementPeer = mapper.Map<Entities.AssemblyTemplateElement>(input.TargetElementPeer);
        output.TargetPortType = mapper.Map<Entities.DeviceType>(input.TargetPortType);
        // The template's own mapping converts its Elements, and those lead back to elements like
        // this one.
        output.Template = mapper.Map<Entities.AssemblyTemplate>(input.Template);
        output.TimeFields = input.TimeFields?.Map<Entities.AssemblyTemplateElementAttributeDatetime>(mapper).ToObservableHashSet();
        output.Type = mapper.Map<Entities.DeviceType>(input.Type);
        output.Uuid = input.Uuid;
        return output;
    }

    /// <summary>
    /// Mirrors the overload above, reading entity properties and writing DTO ones. The two
    /// overloads must list the same properties, or a round trip loses any that are missing.
    /// </summary>
    internal static Client.AssemblyTemplateElement_DTO Map(Entities.AssemblyTemplateElement input, Client.AssemblyTemplateElement_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input: input, output: output, mapper: mapper);
        output.ChangeDirection = input.ChangeDirection;
        // On this side each collection becomes an array, and a null collection stays null.
        output.Children = input.Children?.Map<Client.AssemblyTemplateElement_DTO>(mapper).ToArray();
        output.ChoiceConditions = input.ChoiceConditions?.Map<Client.AssemblyTemplateElementAttributeChoiceCondition_DTO>(mapper).ToArray();
        output.ChoiceFields = input.ChoiceFields?.Map<Client.AssemblyTemplateElementAttributeChoice_DTO>(mapper).ToArray();
        output.Description = input.Description;
        output.Disabled = input.Disabled;
        output.DisplayName = input.DisplayName;
        output.DoubleFields = input.DoubleFields?.Map<Client.AssemblyTemplateElementAttributeDouble_DTO>(mapper).ToArray();
        output.ElementPeer = mapper.Map<Client.AssemblyTemplateElement_DTO>(input.ElementPeer);
        output.ElementPortType = mapper.Map<Client.DeviceType_DTO>(input.ElementPortType);
        output.FileFields = input.FileFields?.Map<Client.AssemblyTemplateElementAttributeFile_DTO>(mapper).ToArray();
        output.FollowLinkPeer = mapper.Map<Client.AssemblyTemplateElement_DTO>(input.FollowLinkPeer);
        output.InitDeviceAttributes = input.InitDeviceAttributes;
        output.LinkAttributeMatch = input.LinkAttributeMatch?.Map<Client.AssemblyTemplateElementLinkEavValueMatch_DTO>(mapper).ToArray();
        output.LinkRule = input.LinkRule;
        output.LinkTargetTypes = input.LinkTargetTypes?.Map<Client.AssemblyTemplateElementLinkTargetType_DTO>(mapper).ToArray();
        output.LinkType = mapper.Map<Client.DeviceLinkType_DTO>(input.LinkType);
        output.LongFields = input.LongFields?.Map<Client.AssemblyTemplateElementAttributeLong_DTO>(mapper).ToArray();
        output.MultiInstance = input.MultiInstance;
        output.Name = input.Name;
        output.NameOnly = input.NameOnly;
        output.Order = input.Order;
        output.Parent = mapper.Map<Client.AssemblyTemplateElement_DTO>(input.Parent);
        output.Quantity = input.Quantity;
        output.Required = input.Required;
        output.RequireMatchedAttributes = input.RequireMatchedAttributes;
        output.StringFields = input.StringFields?.Map<Client.AssemblyTemplateElementAttributeString_DTO>(mapper).ToArray();
        output.TargetElementPeer = mapper.Map<Client.AssemblyTemplateElement_DTO>(input.TargetElementPeer);
        output.TargetPortType = mapper.Map<Client.DeviceType_DTO>(input.TargetPortType);
        output.Template = mapper.Map<Client.AssemblyTemplate_DTO>(input.Template);
        output.TimeFields = input.TimeFields?.Map<Client.AssemblyTemplateElementAttributeDatetime_DTO>(mapper).ToArray();
        output.Type = mapper.Map<Client.DeviceType_DTO>(input.Type);
        output.Uuid = input.Uuid;
        return output;
    }
}
