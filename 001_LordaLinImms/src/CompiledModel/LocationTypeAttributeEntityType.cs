/*
 * Describes the LocationTypeAttribute entity to an EF Core RuntimeModel. Create registers 13
 * properties, the Id primary key and six indexes. The four CreateForeignKey methods then link the
 * entity to its principals, and CreateAnnotations maps it to a table. Call Create first: the
 * foreign-key methods look up "AttributeId", "LocationTypeId" and the other columns by name and
 * dereference the results with `!`. Each principal type must also already expose a key on its "Id"
 * property.
 */
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.CompiledModel;

[EntityFrameworkInternal]
public class LocationTypeAttributeEntityType
{
    /// <summary>
    /// DeclaredOnly limits each lookup to the exact type named in typeof. Id, SyncId and SyncStatus
    /// therefore resolve against DataEntity, the shared columns against EavAssociation, and
    /// LocationTypeId against this entity. Naming any other class would make GetProperty or
    /// GetField return null.
    /// </summary>
    private const BindingFlags PublicMember = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
    private const BindingFlags PrivateMember = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;

    public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
    {
        // The capacities must equal what is added below: 13 properties, 4 navigations declared on
        // this type (Attribute, ChoiceDefaultValue, DefaultFile, LocationType), 4 foreign keys, 6
        // indexes and 1 key. Update them whenever a member is added or removed. This
        // change-tracking strategy requires the entity to raise property-changing and
        // property-changed notifications.
        var runtimeEntityType = model.AddEntityType(
            "LordaLin.Imms.Data.Entities.LocationTypeAttribute",
            typeof(LocationTypeAttribute),
            baseEntityType,
            changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
            propertyCount: 13,
            navigationCount: 4,
            foreignKeyCount: 4,
            unnamedIndexCount: 6,
            keyCount: 1);

        // With OnAdd and sentinel 0L, an Id of 0 counts as unset, so the database supplies the
        // value on insert. Throw makes saving a changed Id on an existing row fail.
        var id = runtimeEntityType.AddProperty(
            "Id",
            typeof(long),
            propertyInfo: typeof(DataEntity).GetProperty("Id", PublicMember),
            fieldInfo: typeof(DataEntity).GetField("id", PrivateMember),
            propertyAccessMode: PropertyAccessMode.Field,
            valueGenerated: ValueGenerated.OnAdd,
            afterSaveBehavior: PropertySaveBehavior.Throw,
            sentinel: 0L);

        var attributeId = runtimeEntityType.AddProperty(
            "AttributeId",
            typeof(long?),
            propertyInfo: typeof(EavAssociation).GetProperty("AttributeId", PublicMember),
            fieldInfo: typeof(EavAssociation).GetField("<AttributeId>k__BackingField", PrivateMember),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true);

        // The nullable enum is stored through a string provider type, so the column holds text
        // rather than a number.
        runtimeEntityType.AddProperty(
            "Behavior",
            typeof(FieldBehavior?),
            propertyInfo: typeof(EavAssociation).GetProperty("Behavior", PublicMember),
            fieldInfo: typeof(EavAssociation).GetField("behavior", PrivateMember),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true,
            providerPropertyType: typeof(string));

        var choiceDefaultValueId = runtimeEntityType.AddProperty(
            "ChoiceDefaultValueId",
            typeof(long?),
            propertyInfo: typeof(EavAssociation).GetProperty("ChoiceDefaultValueId", PublicMember),
            fieldInfo: typeof(EavAssociation).GetField("<ChoiceDefaultValueId>k__BackingField", PrivateMember),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true);

        var defaultFileId = runtimeEntityType.AddProperty(
            "DefaultFileId",
            typeof(long?),
            propertyInfo: typeof(EavAssociation).GetProperty("DefaultFileId", PublicMember),
            fieldInfo: typeof(EavAssociation).GetField("<DefaultFileId>k__BackingField", PrivateMember),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true);

        // DefaultValue and Formula are both optional text columns, each capped by its own
        // maxLength.
        runtimeEntityType.AddProperty(
            "DefaultValue",
            typeof(string),
            propertyInfo: typeof(EavAssociation).GetProperty("DefaultValue", PublicMember),
            fieldInfo: typeof(EavAssociation).GetField("defaultValue", PrivateMember),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true,
            maxLength: 10485760);

        runtimeEntityType.AddProperty(
            "Formula",
            typeof(string),
            propertyInfo: typeof(EavAssociation).GetProperty("Formula", PublicMember),
            fieldInfo: typeof(EavAssociation).GetField("formula", PrivateMember),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true,
            maxLength: 8000);

        runtimeEntityType.AddProperty(
            "InstanceCountMax",
            typeof(int?),
            propertyInfo: typeof(EavAssociation).GetProperty("InstanceCountMax", PublicMember),
            fieldInfo: typeof(EavAssociation).GetField("instanceCountMax", PrivateMember),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true);

        // Every read and write of LastModified passes through DateTimeValueConverter.
        runtimeEntityType.AddProperty(
            "LastModified",
            typeof(System.DateTime?),
            propertyInfo: typeof(EavAssociation).GetProperty("LastModified", PublicMember),
            fieldInfo: typeof(EavAssociation).GetField("lastModified", PrivateMember),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true,
            valueConverter: new DateTimeValueConverter());

        var locationTypeId = runtimeEntityType.AddProperty(
            "LocationTypeId",
            typeof(long?),
            propertyInfo: typeof(LocationTypeAttribute).GetProperty("LocationTypeId", PublicMember),
            fieldInfo: typeof(LocationTypeAttribute).GetField("<LocationTypeId>k__BackingField", PrivateMember),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true);

        var syncId = runtimeEntityType.AddProperty(
            "SyncId",
            typeof(long?),
            propertyInfo: typeof(DataEntity).GetProperty("SyncId", PublicMember),
            fieldInfo: typeof(DataEntity).GetField("syncId", PrivateMember),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true);

        var syncStatus = runtimeEntityType.AddProperty(
            "SyncStatus",
            typeof(DataSyncStatus),
            propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", PublicMember),
            fieldInfo: typeof(DataEntity).GetField("syncStatus", PrivateMember),
            propertyAccessMode: PropertyAccessMode.Field);
        // SyncStatus is not nullable. The sentinel is the enum value whose provider value is 0,
        // and EF compares against it to decide whether the property was left unset.
        syncStatus.SetSentinelFromProviderValue(0);

        var uuid = runtimeEntityType.AddProperty(
            "Uuid",
            typeof(string),
            propertyInfo: typeof(EavAssociation).GetProperty("Uuid", PublicMember),
            fieldInfo: typeof(EavAssociation).GetField("uuid", PrivateMember),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true,
            maxLength: 36);

        // The single key is Id, matching keyCount: 1.
        var key = runtimeEntityType.AddKey(new[] { id });
        runtimeEntityType.SetPrimaryKey(key);

        // These three non-unique indexes cover the nullable foreign-key columns used by
        // CreateForeignKey1 to 3.
        runtimeEntityType.AddIndex(new[] { attributeId });
        runtimeEntityType.AddIndex(new[] { choiceDefaultValueId });
        runtimeEntityType.AddIndex(new[] { defaultFileId });
        // SyncId and Uuid must each be distinct across rows.
        runtimeEntityType.AddIndex(new[] { syncId }, unique: true);
        runtimeEntityType.AddIndex(new[] { uuid }, unique: true);
        // A location type can be linked to a given attribute only once. For example,
        // (LocationTypeId 5, AttributeId 9) cannot appear twice, but (5, 9) and (6, 9) can
        // coexist.
        runtimeEntityType.AddIndex(new[] { locationTypeId, attributeId }, unique: true);

        return runtimeEntityType;
    }

    /// <summary>
    /// Links AttributeId to the principal's Id. Cascade means deleting the attribute deletes these
    /// link rows. No inverse navigation is added on the principal.
    /// </summary>
    public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
    {
        var runtimeForeignKey = declaringEntityType.AddForeignKey(
            new[] { declaringEntityType.FindProperty("AttributeId")! },
            principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
            principalEntityType,
            deleteBehavior: DeleteBehavior.Cascade);

        // The property is resolved on the closed generic EavAssociation<LocationAttribute>, while
        // the backing field comes from the non-generic EavAssociation, which declares it.
        declaringEntityType.AddNavigation("Attribute",
            runtimeForeignKey,
            onDependent: true,
            typeof(LocationAttribute),
            propertyInfo: typeof(EavAssociation<LocationAttribute>).GetProperty("Attribute", PublicMember),
            fieldInfo: typeof(EavAssociation).GetField("attribute", PrivateMember),
            propertyAccessMode: PropertyAccessMode.Field);

        return runtimeForeignKey;
    }

    /// <summary>
    /// SetNull means deleting the referenced choice clears ChoiceDefaultValueId instead of deleting
    /// this row.
    /// </summary>
    public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
    {
        var runtimeForeignKey = declaringEntityType.AddForeignKey(
            new[] { declaringEntityType.FindProperty("ChoiceDefaultValueId")! },
            principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
            principalEntityType,
            deleteBehavior: DeleteBehavior.SetNull);

        declaringEntityType.AddNavigation("ChoiceDefaultValue",
            runtimeForeignKey,
            onDependent: true,
            typeof(AttributeChoice),
            propertyInfo: typeof(EavAssociation).GetProperty("ChoiceDefaultValue", PublicMember),
            fieldInfo: typeof(EavAssociation).GetField("choiceDefaultValue", PrivateMember),
            propertyAccessMode: PropertyAccessMode.Field);

        return runtimeForeignKey;
    }

    /// <summary>
    /// As with the choice default, deleting the referenced file only nulls DefaultFileId.
    /// </summary>
    public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
    {
        var runtimeForeignKey = declaringEntityType.AddForeignKey(
            new[] { declaringEntityType.FindProperty("DefaultFileId")! },
            principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
            principalEntityType,
            deleteBehavior: DeleteBehavior.SetNull);

        declaringEntityType.AddNavigation("DefaultFile",
            runtimeForeignKey,
            onDependent: true,
            typeof(FileMetaData),
            propertyInfo: typeof(EavAssociation).GetProperty("DefaultFile", PublicMember),
            fieldInfo: typeof(EavAssociation).GetField("defaultFile", PrivateMember),
            propertyAccessMode: PropertyAccessMode.Field);

        return runtimeForeignKey;
    }

    /// <summary>
    /// This is the owning relationship. Deleting a location type cascades to its link rows, and it
    /// is the only foreign key here with navigations on both sides.
    /// </summary>
    public static RuntimeForeignKey CreateForeignKey4(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
    {
        var runtimeForeignKey = declaringEntityType.AddForeignKey(
            new[] { declaringEntityType.FindProperty("LocationTypeId")! },
            principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
            principalEntityType,
            deleteBehavior: DeleteBehavior.Cascade);

        declaringEntityType.AddNavigation("LocationType",
            runtimeForeignKey,
            onDependent: true,
            typeof(LocationType),
            propertyInfo: typeof(LocationTypeAttribute).GetProperty("LocationType", PublicMember),
            fieldInfo: typeof(LocationTypeAttribute).GetField("locationType", PrivateMember),
            propertyAccessMode: PropertyAccessMode.Field);

        // The principal gets the inverse collection, so the same foreign key is reachable from
        // LocationType.Attributes and from LocationTypeAttribute.LocationType.
        principalEntityType.AddNavigation("Attributes",
            runtimeForeignKey,
            onDependent: false,
            typeof(ICollection<LocationTypeAttribute>),
            propertyInfo: typeof(LocationType).GetProperty("Attributes", PublicMember),
            fieldInfo: typeof(LocationType).GetField("attributes", PrivateMember),
            propertyAccessMode: PropertyAccessMode.Field);

        return runtimeForeignKey;
    }

    /// <summary>
    /// Maps the entity to the table "LocationTypeAttribute". Schema, view, function and SQL query
    /// are set to null, so no schema, view, function or raw query is configured for it.
    /// </summary>
    public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
    {
        runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
        runtimeEntityType.AddAnnotation("Relational:Schema", null);
        runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
        runtimeEntityType.AddAnnotation("Relational:TableName", "LocationTypeAttribute");
        runtimeEntityType.AddAnnotation("Relational:ViewName", null);
        runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
    }
}
