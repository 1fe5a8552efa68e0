/*
 * Builds the Entity Framework Core runtime metadata for the DeviceLink entity: its sixteen mapped
 * properties, its primary key and twelve indexes, ten foreign keys with dependent-side
 * navigations, and its relational table annotations. Create must run first, because every
 * CreateForeignKeyN method looks up its own foreign-key property on the entity type by name and
 * dereferences that lookup with the null-forgiving operator. Each CreateForeignKeyN also needs the
 * principal entity type it is given to already hold a key on its Id property. CreateAnnotations
 * works on the entity type that Create returned.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Holds no state; every method receives the runtime model objects it mutates and either
    /// returns the new metadata element or adds to the entity type in place.
    /// </summary>
    [EntityFrameworkInternal]
    public class DeviceLinkEntityType
    {
        /// <summary>
        /// Registers DeviceLink in the model and adds all scalar properties, the key and the
        /// indexes, but no relationships; those come from the CreateForeignKeyN methods, which rely
        /// on the properties added here. When baseEntityType is null the entity type is registered
        /// without a base type.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // The counts declare how many members this entity type will hold. Adding or removing a
            // property, index, key or relationship means updating the matching count. The
            // change-tracking strategy makes EF rely on the entity raising property-changing and
            // property-changed notifications rather than snapshot comparison, while still keeping
            // original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DeviceLink",
                typeof(LordaLin.Imms.Data.Entities.DeviceLink),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 16,
                navigationCount: 11,
                foreignKeyCount: 10,
                unnamedIndexCount: 12,
                namedIndexCount: 0,
                keyCount: 1);

            // Id is declared on the shared DataEntity base, so reflection targets that type. With
            // DeclaredOnly, a lookup on DeviceLink itself would return null. Sentinel 0 marks an
            // unsaved key: an entity added with Id 0 gets a store-generated value on insert.
            // Changing Id after a save makes EF throw.
            var Id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                sentinel: 0L);

            // Non-nullable flag backed by the named field _disabled, which EF uses when it reads
            // and writes the value. The false sentinel is the CLR default for bool.
            var Disabled = runtimeEntityType.AddProperty(
                "Disabled",
                typeof(bool),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetProperty("Disabled", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetField("_disabled", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: false,
                sentinel: false);

            // FromId, ToId, TypeId and Uuid are declared on the closed generic EntityLink<Device,
            // Device, DeviceLinkType>, so their property and backing-field lookups must name that
            // exact closed type. FromId is nullable, which makes the From relationship optional.
            var FromId = runtimeEntityType.AddProperty(
                "FromId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.EntityLink<LordaLin.Imms.Data.Entities.Device, LordaLin.Imms.Data.Entities.Device, LordaLin.Imms.Data.Entities.DeviceLinkType>).GetProperty("FromId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.EntityLink<LordaLin.Imms.Data.Entities.Device, LordaLin.Imms.Data.Entities.Device, LordaLin.Imms.Data.Entities.DeviceLinkType>).GetField("<FromId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                sentinel: null);

            // FromPointId is an auto-property on DeviceLink, so EF binds to its backing field. A
            // null value means no FromPoint device is linked.
            var FromPointId = runtimeEntityType.AddProperty(
                "FromPointId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetProperty("FromPointId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetField("<FromPointId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                sentinel: null);

            // Foreign-key column for the FromPort navigation. Null leaves the relationship unset.
            var FromPortId = runtimeEntityType.AddProperty(
                "FromPortId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetProperty("FromPortId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetField("<FromPortId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                sentinel: null);

            // Points at a DeviceLinkUpdate. Its relationship uses SetNull, so this column is
            // cleared rather than the row deleted when that update goes away.
            var LastUpdateId = runtimeEntityType.AddProperty(
                "LastUpdateId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetProperty("LastUpdateId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetField("<LastUpdateId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                sentinel: null);

            // Second non-nullable flag, backed by _markedForPurge. As with Disabled, false serves
            // as the sentinel.
            var MarkedForPurge = runtimeEntityType.AddProperty(
                "MarkedForPurge",
                typeof(bool),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetProperty("MarkedForPurge", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetField("_markedForPurge", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: false,
                sentinel: false);

            // Optional reference to a Device through the Provider navigation. Deleting that device
            // cascades to this link.
            var ProviderId = runtimeEntityType.AddProperty(
                "ProviderId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetProperty("ProviderId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetField("<ProviderId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                sentinel: null);

            // Declared on DataEntity with field syncId. A unique index is added below, so two
            // links cannot share a non-null SyncId.
            var SyncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                sentinel: null);

            // Enum-typed property with no explicit nullability. Because it is a non-nullable value
            // type, it is required.
            var SyncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncStatus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            // The sentinel is taken from the stored value 0 after conversion back to
            // DataSyncStatus, not from a CLR enum literal. Whichever enum value maps to 0 counts
            // as unset.
            SyncStatus.SetSentinelFromProviderValue(0);

            // Optional link to an AssemblyTemplateElement. Its relationship uses SetNull, so
            // deleting the template clears this column and keeps the link row.
            var TemplateId = runtimeEntityType.AddProperty(
                "TemplateId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetProperty("TemplateId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetField("<TemplateId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                sentinel: null);

            // Counterpart of FromId on the same EntityLink base type. Both endpoints reference
            // Device and both cascade on delete.
            var ToId = runtimeEntityType.AddProperty(
                "ToId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.EntityLink<LordaLin.Imms.Data.Entities.Device, LordaLin.Imms.Data.Entities.Device, LordaLin.Imms.Data.Entities.DeviceLinkType>).GetProperty("ToId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.EntityLink<LordaLin.Imms.Data.Entities.Device, LordaLin.Imms.Data.Entities.Device, LordaLin.Imms.Data.Entities.DeviceLinkType>).GetField("<ToId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                sentinel: null);

            // Mirrors FromPointId for the target end. It feeds the ToPoint navigation.
            var ToPointId = runtimeEntityType.AddProperty(
                "ToPointId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetProperty("ToPointId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetField("<ToPointId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                sentinel: null);

            // Mirrors FromPortId for the target end. It feeds the ToPort navigation.
            var ToPortId = runtimeEntityType.AddProperty(
                "ToPortId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetProperty("ToPortId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetField("<ToPortId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                sentinel: null);

            // Refers to a DeviceLinkType through the Type navigation. Deleting that type cascades
            // to every link that uses it.
            var TypeId = runtimeEntityType.AddProperty(
                "TypeId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.EntityLink<LordaLin.Imms.Data.Entities.Device, LordaLin.Imms.Data.Entities.Device, LordaLin.Imms.Data.Entities.DeviceLinkType>).GetProperty("TypeId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.EntityLink<LordaLin.Imms.Data.Entities.Device, LordaLin.Imms.Data.Entities.Device, LordaLin.Imms.Data.Entities.DeviceLinkType>).GetField("<TypeId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                sentinel: null);

            // Backed by _uuid on EntityLink. The 36-character limit matches the hyphenated text
            // form of a GUID (32 hex digits plus 4 hyphens). A unique index is added for it below.
            var Uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.EntityLink<LordaLin.Imms.Data.Entities.Device, LordaLin.Imms.Data.Entities.Device, LordaLin.Imms.Data.Entities.DeviceLinkType>).GetProperty("Uuid", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.EntityLink<LordaLin.Imms.Data.Entities.Device, LordaLin.Imms.Data.Entities.Device, LordaLin.Imms.Data.Entities.DeviceLinkType>).GetField("_uuid", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 36,
                sentinel: null);

            // The single key is on Id. Setting it as the primary key is what lets other entity
            // types' foreign keys find it through FindKey on Id.
            var key = runtimeEntityType.AddKey(
                new[] { Id });
            runtimeEntityType.SetPrimaryKey(key);

            // Every foreign-key column gets its own single-column, non-unique index. The twelve
            // indexes are these ten plus the two unique ones on SyncId and Uuid.
            var index = runtimeEntityType.AddIndex(
                new[] { FromId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { FromPointId });

            var index1 = runtimeEntityType.AddIndex(
                new[] { FromPortId });

            var index2 = runtimeEntityType.AddIndex(
                new[] { LastUpdateId });

            var index3 = runtimeEntityType.AddIndex(
                new[] { ProviderId });

            // Unique index on the nullable SyncId column. Duplicate non-null values fail at save
            // time.
            var index4 = runtimeEntityType.AddIndex(
                new[] { SyncId },
                unique: true);

            var index5 = runtimeEntityType.AddIndex(
                new[] { TemplateId });

            var index6 = runtimeEntityType.AddIndex(
                new[] { ToId });

            var index7 = runtimeEntityType.AddIndex(
                new[] { ToPointId });

            var index8 = runtimeEntityType.AddIndex(
                new[] { ToPortId });

            var index9 = runtimeEntityType.AddIndex(
                new[] { TypeId });

            // Uniqueness on Uuid enforces one link per identifier string.
            var index10 = runtimeEntityType.AddIndex(
                new[] { Uuid },
                unique: true);

            // The caller passes this instance to CreateAnnotations and uses it as the declaring
            // type for each CreateForeignKeyN.
            return runtimeEntityType;
        }

        /// <summary>
        /// Wires FromId to the principal's Id key and exposes the principal as the From navigation.
        /// The caller must pass the Device entity type as principal; the method itself does not
        /// check this.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // FindProperty and FindKey are forced non-null with the ! operator. If Create has not
            // run, or the principal lacks a key on Id, the call fails instead of returning null.
            // Cascade means deleting the principal Device deletes this link.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("FromId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // onDependent true puts the navigation on DeviceLink, pointing at the principal. The
            // property and _from field are resolved on the EntityLink base type, where they are
            // declared.
            declaringEntityType.AddNavigation("From",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.Device),
                typeof(LordaLin.Imms.Data.Entities.EntityLink<LordaLin.Imms.Data.Entities.Device, LordaLin.Imms.Data.Entities.Device, LordaLin.Imms.Data.Entities.DeviceLinkType>).GetProperty("From", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.EntityLink<LordaLin.Imms.Data.Entities.Device, LordaLin.Imms.Data.Entities.Device, LordaLin.Imms.Data.Entities.DeviceLinkType>).GetField("_from", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same pattern as CreateForeignKey1, for FromPointId and the FromPoint navigation. The
        /// property and field are resolved on DeviceLink, with cascade delete.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("FromPointId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            declaringEntityType.AddNavigation("FromPoint",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.Device),
                typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetProperty("FromPoint", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetField("_fromPoint", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links FromPortId to a Device key. Removing that device cascades to this link.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("FromPortId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            declaringEntityType.AddNavigation("FromPort",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.Device),
                typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetProperty("FromPort", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetField("_fromPort", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Unlike the Device relationships, this one uses SetNull. Deleting the referenced
        /// DeviceLinkUpdate clears LastUpdateId and keeps the link row.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey4(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The principal passed here must be the DeviceLinkUpdate entity type, which must
            // already have its Id key.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LastUpdateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            declaringEntityType.AddNavigation("LastUpdate",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.DeviceLinkUpdate),
                typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetProperty("LastUpdate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetField("_lastUpdate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Provider relationship to Device. It cascades, so deleting the provider device removes
        /// its links.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey5(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ProviderId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            declaringEntityType.AddNavigation("Provider",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.Device),
                typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetProperty("Provider", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetField("_provider", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Template relationship to AssemblyTemplateElement. It uses SetNull, so a deleted template
        /// leaves the link in place with TemplateId null.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey6(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("TemplateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            declaringEntityType.AddNavigation("Template",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.AssemblyTemplateElement),
                typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetProperty("Template", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetField("_template", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Target-end counterpart of CreateForeignKey1. The property and _to field come from the
        /// EntityLink base type.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey7(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ToId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            declaringEntityType.AddNavigation("To",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.Device),
                typeof(LordaLin.Imms.Data.Entities.EntityLink<LordaLin.Imms.Data.Entities.Device, LordaLin.Imms.Data.Entities.Device, LordaLin.Imms.Data.Entities.DeviceLinkType>).GetProperty("To", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.EntityLink<LordaLin.Imms.Data.Entities.Device, LordaLin.Imms.Data.Entities.Device, LordaLin.Imms.Data.Entities.DeviceLinkType>).GetField("_to", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Target-end counterpart of CreateForeignKey2, for ToPointId and ToPoint, with cascade
        /// delete.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey8(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ToPointId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            declaringEntityType.AddNavigation("ToPoint",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.Device),
                typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetProperty("ToPoint", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetField("_toPoint", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Target-end counterpart of CreateForeignKey3, for ToPortId and ToPort, with cascade
        /// delete.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey9(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ToPortId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            declaringEntityType.AddNavigation("ToPort",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.Device),
                typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetProperty("ToPort", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeviceLink).GetField("_toPort", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links TypeId to a DeviceLinkType key. It cascades, so removing a link type deletes every
        /// link of that type.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey10(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("TypeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            declaringEntityType.AddNavigation("Type",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.DeviceLinkType),
                typeof(LordaLin.Imms.Data.Entities.EntityLink<LordaLin.Imms.Data.Entities.Device, LordaLin.Imms.Data.Entities.Device, LordaLin.Imms.Data.Entities.DeviceLinkType>).GetProperty("Type", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.EntityLink<LordaLin.Imms.Data.Entities.Device, LordaLin.Imms.Data.Entities.Device, LordaLin.Imms.Data.Entities.DeviceLinkType>).GetField("_type", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Gives the entity type its relational mapping. Of the six annotations, only TableName
        /// carries a value.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null function, SQL query and view annotations mean DeviceLink is mapped only to a
            // table, not to a function, raw query or view.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the provider's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Rows are stored in the DeviceLink table; queries and saves for this entity use this
            // name.
            runtimeEntityType.AddAnnotation("Relational:TableName", "DeviceLink");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            // Together with the null ViewName, this leaves no view mapping on the entity type.
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
