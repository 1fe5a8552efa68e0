/*
 * Builds the Entity Framework Core runtime metadata for the WorkFormValueLong entity: seven
 * field-backed properties, a primary key on Id, four indexes, two cascade-delete foreign keys with
 * their navigations, and its table mapping. Create must run first, because the foreign-key methods
 * look up the "AttributeId" and "FormDataId" properties by name on the type it returns. Those
 * methods also need the principal types to already hold a key on "Id". CreateAnnotations then
 * attaches the relational mapping to the same RuntimeEntityType.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ValueGeneration;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class WorkFormValueLongEntityType
    {
        /// <summary>
        /// Registers the entity type on the model and returns it, so the caller can pass it to the
        /// foreign-key and annotation methods; a null baseEntityType makes it a root type.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts match what this class adds to this type: seven properties, one key, four
            // indexes, two foreign keys and the two dependent-side navigations Attribute and
            // FormData. The change-tracking strategy relies on the entity raising both
            // property-changing and property-changed notifications.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.WorkFormValueLong",
                typeof(WorkFormValueLong),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 7,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 4,
                keyCount: 1);

            // Id lives on the DataEntity base and is read and written through its "id" field. The
            // 0L sentinel marks an unsaved entity, so a zero Id is generated on insert, and
            // changing Id after saving throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Declared on EavValue<long> and mapped through the auto-property's backing field;
            // nullable, and used as the foreign key in CreateForeignKey1.
            var attributeId = runtimeEntityType.AddProperty(
                "AttributeId",
                typeof(long?),
                propertyInfo: typeof(EavValue<long>).GetProperty("AttributeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavValue<long>).GetField("<AttributeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Unlike the other properties, FormDataId is declared on WorkFormValueLong itself; it
            // is the foreign key in CreateForeignKey2.
            var formDataId = runtimeEntityType.AddProperty(
                "FormDataId",
                typeof(long?),
                propertyInfo: typeof(WorkFormValueLong).GetProperty("FormDataId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WorkFormValueLong).GetField("<FormDataId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Nullable, and covered below by a unique index.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel is given as the stored value 0, so a SyncStatus whose stored form is 0
            // counts as not set.
            syncStatus.SetSentinelFromProviderValue(0);

            // Limited to 36 characters and covered by a unique index below.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(EavValue<long>).GetProperty("Uuid", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavValue<long>).GetField("_uuid", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);

            // Declared on EavLong; the 0L sentinel means a zero Value is treated as unset.
            var value = runtimeEntityType.AddProperty(
                "Value",
                typeof(long),
                propertyInfo: typeof(EavLong).GetProperty("Value", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavLong).GetField("_value", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            // Single-column key on Id; the foreign-key methods find the principal types' keys the
            // same way, through their "Id" property.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Non-unique, so many values can share one FormDataId parent.
            var index = runtimeEntityType.AddIndex(
                new[] { formDataId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            var index1 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            // Column order matters: AttributeId comes first, so the index serves lookups by
            // AttributeId alone or by AttributeId together with Value.
            var index2 = runtimeEntityType.AddIndex(
                new[] { attributeId, value });
            return runtimeEntityType;
        }

        /// <summary>
        /// Links AttributeId to the principal's Id key, so deleting the principal deletes its
        /// dependent values. Only the dependent-side Attribute navigation is added; the principal
        /// gets no inverse collection here.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            var attribute = declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                typeof(EavAttribute),
                propertyInfo: typeof(EavValue<long>).GetProperty("Attribute", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavValue<long>).GetField("_attribute", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Links FormDataId to the principal's Id key with cascade delete. Unlike
            // CreateForeignKey1, it adds navigations on both ends of the relationship.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("FormDataId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            var formData = declaringEntityType.AddNavigation("FormData",
                runtimeForeignKey,
                onDependent: true,
                typeof(WorkFormNativeData),
                propertyInfo: typeof(WorkFormValueLong).GetProperty("FormData", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WorkFormValueLong).GetField("formData", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // Adds the inverse collection to the principal type (onDependent: false), through the
            // longValues field of WorkFormNativeData.
            var longValues = principalEntityType.AddNavigation("LongValues",
                runtimeForeignKey,
                onDependent: false,
                typeof(System.Collections.Generic.ICollection<WorkFormValueLong>),
                propertyInfo: typeof(WorkFormNativeData).GetProperty("LongValues", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WorkFormNativeData).GetField("longValues", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the entity to the WorkFormValueLong table. The null function, schema, SQL query and
        /// view entries mean it maps to no function, query or view.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "WorkFormValueLong");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
