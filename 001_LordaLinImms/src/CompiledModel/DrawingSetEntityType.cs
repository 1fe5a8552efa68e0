/*
 * Builds the Entity Framework Core runtime metadata for the DrawingSet entity: its fifteen
 * properties, primary key, six indexes, five foreign keys with their navigations, and its
 * relational table mapping. Create registers the entity type and its scalar properties on a
 * RuntimeModel, and it must run first, because each CreateForeignKeyN method looks up the
 * dependent column by name on the type Create returned. Each of those methods also looks up the
 * key on a principal entity type that has to be built already. CreateAnnotations then attaches the
 * table-mapping annotations. Values are read and written through reflection on the public
 * properties and their private backing fields.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Holds no state of its own. Each method works only on the RuntimeModel or entity types passed
    /// in, so calling one twice on the same type would try to add the same members again.
    /// </summary>
    [EntityFrameworkInternal]
    public class DrawingSetEntityType
    {
        /// <summary>
        /// Adds DrawingSet to the model, under baseEntityType when one is given, and declares its
        /// properties, the primary key on Id and the indexes. It returns the entity type so the
        /// foreign-key and annotation methods can be called on that same instance.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // With this change-tracking strategy the entity is expected to raise property-changing
            // and property-changed notifications, and EF Core still keeps original values. The
            // counts describe the members declared for this type: propertyCount 15 matches the
            // fifteen AddProperty calls below, and unnamedIndexCount 6 matches the six AddIndex
            // calls.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DrawingSet",
                typeof(DrawingSet),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 15,
                navigationCount: 7,
                foreignKeyCount: 5,
                unnamedIndexCount: 6,
                keyCount: 1);

            // Id, SyncId and SyncStatus are declared on DataEntity, and DeclaredOnly lookups on
            // DrawingSet would not find them, so their reflection targets are taken from
            // DataEntity. A sentinel of 0 marks an unsaved key, so an Id left at 0 gets a
            // generated value on insert. Changing Id after the entity has been saved throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                sentinel: 0L);

            // Created, LastModified and Updated all pass through DateTimeValueConverter on their
            // way to and from the database, and null is allowed on both sides.
            var created = runtimeEntityType.AddProperty(
                "Created",
                typeof(DateTime?),
                propertyInfo: typeof(DrawingSet).GetProperty("Created", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DrawingSet).GetField("created", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // Auto-properties have no hand-written field, so the foreign-key columns bind to the
            // auto-property backing field by its fixed name. Renaming the property without
            // changing this string leaves fieldInfo null.
            var createdById = runtimeEntityType.AddProperty(
                "CreatedById",
                typeof(long?),
                propertyInfo: typeof(DrawingSet).GetProperty("CreatedById", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DrawingSet).GetField("<CreatedById>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // Description is nullable and capped at 8000 characters; longer text does not fit the
            // column.
            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(DrawingSet).GetProperty("Description", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DrawingSet).GetField("description", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 8000);

            var designConnectorId = runtimeEntityType.AddProperty(
                "DesignConnectorId",
                typeof(long?),
                propertyInfo: typeof(DrawingSet).GetProperty("DesignConnectorId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DrawingSet).GetField("<DesignConnectorId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // Disabled and MarkedForPurge use false as their sentinel, so false is the value EF
            // Core treats as not set for these flags.
            var disabled = runtimeEntityType.AddProperty(
                "Disabled",
                typeof(bool),
                propertyInfo: typeof(DrawingSet).GetProperty("Disabled", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DrawingSet).GetField("disabled", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);

            var lastModified = runtimeEntityType.AddProperty(
                "LastModified",
                typeof(DateTime?),
                propertyInfo: typeof(DrawingSet).GetProperty("LastModified", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DrawingSet).GetField("lastModified", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            var locationId = runtimeEntityType.AddProperty(
                "LocationId",
                typeof(long?),
                propertyInfo: typeof(DrawingSet).GetProperty("LocationId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DrawingSet).GetField("<LocationId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var markedForPurge = runtimeEntityType.AddProperty(
                "MarkedForPurge",
                typeof(bool),
                propertyInfo: typeof(DrawingSet).GetProperty("MarkedForPurge", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DrawingSet).GetField("markedForPurge", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: false);

            // Name is nullable with no length limit declared here, and it is the last column of
            // the composite unique index below.
            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(DrawingSet).GetProperty("Name", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DrawingSet).GetField("name", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var rootDeviceId = runtimeEntityType.AddProperty(
                "RootDeviceId",
                typeof(long?),
                propertyInfo: typeof(DrawingSet).GetProperty("RootDeviceId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DrawingSet).GetField("<RootDeviceId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // SyncId is nullable and is kept unique by its own index further down.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // SyncStatus is not kept in a variable because no key or index refers to it. Its
            // sentinel is given as provider value 0 and is converted back to a DataSyncStatus.
            runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)).SetSentinelFromProviderValue(0);

            var updated = runtimeEntityType.AddProperty(
                "Updated",
                typeof(DateTime?),
                propertyInfo: typeof(DrawingSet).GetProperty("Updated", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DrawingSet).GetField("updated", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            var updatedById = runtimeEntityType.AddProperty(
                "UpdatedById",
                typeof(long?),
                propertyInfo: typeof(DrawingSet).GetProperty("UpdatedById", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DrawingSet).GetField("<UpdatedById>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // The primary key has the single column Id. The foreign-key methods find this key on
            // each principal type through that type's own Id property.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            var index = runtimeEntityType.AddIndex(
                new[] { createdById });

            var index0 = runtimeEntityType.AddIndex(
                new[] { designConnectorId });

            var index1 = runtimeEntityType.AddIndex(
                new[] { locationId });

            // Two drawing sets cannot share the same non-null SyncId.
            var index2 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            var index3 = runtimeEntityType.AddIndex(
                new[] { updatedById });

            // Rejects a second drawing set with the same RootDeviceId, LocationId and Name. For
            // example, two rows of (5, 9, "Main") conflict, while (5, 9, "Main") and (5, 10,
            // "Main") do not.
            var index4 = runtimeEntityType.AddIndex(
                new[] { rootDeviceId, locationId, name },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links CreatedById to the Id key of the principal type, here the User entity, and adds
        /// the CreatedBy reference on DrawingSet. SetNull means that deleting the user clears
        /// CreatedById and keeps the drawing set. FindProperty returns null for an unknown name, so
        /// Create must already have run on declaringEntityType.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // The navigation lives on the dependent side only; this relationship declares no
            // collection back on User.
            var createdBy = declaringEntityType.AddNavigation("CreatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(DrawingSet).GetProperty("CreatedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DrawingSet).GetField("createdBy", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // DesignConnectorId is the foreign key. SetNull detaches drawing sets from a deleted
            // DesignConnectorProfile instead of deleting them.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DesignConnectorId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            var designConnector = declaringEntityType.AddNavigation("DesignConnector",
                runtimeForeignKey,
                onDependent: true,
                typeof(DesignConnectorProfile),
                propertyInfo: typeof(DrawingSet).GetProperty("DesignConnector", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DrawingSet).GetField("designConnector", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // This is the only relationship here that also declares the inverse collection,
            // DesignConnectorProfile.DrawingSets, bound to its private _drawingSets field, so both
            // ends of the link are kept in step when they are tracked.
            var drawingSets = principalEntityType.AddNavigation("DrawingSets",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<DrawingSet>),
                propertyInfo: typeof(DesignConnectorProfile).GetProperty("DrawingSets", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DesignConnectorProfile).GetField("_drawingSets", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Unlike the other four relationships this one cascades, so deleting a Location also
            // deletes every drawing set whose LocationId points to it.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LocationId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            var location = declaringEntityType.AddNavigation("Location",
                runtimeForeignKey,
                onDependent: true,
                typeof(Location),
                propertyInfo: typeof(DrawingSet).GetProperty("Location", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DrawingSet).GetField("location", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey4(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // RootDeviceId references Device. With SetNull, deleting the device clears
            // RootDeviceId, and that nulls one column of the composite unique index.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("RootDeviceId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            var rootDevice = declaringEntityType.AddNavigation("RootDevice",
                runtimeForeignKey,
                onDependent: true,
                typeof(Device),
                propertyInfo: typeof(DrawingSet).GetProperty("RootDevice", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DrawingSet).GetField("rootDevice", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey5(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // UpdatedById is mapped the same way as CreatedById: it references User, uses SetNull,
            // and has a dependent-side navigation only.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UpdatedById") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            var updatedBy = declaringEntityType.AddNavigation("UpdatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(DrawingSet).GetProperty("UpdatedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DrawingSet).GetField("updatedBy", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps DrawingSet to a table and to nothing else. The function, SQL query and view
        /// annotations are null, and the schema is null, so the default schema applies.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name is given explicitly as DrawingSet, so renaming the class does not
            // rename the table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "DrawingSet");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
