/*
 * Describes the DeviceHistoryDatetime entity to Entity Framework Core as runtime metadata. Create
 * registers its scalar properties, primary key and indexes on the given RuntimeModel. The two
 * foreign-key methods then link it to an attribute row and a device history row, and
 * CreateAnnotations maps it to its table. The foreign-key methods find properties and keys by
 * name, so Create must already have run for this type, and each principal type must already have a
 * key on Id. Mapped members come from several classes in the entity's hierarchy, and each is
 * reached by reflection on the class that declares it.
 */
namespace LordaLin.Imms.CompiledModel
{
    using System;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    
    [EntityFrameworkInternal]
    public class DeviceHistoryDatetimeEntityType
    {
        /// <summary>
        /// Returns the new entity type so callers can hand it to CreateForeignKey1,
        /// CreateForeignKey2 and CreateAnnotations. The change-tracking strategy makes EF rely on
        /// the entity's changing and changed notifications instead of snapshot comparison, while
        /// still recording original values.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts match what this method and the foreign-key methods add: seven properties,
            // two navigations, two foreign keys, four unnamed indexes and one key. Keep them in
            // step when members are added or removed.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DeviceHistoryDatetime",
                typeof(LordaLin.Imms.Data.Entities.DeviceHistoryDatetime),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 7,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 4,
                keyCount: 1);

            // Id is declared on DataEntity, and DeclaredOnly means the lookup must target that
            // class. Field access reads and writes the id field directly, bypassing the setter. An
            // Id still at the sentinel 0 gets a generated value on insert, and changing it after
            // saving throws.
            var Id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("Id", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("id", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // AttributeId lives on EavValue<DateTime> as an auto-property, so its storage is the
            // backing field named here. It is nullable, so a row may have no attribute.
            var AttributeId = runtimeEntityType.AddProperty(
                "AttributeId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.EavValue<System.DateTime>).GetProperty("AttributeId", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.EavValue<System.DateTime>).GetField("<AttributeId>k__BackingField", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // HistoryId is declared on DeviceHistoryDatetime itself and is the nullable column
            // that CreateForeignKey2 turns into the History foreign key.
            var HistoryId = runtimeEntityType.AddProperty(
                "HistoryId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DeviceHistoryDatetime).GetProperty("HistoryId", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeviceHistoryDatetime).GetField("<HistoryId>k__BackingField", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var SyncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncId", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var SyncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncStatus", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel is given as a provider value, so the enum value stored as 0 is what EF
            // treats as unset for SyncStatus.
            SyncStatus.SetSentinelFromProviderValue(0);

            // Uuid comes from EavValue<DateTime> through the _uuid field, is nullable and is
            // limited to 36 characters.
            var Uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.EavValue<System.DateTime>).GetProperty("Uuid", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.EavValue<System.DateTime>).GetField("_uuid", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);

            // Value is declared on EavDatetime. Every read and write passes through
            // DateTimeValueConverter between the model DateTime and the stored form.
            var Value = runtimeEntityType.AddProperty(
                "Value",
                typeof(DateTime),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.EavDatetime).GetProperty("Value", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.EavDatetime).GetField("_value", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                valueConverter: new LordaLin.Imms.Data.DateTimeValueConverter());
            // This sentinel is a provider-side value converted back through
            // DateTimeValueConverter. Changing the converter therefore changes which model
            // DateTime EF treats as unset.
            Value.SetSentinelFromProviderValue(new System.DateTime(1, 1, 1, 4, 57, 0, 0, System.DateTimeKind.Utc));

            // The single key on Id becomes the primary key. The foreign-key methods look up the
            // same Id key on principal types.
            var key = runtimeEntityType.AddKey(
                new[] { Id });
            runtimeEntityType.SetPrimaryKey(key);

            // This is a non-unique index on HistoryId, so many rows may belong to one history.
            var index = runtimeEntityType.AddIndex(
                new[] { HistoryId });

            // SyncId must be unique, which keeps each sync identifier mapped to at most one row.
            var index0 = runtimeEntityType.AddIndex(
                new[] { SyncId },
                unique: true);

            // Uuid must be unique across rows.
            var index1 = runtimeEntityType.AddIndex(
                new[] { Uuid },
                unique: true);

            // This composite index puts AttributeId first, then Value, so the column order decides
            // which filters it can serve.
            var index2 = runtimeEntityType.AddIndex(
                new[] { AttributeId, Value });

            return runtimeEntityType;
        }
        
        /// <summary>
        /// Links AttributeId to the principal's Id key. Deleting an attribute cascades to its rows
        /// here. Only the dependent-side Attribute navigation is added, so the principal gets no
        /// collection back.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            // The navigation is read and written through the _attribute field declared on
            // EavValue<DateTime>. It is not loaded unless a query asks for it.
            declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.EavAttribute),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.EavValue<System.DateTime>).GetProperty("Attribute", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.EavValue<System.DateTime>).GetField("_attribute", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance),
                eagerLoaded: false);

            return runtimeForeignKey;
        }
        
        /// <summary>
        /// Links HistoryId to the principal's Id key with cascade delete, so removing a device
        /// history removes its datetime rows.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("HistoryId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            // History is the dependent-side reference, stored in the history field of
            // DeviceHistoryDatetime.
            declaringEntityType.AddNavigation("History",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.DeviceHistory),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DeviceHistoryDatetime).GetProperty("History", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeviceHistoryDatetime).GetField("history", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance),
                eagerLoaded: false);

            // TimeFields is the inverse collection on DeviceHistory, held in its timeFields field.
            // Both ends share runtimeForeignKey, so EF keeps them consistent as one relationship.
            principalEntityType.AddNavigation("TimeFields",
                runtimeForeignKey,
                onDependent: false,
                typeof(System.Collections.Generic.ICollection<LordaLin.Imms.Data.Entities.DeviceHistoryDatetime>),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DeviceHistory).GetProperty("TimeFields", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeviceHistory).GetField("timeFields", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance),
                eagerLoaded: false);

            return runtimeForeignKey;
        }
        
        /// <summary>
        /// Call this after Create. The null annotations leave the entity unmapped to any function,
        /// SQL query or view and without an explicit schema.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The entity is stored in the table named DeviceHistoryDatetime.
            runtimeEntityType.AddAnnotation("Relational:TableName", "DeviceHistoryDatetime");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
