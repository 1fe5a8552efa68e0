/*
 * Describes the Organization entity to Entity Framework Core at runtime, without building the
 * model from conventions: Create registers the entity type, its eleven properties, its primary key
 * and three unique indexes on a RuntimeModel, and CreateAnnotations then maps it to a relational
 * table. CreateAnnotations works on the RuntimeEntityType that Create returns, so Create must run
 * first. Every property is read and written through its private backing field, found by reflection
 * on Organization or its DataEntity base.
 */
namespace LordaLin.Imms.CompiledModel
{
    using LordaLin.Imms.Client;
    using LordaLin.Imms.Data;
    using LordaLin.Imms.Data.Entities;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Metadata.Internal;
    using Microsoft.EntityFrameworkCore.Storage;
    using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
    using System;
    using System.Reflection;

    [EntityFrameworkInternal]
    public class OrganizationEntityType
    {
        /// <summary>
        /// The counts passed to AddEntityType size the entity's storage up front and must agree
        /// with what follows: 11 properties for the eleven AddProperty calls, 3 unnamed indexes for
        /// the three AddIndex calls and 1 key for the primary key. ExternalStatus and Type are
        /// nullable enums whose provider type is string, so they are stored as text.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.Organization",
                typeof(Organization),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                derivedTypesCount: 0,
                propertyCount: 11,
                complexPropertyCount: 0,
                navigationCount: 9,
                foreignKeyCount: 0,
                unnamedIndexCount: 3,
                namedIndexCount: 0,
                keyCount: 1);

            // Id and SyncId come from the DataEntity base type, so they are looked up there with
            // DeclaredOnly. With PropertyAccessMode.Field, EF sets the private id field directly
            // and skips the property setter. The 0L sentinel marks an unsaved entity, so an Id of
            // 0 lets the database generate the value on insert. PropertySaveBehavior.Throw makes
            // EF throw if Id is changed after the entity has been saved. If a backing field is
            // renamed, GetField returns null and the mapping no longer matches the class.
            var id = ((RuntimeTypeBase)runtimeEntityType).AddProperty(
                "Id",
                typeof(long),
                typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);
            ((RuntimeTypeBase)runtimeEntityType).AddProperty(
                "Abbreviation",
                typeof(string),
                typeof(Organization).GetProperty("Abbreviation", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(Organization).GetField("abbreviation", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            ((RuntimeTypeBase)runtimeEntityType).AddProperty(
                "Description",
                typeof(string),
                typeof(Organization).GetProperty("Description", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(Organization).GetField("description", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 8000);
            ((RuntimeTypeBase)runtimeEntityType).AddProperty(
                "Disabled",
                typeof(bool),
                typeof(Organization).GetProperty("Disabled", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(Organization).GetField("disabled", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);
            ((RuntimeTypeBase)runtimeEntityType).AddProperty(
                "ExternalStatus",
                typeof(OrganizationExternalStatus?),
                typeof(Organization).GetProperty("ExternalStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(Organization).GetField("externalStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));
            ((RuntimeTypeBase)runtimeEntityType).AddProperty(
                "LastModified",
                typeof(DateTime?),
                typeof(Organization).GetProperty("LastModified", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(Organization).GetField("lastModified", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            // Name is kept in a variable because the first unique index below is built on it, so
            // no two organizations may share a name.
            var name = ((RuntimeTypeBase)runtimeEntityType).AddProperty(
                "Name",
                typeof(string),
                typeof(Organization).GetProperty("Name", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(Organization).GetField("name", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // SyncId is kept for its own unique index. The SyncStatus property that follows sets
            // its sentinel from provider value 0, so the enum value stored as 0 counts as unset.
            var syncId = ((RuntimeTypeBase)runtimeEntityType).AddProperty(
                "SyncId",
                typeof(long?),
                typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            ((RuntimeTypeBase)runtimeEntityType).AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field).SetSentinelFromProviderValue(0);
            ((RuntimeTypeBase)runtimeEntityType).AddProperty(
                "Type",
                typeof(OrganizationType?),
                typeof(Organization).GetProperty("Type", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(Organization).GetField("type", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));
            // Uuid is capped at 36 characters and kept for the third unique index.
            var uuid = ((RuntimeTypeBase)runtimeEntityType).AddProperty(
                "Uuid",
                typeof(string),
                typeof(Organization).GetProperty("Uuid", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(Organization).GetField("uuid", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);

            // The primary key has the single column Id, and SetPrimaryKey makes this key the
            // entity's identity for tracking and updates.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Each AddIndex call reuses the index variable, which is overwritten each time, and
            // the returned entity type keeps all three indexes. Each index covers one column and
            // is unique.
            var index = runtimeEntityType.AddIndex(
                new[] { name },
                unique: true);

            index = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            index = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            // The entity type is returned so the caller can pass it on to CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Attaches the relational mapping as annotations. A null value means the entity is not
        /// mapped to a function, SQL query or view, and has no explicit schema.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Rows are read from and written to the table named Organization.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Organization");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
