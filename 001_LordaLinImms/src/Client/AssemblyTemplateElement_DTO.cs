using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
	/// The root of the tree forming the assembly template is the template. Template elements are similar to building blocks or nodes (aka vertices) in the tree. Elements have a deivce (aka "type") associated with them -- this is the device type that is created when the template is instantiated (i.e. when the user executes a taskgroup). Element may also link to their peer elements in remote templates in order to establish links to other devices in the tree (e.g. slot x is empty and thus needs to be assigned a device to install in it post-construction). You must declare via a structural schema which before-the-fact attributes you wish to assign when instantiated. You can also declare messages/containers and attachments. You can declare a quantity, which is a multiplier to build a set (aka collection) of the declared device assemblies (i.e. to create, say 4 workbenches).
	/// </summary>
    public class AssemblyTemplateElement_DTO : EntityWithId_DTO, ICanBeDisabled, IHasUUID
    {
		
		public AssemblyTemplateElement_DTO() { }
		
		/// <summary>
		/// NOT IMPLEMENTED YET. Should the child device be allowed to change parents if it is currently linked to another parent (i.e. relink)
		/// </summary>
		[JsonPropertyName("changeDirection")]
		public bool ChangeDirection  { get; set; }
		
		/// <summary>
		/// The template elements that are the descendents of this one in the hierarchy (the tree). Elements that are children of a given elements have EntityRelatinships linking the child as the peer to the parent's Oem. Peers are implemented as PEERS, but in fact they are almost always used to construct a c. The children profiles/schema are the type_exlinks and attribrelationships lists of the child template.
		/// </summary>
		[JsonPropertyName("children")]
		public ICollection<AssemblyTemplateElement_DTO> Children  { get; set; }
		
		/// <summary>
		/// A hierarchically nested subtree of attributes (which are defined as choice lists, so each node is a choice-list item)  that can declare conditions that if met, are required for the motherlode managed taskgroup to succeed.
		/// </summary>
		[JsonPropertyName("choiceConditions")]
		public ICollection<AssemblyTemplateElementAttributeChoiceCondition_DTO> ChoiceConditions  { get; set; }
		
		/// <summary>
		/// The typed field collections (choice, double, file, long, string and time) each hold
		/// values of one EAV kind. Every entry points back to this element through its own Element
		/// property.
		/// </summary>
		[JsonPropertyName("choiceFields")]
		public ICollection<AssemblyTemplateElementAttributeChoice_DTO> ChoiceFields  { get; set; }
		
		/// <summary>
		/// A code (or name, brief summary, or hint) to help the user when selecting from a list of root oems.
		/// </summary>
		[JsonPropertyName("description")]
		public string Description  { get; set; }
		
		/// <summary>
		/// Inherited disabled flag. Disabled elements are ignored when instantiating the template. Note that setting an element to disabled doesn't disable its children.
		/// </summary>
		[JsonPropertyName("disabled")]
		public bool Disabled  { get; set; }
		
		/// <summary>
		/// A pretty-name describing this element by default when sending it back to the user (may be overridden in a user language-specific context)
		/// </summary>
		[JsonPropertyName("displayName")]
		public string DisplayName  { get; set; }
		
		/// <summary>
		/// Double-typed attribute values declared on this element.
		/// </summary>
		[JsonPropertyName("doubleFields")]
		public ICollection<AssemblyTemplateElementAttributeDouble_DTO> DoubleFields  { get; set; }
		
		/// <summary>
		/// ElementPeer, FollowLinkPeer and TargetElementPeer are references to other elements,
		/// which may lie in other templates. Together with Parent and Children they can form cycles
		/// in the object graph, so serializing them needs a depth limit or reference handling.
		/// </summary>
		[JsonPropertyName("elementPeer")]
		public AssemblyTemplateElement_DTO ElementPeer  { get; set; }
		
		/// <summary>
		/// ElementPortType and TargetPortType are device types on the two ends of a link. Which end
		/// is which follows from the peer properties, not from this class.
		/// </summary>
		[JsonPropertyName("elementPortType")]
		public DeviceType_DTO ElementPortType  { get; set; }
		
		[JsonPropertyName("fileFields")]
		public ICollection<AssemblyTemplateElementAttributeFile_DTO> FileFields  { get; set; }
		
		[JsonPropertyName("followLinkPeer")]
		public AssemblyTemplateElement_DTO FollowLinkPeer  { get; set; }
		
		/// <summary>
		/// NOT IMPLEMENTED YET. Should the child device be corectly initialized with all destionation attributes in the device point to the device's attributes (e.g. given an assembly construction with a single child oem of device "motor", should ALL of the attributes on motor, e.g. "size", be instantiated on that child device and linked to the new parent, even though the template doesn't explicitly define them?).
		/// </summary>
		[JsonPropertyName("initDeviceAttributes")]
		public bool InitDeviceAttributes  { get; set; }
		
		/// <summary>
		/// Attribute and device-type pairs that a link has to match. Each entry points back to this
		/// element through TemplateElement.
		/// </summary>
		[JsonPropertyName("linkAttributeMatch")]
		public ICollection<AssemblyTemplateElementLinkEavValueMatch_DTO> LinkAttributeMatch  { get; set; }
		
		/// <summary>
		/// A callback hook for algorithm-driven linking of child devices to this type of parent. Exactly what is done is coded by the developer in the calbback in the server plugin.
		/// </summary>
		[JsonPropertyName("linkRule")]
		public AssemblyLinkRule? LinkRule  { get; set; }
		
		/// <summary>
		/// This link limits the oem/device types this one may link to. This class type_exlink is ignored if the link type is empty.
		/// </summary>
		[JsonPropertyName("linkTargetTypes")]
		public ICollection<AssemblyTemplateElementLinkTargetType_DTO> LinkTargetTypes  { get; set; }
		
		/// <summary>
		/// Kind of device link that this element creates. LinkTargetTypes narrows the allowed
		/// targets only when this is set.
		/// </summary>
		[JsonPropertyName("linkType")]
		public DeviceLinkType_DTO LinkType  { get; set; }
		
		[JsonPropertyName("longFields")]
		public ICollection<AssemblyTemplateElementAttributeLong_DTO> LongFields  { get; set; }
		
		/// <summary>
		/// NOT IMPLEMENTED YET. True means all devices in a set should get these attribs.
		/// </summary>
		[JsonPropertyName("multiInstance")]
		public bool MultiInstance  { get; set; }
		
		[JsonPropertyName("name")]
		public string Name  { get; set; }
		
		/// <summary>
		/// NOT IMPLEMENTED YET.
		/// </summary>
		[JsonPropertyName("nameOnly")]
		public bool NameOnly  { get; set; }
		
		/// <summary>
		/// An order to display this element when displaying a list of template children.
		/// </summary>
		[JsonPropertyName("order")]
		public int? Order  { get; set; }
		
		/// <summary>
		/// Back-reference to the enclosing element. It is null for a top-level element, which
		/// belongs directly to Template.
		/// </summary>
		[JsonPropertyName("parent")]
		public AssemblyTemplateElement_DTO Parent  { get; set; }
		
		/// <summary>
		/// The quantity of devices of this element to create. The quantities are multiplied together such that if you have a quantity in a node of 2 and a quantity in the parent of 3, 6 devices of this type will be created (2X3=6). Not yet implemented.
		/// </summary>
		[JsonPropertyName("quantity")]
		public int Quantity  { get; set; }
		
		/// <summary>
		/// If TRUE, ALL attributes AND EavValues must match their schemas (min, max, required). If FALSE, just the attribs on the element must match.
		/// </summary>
		[JsonPropertyName("requireMatchedAttributes")]
		public bool RequireMatchedAttributes  { get; set; }

		/// <summary>
		/// All attributes defined in an element yielding requiring an update to the (underlying) device will be checked during assembly completion to see if the schema is met (otherwise the instantiation request fails).
		/// </summary>
		[JsonPropertyName("required")]
		public bool Required { get; set; }
		
		/// <summary>
		/// String-typed attribute values declared on this element.
		/// </summary>
		[JsonPropertyName("stringFields")]
		public ICollection<AssemblyTemplateElementAttributeString_DTO> StringFields  { get; set; }
		
		/// <summary>
		/// A pointer to the element that this element's construction is linked to (as a child).
		/// </summary>
		[JsonPropertyName("targetElementPeer")]
		public AssemblyTemplateElement_DTO TargetElementPeer  { get; set; }
		
		/// <summary>
		/// Device type on the target side of the link.
		/// </summary>
		[JsonPropertyName("targetPortType")]
		public DeviceType_DTO TargetPortType  { get; set; }
		
		/// <summary>
		/// The template this element was defined in (it can only belong to a single one at this time).
		/// </summary>
		[JsonPropertyName("template")]
		public AssemblyTemplate_DTO Template  { get; set; }
		
		/// <summary>
		/// Date and time attribute values declared on this element.
		/// </summary>
		[JsonPropertyName("timeFields")]
		public ICollection<AssemblyTemplateElementAttributeDatetime_DTO> TimeFields  { get; set; }
		
		/// <summary>
		/// A link to the type of device (aka "device type" or "oem") that will be instantiated when the taskgroup is executed (aka the "assembly" is instantiated).
		/// </summary>
		[JsonPropertyName("type")]
		public DeviceType_DTO Type  { get; set; }
	 
		/// <summary>
		/// Identifier kept separate from the numeric id inherited from EntityWithId_DTO, as
		/// required by IHasUUID.
		/// </summary>
		[JsonPropertyName("uuid")]
		public string Uuid { get; set; }

        /// <summary>
        /// Fixed class code for this element type.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "b740e230ea871290fcdc21dc50beb7d9";
    }
}
