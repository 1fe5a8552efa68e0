/*
 * Builds the runtime metadata that lets EF Core map DeviceLinkTypeDeviceType without building its
 * model from conventions. Create registers the entity with seven properties, a primary key on Id
 * and five indexes. The three CreateForeignKey methods then tie DeviceTypeId, LinkTypeId and
 * PointTypeId to the Id key of a principal entity type, with navigations. They look up properties
 * by name, so Create must run on the declaring type first, and each principal must already have
 * its Id key. CreateAnnotations maps the entity to the DeviceLinkTypeDeviceType table.
 */
using System.Collections.Generic;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms;
using LordaLin.Imms.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// The attribute marks the class as EF Core internal API, meant for EF Core's own use and not
    /// for application code.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class DeviceLinkTypeDeviceTypeEntityType
    {
        /// <summary>
        /// baseEntityType is null when the entity has no mapped base type. The counts match what
        /// the rest of this class adds to the type: seven AddProperty calls, one key and five
        /// indexes, plus three foreign keys and three dependent-side navigations from the
        /// CreateForeignKey methods.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // This change-tracking strategy has EF Core rely on the entity's property changing and
            // changed notifications instead of snapshot comparison, while still keeping original
            // values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DeviceLinkTypeDeviceType",
                typeof(DeviceLinkTypeDeviceType),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 7,
                navigationCount: 3,
                foreignKeyCount: 3,
                unnamedIndexCount: 5,
                keyCount: 1);

            // Id, SyncId and SyncStatus are read by reflection from DataEntity, not from the
            // entity class, because DeclaredOnly finds members only on the type that declares
            // them. Id is generated by the store on insert. The sentinel 0L means an Id of 0
            // counts as not yet set, and Throw makes any change to Id after saving fail.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(DataEntity).GetField("id", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // PropertyAccessMode.Field has EF Core read and write the auto-property's backing
            // field directly, so no setter code runs when entities are loaded or tracked. The same
            // holds for every property and navigation here.
            var deviceTypeId = runtimeEntityType.AddProperty(
                "DeviceTypeId",
                typeof(long?),
                propertyInfo: typeof(DeviceLinkTypeDeviceType).GetProperty("DeviceTypeId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(DeviceLinkTypeDeviceType).GetField("<DeviceTypeId>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // LinkTypeId is nullable, so a row can exist without a link type. CreateForeignKey2
            // uses it as the foreign key to DeviceLinkType.
            var linkTypeId = runtimeEntityType.AddProperty(
                "LinkTypeId",
                typeof(long?),
                propertyInfo: typeof(DeviceLinkTypeDeviceType).GetProperty("LinkTypeId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(DeviceLinkTypeDeviceType).GetField("<LinkTypeId>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // Unlike the foreign-key columns, Name maps through the explicit field _name rather
            // than an auto-property backing field.
            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(DeviceLinkTypeDeviceType).GetProperty("Name", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(DeviceLinkTypeDeviceType).GetField("_name", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // PointTypeId is the foreign-key column that CreateForeignKey3 links to a DeviceType.
            var pointTypeId = runtimeEntityType.AddProperty(
                "PointTypeId",
                typeof(long?),
                propertyInfo: typeof(DeviceLinkTypeDeviceType).GetProperty("PointTypeId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(DeviceLinkTypeDeviceType).GetField("<PointTypeId>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // SyncId is nullable, so the unique index added below constrains only the rows that
            // carry a value.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // SyncStatus is a non-nullable DataSyncStatus enum declared on DataEntity.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // The sentinel is given as the provider value 0 and converted to the enum, so the enum
            // member stored as 0 counts as the unset value.
            syncStatus.SetSentinelFromProviderValue(0);

            // The key is Id alone. The CreateForeignKey methods look up keys of the same
            // single-column Id shape on their principal types.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // Setting it as primary key is what identity resolution and change tracking use to
            // tell instances of this entity apart.
            runtimeEntityType.SetPrimaryKey(key);

            // A unique index on DeviceTypeId allows at most one row per device type value. Its
            // foreign key is still exposed as a collection on the principal side.
            var index = runtimeEntityType.AddIndex(
                new[] { deviceTypeId },
                unique: true);

            // Non-unique, so many rows may point at the same DeviceLinkType; the index speeds
            // joins and the cascade deletes on that column.
            var index0 = runtimeEntityType.AddIndex(
                new[] { linkTypeId });

            // Name is unique across all rows of this table.
            var index1 = runtimeEntityType.AddIndex(
                new[] { name },
                unique: true);

            // Non-unique index for the PointTypeId foreign key; several rows may share one point
            // type.
            var index2 = runtimeEntityType.AddIndex(
                new[] { pointTypeId });

            // Unique index on SyncId, so two rows cannot hold the same sync identifier.
            var index3 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // The returned type is what callers pass as declaringEntityType to the foreign-key
            // methods and to CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// FindKey returns null if the principal has no key on an Id property. The trailing ! only
        /// silences the nullable warning, so the principal must be fully created first.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade means deleting the principal DeviceType also deletes the dependent rows that
            // reference it.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceTypeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            // The dependent-side reference is exposed as DeviceType and backed by the field
            // _deviceType.
            var deviceType = declaringEntityType.AddNavigation("DeviceType",
                runtimeForeignKey,
                onDependent: true,
                typeof(DeviceType),
                propertyInfo: typeof(DeviceLinkTypeDeviceType).GetProperty("DeviceType", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(DeviceLinkTypeDeviceType).GetField("_deviceType", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            // The inverse navigation on DeviceType is the collection LinkType, backed by
            // _linkType. It holds every DeviceLinkTypeDeviceType whose DeviceTypeId points at that
            // device type.
            var linkType = principalEntityType.AddNavigation("LinkType",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<DeviceLinkTypeDeviceType>),
                propertyInfo: typeof(DeviceType).GetProperty("LinkType", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(DeviceType).GetField("_linkType", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            // Returning the key lets the caller attach further metadata to this relationship.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Same pattern as CreateForeignKey1, but keyed on LinkTypeId with DeviceLinkType as the
        /// principal.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade delete: removing a DeviceLinkType removes its dependent rows here.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LinkTypeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            // The dependent-side reference navigation is LinkType, typed DeviceLinkType and backed
            // by this entity's _linkType field.
            var linkType = declaringEntityType.AddNavigation("LinkType",
                runtimeForeignKey,
                onDependent: true,
                typeof(DeviceLinkType),
                propertyInfo: typeof(DeviceLinkTypeDeviceType).GetProperty("LinkType", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(DeviceLinkTypeDeviceType).GetField("_linkType", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            // On DeviceLinkType the inverse collection is Templates, backed by _templates.
            var templates = principalEntityType.AddNavigation("Templates",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<DeviceLinkTypeDeviceType>),
                propertyInfo: typeof(DeviceLinkType).GetProperty("Templates", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(DeviceLinkType).GetField("_templates", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            // The returned key is the one both navigations were just attached to.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Unlike the other two methods, this relationship gets a navigation only on the dependent
        /// side. PointTypeId links to a principal whose navigation type is DeviceType.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade delete here too, so deleting the principal also deletes rows that reference
            // it through PointTypeId.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PointTypeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            // The PointType reference, backed by _pointType, has no matching collection on the
            // principal.
            var pointType = declaringEntityType.AddNavigation("PointType",
                runtimeForeignKey,
                onDependent: true,
                typeof(DeviceType),
                propertyInfo: typeof(DeviceLinkTypeDeviceType).GetProperty("PointType", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(DeviceLinkTypeDeviceType).GetField("_pointType", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            // The caller receives the key to finish wiring the relationship.
            return runtimeForeignKey;
        }

        /// <summary>
        /// These relational annotations decide where queries and commands for this entity go.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // A null function name means the entity is not mapped to a database function.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the provider's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            // A null SQL query means the entity is not read through a raw SQL definition.
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Reads and writes go to the table named DeviceLinkTypeDeviceType.
            runtimeEntityType.AddAnnotation("Relational:TableName", "DeviceLinkTypeDeviceType");
            // A null view name means the entity is not mapped to a view.
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            // With no view mapped, the view schema is also null.
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
