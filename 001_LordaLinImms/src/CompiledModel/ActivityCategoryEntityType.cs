/*
 * Registers the ActivityCategory entity with an EF Core RuntimeModel and gives it its relational
 * mapping. Create adds ten properties, one primary key on Id and two indexes, and returns the
 * RuntimeEntityType. CreateAnnotations then takes that returned object, so Create must run first.
 * Id, SyncId and SyncStatus are bound to members declared on DataEntity, and the rest to members
 * declared on ActivityCategory. Every property uses PropertyAccessMode.Field, so EF reads and
 * writes the backing fields directly rather than going through the property accessors.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Holds no state; both members are static and act only on the RuntimeModel or
    /// RuntimeEntityType passed in.
    /// </summary>
    [EntityFrameworkInternal]
    public class ActivityCategoryEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts presize the entity type and match what is added below: ten properties,
            // two indexes and one key. Change them together when a property or index is added. The
            // tracking strategy makes EF rely on property-changing and property-changed
            // notifications from the entity while still keeping original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.ActivityCategory",
                typeof(ActivityCategory),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 10,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Id is the captured key property, generated on insert. An entity whose Id is still
            // the sentinel 0 gets a store-generated value. Changing Id after it has been saved
            // makes the save throw.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);
            // A false sentinel means EF treats false as "not set" when deciding whether a database
            // default applies.
            runtimeEntityType.AddProperty(
                "Billable",
                typeof(bool),
                propertyInfo: typeof(ActivityCategory).GetProperty("Billable", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ActivityCategory).GetField("billable", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);
            // The only string here with a length cap: Description is limited to 8000 characters,
            // while Name has no maxLength.
            runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(ActivityCategory).GetProperty("Description", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ActivityCategory).GetField("description", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 8000);
            runtimeEntityType.AddProperty(
                "Disabled",
                typeof(bool),
                propertyInfo: typeof(ActivityCategory).GetProperty("Disabled", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ActivityCategory).GetField("disabled", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);
            // LastModified is nullable and passes through DateTimeValueConverter on its way to and
            // from the store.
            runtimeEntityType.AddProperty(
                "LastModified",
                typeof(DateTime?),
                propertyInfo: typeof(ActivityCategory).GetProperty("LastModified", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ActivityCategory).GetField("lastModified", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            // Captured so it can be used in the composite index with Type further down.
            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(ActivityCategory).GetProperty("Name", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ActivityCategory).GetField("name", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // Captured for the unique index below. It is declared on DataEntity, so the binding
            // looks up the field there.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // The sentinel is set from the provider value 0. This means the enum member that maps
            // to 0 in the store counts as "not set".
            runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field).SetSentinelFromProviderValue(0);
            // The nullable ActivityCategoryType enum is stored as a string column rather than as
            // its numeric value. It is captured for the composite index.
            var type = runtimeEntityType.AddProperty(
                "Type",
                typeof(ActivityCategoryType?),
                propertyInfo: typeof(ActivityCategory).GetProperty("Type", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ActivityCategory).GetField("type", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));
            runtimeEntityType.AddProperty(
                "WithoutSRWT",
                typeof(bool),
                propertyInfo: typeof(ActivityCategory).GetProperty("WithoutSRWT", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ActivityCategory).GetField("withoutSRWT", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);

            // A single-column key on Id, which becomes the primary key on the next line.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // No two rows may share the same SyncId value.
            var index = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // A non-unique index over Name then Type, so duplicate name and type pairs are
            // allowed. Column order follows the array order.
            var index0 = runtimeEntityType.AddIndex(
                new[] { name, type });

            return runtimeEntityType;
        }

        /// <summary>
        /// Call this only with the object returned by Create. The null annotations leave the
        /// schema, view, function and SQL query unset, so the entity maps only to the named table.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name matches the entity class name; renaming either one does not update
            // the other.
            runtimeEntityType.AddAnnotation("Relational:TableName", "ActivityCategory");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
