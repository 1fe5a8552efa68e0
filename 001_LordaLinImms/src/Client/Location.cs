/*
 * Location transfer objects in several shapes: the full Location_DTO, the extended Location_MDTO
 * used by the create and edit actions, a flat Location_PDTO with its list wrapper and filter
 * object, and the typed custom-attribute classes that hang off a location. Custom fields come in
 * six kinds (string, long, double, choice, datetime, file). Each kind has its own attribute class
 * with a back-reference to its Location_DTO, and the same six types are the type arguments of
 * LocationEdit. Each entity DTO overrides ClassCode with a distinct default, while the PDTO,
 * filter and list classes declare none.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// Passes its own type as the type argument of HierarchicalObject_DTO.
/// </summary>
public class Location_DTO : HierarchicalObject_DTO<Location_DTO>
{
    [JsonPropertyName("address")]
    public Address_DTO Address { get; set; }
    [JsonPropertyName("assets")]
    public ICollection<Asset_DTO>? Assets { get; set; }
    [JsonPropertyName("category")]
    public LocationCategory? Category { get; set; }
    /// <summary>
    /// Custom values are split by kind across ChoiceFields, DoubleFields, FileFields, LongFields,
    /// StringFields and TimeFields, and also appear as the generic CustomFieldValues list; nothing
    /// here keeps the two in step.
    /// </summary>
    [JsonPropertyName("choiceFields")]
    public ICollection<LocationAttributeChoice_DTO>? ChoiceFields { get; set; }
    [JsonPropertyName("contracts")]
    public ICollection<ContractLocation_DTO>? Contracts { get; set; }
    [JsonPropertyName("created")]
    public DateTime? Created { get; set; }
    [JsonPropertyName("createdBy")]
    public User_DTO? CreatedBy { get; set; }
    [JsonPropertyName("customFieldValues")]
    public IList<EavValue_DTO>? CustomFieldValues { get; set; }
    [JsonPropertyName("devices")]
    public ICollection<Device_DTO>? Devices { get; set; }
    [JsonPropertyName("doubleFields")]
    public ICollection<LocationAttributeDouble_DTO>? DoubleFields { get; set; }
    [JsonPropertyName("fileFields")]
    public ICollection<LocationAttributeFile_DTO>? FileFields { get; set; }
    [JsonPropertyName("geolocation")]
    public Geolocation_DTO? Geolocation { get; set; }
    /// <summary>
    /// Although the key is "locations", this holds ServiceBudgetLocation_DTO links, not child
    /// locations.
    /// </summary>
    [JsonPropertyName("locations")]
    public ICollection<ServiceBudgetLocation_DTO>? Locations { get; set; }
    [JsonPropertyName("longFields")]
    public ICollection<LocationAttributeLong_DTO>? LongFields { get; set; }
    /// <summary>
    /// MarkedForPurge is a plain bool, so it reads false when the key is absent.
    /// </summary>
    [JsonPropertyName("markedForPurge")]
    public bool MarkedForPurge { get; set; }
    [JsonPropertyName("pmPlanLocations")]
    public ICollection<PMPlanLocation_DTO>? PmPlanLocations { get; set; }
    [JsonPropertyName("stringFields")]
    public ICollection<LocationAttributeString_DTO>? StringFields { get; set; }
    [JsonPropertyName("timeFields")]
    public ICollection<LocationAttributeDatetime_DTO>? TimeFields { get; set; }
    [JsonPropertyName("type")]
    public LocationType_DTO? Type { get; set; }
    [JsonPropertyName("updated")]
    public DateTime? Updated { get; set; }
    [JsonPropertyName("updatedBy")]
    public User_DTO? UpdatedBy { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = @"cafa52cf1737196a555fb5720e701ef0";
}

/// <summary>
/// Extended shape used by LocationCreate and LocationEdit; it adds drawings and a set of attribute
/// ids, and overrides ClassCode again so it serializes its own value instead of Location_DTO's.
/// </summary>
public class Location_MDTO : Location_DTO
{
    [JsonPropertyName("drawings")]
    public ICollection<Drawing_DTO>? Drawings { get; set; }
    /// <summary>
    /// Holds attribute ids as longs, not attribute objects.
    /// </summary>
    [JsonPropertyName("notPermittedAttributesWithValues")]
    public ICollection<long>? NotPermittedAttributesWithValues { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = @"f68b2bcd1637439e860dc2b26f6b4fac";
}

/// <summary>
/// Flat location shape: parent and type are Generic_PDTO references, contracts are bare ids and
/// custom fields are EavValue_PDTO entries; it declares no ClassCode.
/// </summary>
public class Location_PDTO : Hierarchical_PDTO
{
    [JsonPropertyName("contractIds")]
    public ICollection<long>? ContractIds { get; set; }
    [JsonPropertyName("created")]
    public DateTime? Created { get; set; }
    [JsonPropertyName("customFieldValues")]
    public IList<EavValue_PDTO>? CustomFieldValues { get; set; }
    [JsonPropertyName("parent")]
    public Generic_PDTO Parent { get; set; }
    [JsonPropertyName("type")]
    public Generic_PDTO Type { get; set; }
    [JsonPropertyName("updated")]
    public DateTime? Updated { get; set; }
}

/// <summary>
/// Attribute definition for locations, linked to contracts through LocationAttributeContract_DTO
/// entries.
/// </summary>
public class LocationAttribute_DTO : EavAttribute_DTO
{
    [JsonPropertyName("contracts")]
    public ICollection<LocationAttributeContract_DTO>? Contracts { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = @"7c8fdb442122b9fddcf992f5ab95c228";
}

/// <summary>
/// Choice-valued field; the datetime, double, file, long and string variants below follow the same
/// pattern, each adding only a Location back-reference and its own ClassCode default.
/// </summary>
public class LocationAttributeChoice_DTO : EavChoiceValue_DTO
{
    [JsonPropertyName("location")]
    public Location_DTO? Location { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = @"73b343d6adefe5cd3a4265024deadd06";
}

public class LocationAttributeChoiceSet_DTO : ChoiceSet_DTO
{
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = @"874b46760080fb0fa382e03187f6d823";
}

public class LocationAttributeContract_DTO : EavAttributeContract_DTO
{
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = @"27ef9d42671c400a4966f7cf567bc8c0";
}

public class LocationAttributeDatetime_DTO : EavDatetime_DTO
{
    [JsonPropertyName("location")]
    public Location_DTO? Location { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = @"e48732aa80edc138db5e590f45146844";
}

public class LocationAttributeDouble_DTO : EavDouble_DTO
{
    [JsonPropertyName("location")]
    public Location_DTO? Location { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = @"a26852fc03dfd499f1efdc4cfbd121ff";
}

public class LocationAttributeFile_DTO : EavFile_DTO
{
    [JsonPropertyName("location")]
    public Location_DTO? Location { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = @"5cd340a9210960bad47b89b2c141f0e8";
}

public class LocationAttributeGroup_DTO : AttributeGroup_DTO
{
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = @"3da7a9d61e1972f11959deca6a285762";
}

public class LocationAttributeLong_DTO : EavLong_DTO
{
    [JsonPropertyName("location")]
    public Location_DTO? Location { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = @"edef14d8c1ecf441b8baa3abf9aa4a73";
}

public class LocationAttributeString_DTO : EavString_DTO
{
    [JsonPropertyName("location")]
    public Location_DTO? Location { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = @"717345ff211b82c94f00374ff0d08193";
}

/// <summary>
/// Create action over Location_MDTO with no members of its own.
/// </summary>
public class LocationCreate : EntityEditAction<Location_MDTO>
{
}

/// <summary>
/// The type arguments name the location attribute classes in the order string, long, double,
/// choice, datetime, file; generic arguments bind by position, so reordering them changes which
/// class fills which slot.
/// </summary>
public class LocationEdit : EntityEavEditAction<Location_MDTO, LocationAttributeString_DTO, LocationAttributeLong_DTO, LocationAttributeDouble_DTO, LocationAttributeChoice_DTO, LocationAttributeDatetime_DTO, LocationAttributeFile_DTO>
{
}

/// <summary>
/// Filter with paging inherited from its base; each criterion is nullable and stays null when
/// unset.
/// </summary>
public class LocationFilters_PIDTO : PublishPaging_PIDTO
{
    [JsonPropertyName("contractIds")]
    public ICollection<long>? ContractIds { get; set; }
    /// <summary>
    /// CreatedAfter and UpdatedAfter are long numbers, unlike the DateTime Created and Updated
    /// fields on Location_PDTO.
    /// </summary>
    [JsonPropertyName("createdAfter")]
    public long? CreatedAfter { get; set; }
    [JsonPropertyName("fullNames")]
    public ICollection<string>? FullNames { get; set; }
    [JsonPropertyName("locationIds")]
    public ICollection<long>? LocationIds { get; set; }
    [JsonPropertyName("locationTypeIds")]
    public ICollection<long>? LocationTypeIds { get; set; }
    [JsonPropertyName("names")]
    public ICollection<string>? Names { get; set; }
    [JsonPropertyName("updatedAfter")]
    public long? UpdatedAfter { get; set; }
}

public class LocationInheritedEavJob_DTO : InheritedEavJob_DTO
{
    [JsonPropertyName("location")]
    public Location_DTO? Location { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = @"f2d40b1a0a295ec529136750deda9b6e";
}

/// <summary>
/// Wraps a list of Location_PDTO under one "locations" key and declares no ClassCode.
/// </summary>
public class LocationList_PDTO
{
    [JsonPropertyName("locations")]
    public IList<Location_PDTO> Locations { get; set; }
}

/// <summary>
/// Links an EAV association to a LocationType_DTO.
/// </summary>
public class LocationTypeAttribute_DTO : EavAssociation_DTO
{
    [JsonPropertyName("locationType")]
    public LocationType_DTO LocationType { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = @"a1b742e096d4f75edf372921e87b2298";
}
