/*
 * Builds the EF Core runtime metadata for the ValueRangeAttributeChoice entity, which links a
 * ValueRange to an AttributeChoice. Create registers the entity type with its five properties,
 * primary key and three indexes. CreateForeignKey1 and CreateForeignKey2 then wire the ChoiceId
 * and ValueRangeId foreign keys and their navigations. CreateAnnotations maps the type to its
 * table. The foreign-key methods find properties by name, so Create must already have run on the
 * declaring type, and each principal type must already have a key on Id.
 */
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.Extensions.DependencyInjection;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class ValueRangeAttributeChoiceEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts size the type's storage up front and match what follows: five properties,
            // two navigations on this type (Choices goes on ValueRange), two foreign keys, three
            // indexes and one key. This change-tracking strategy requires the entity to raise
            // property-changing and property-changed notifications.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.ValueRangeAttributeChoice",
                typeof(ValueRangeAttributeChoice),
                baseEntityType,
                sharedClrType: false,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id and the sync properties are declared on the DataEntity base class, so the
            // DeclaredOnly lookups search DataEntity, not the derived type. A value of 0 counts as
            // unset, so the database generates the Id on insert. Throw rejects any change to Id
            // after it has been saved.
            var id = runtimeEntityType.AddProperty(
                "Id", typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Field access goes straight to the compiler-generated backing field of the
            // auto-property, bypassing the setter.
            var choiceId = runtimeEntityType.AddProperty(
                "ChoiceId", typeof(long),
                propertyInfo: typeof(ValueRangeAttributeChoice).GetProperty("ChoiceId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ValueRangeAttributeChoice).GetField("<ChoiceId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            // Nullable, with null as the unset value, so an entity that has not been synced can
            // carry no SyncId.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId", typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus", typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: null);
            // The sentinel is set after the property is added. It is given as the provider value
            // 0, so whichever DataSyncStatus value is stored as 0 counts as not set.
            syncStatus.SetSentinelFromProviderValue(0);

            var valueRangeId = runtimeEntityType.AddProperty(
                "ValueRangeId", typeof(long),
                propertyInfo: typeof(ValueRangeAttributeChoice).GetProperty("ValueRangeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ValueRangeAttributeChoice).GetField("<ValueRangeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            // The primary key is Id alone. The foreign keys below target the principals' Id keys
            // in the same way.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);
            // A non-unique index on ChoiceId, so many rows may refer to one choice. The composite
            // index below starts with ValueRangeId, so it cannot serve lookups by ChoiceId alone.
            runtimeEntityType.AddIndex(
                new[] { choiceId });

            runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // Each value range and choice pair may occur only once. For example, a second row with
            // ValueRangeId 3 and ChoiceId 7 is rejected.
            runtimeEntityType.AddIndex(
                new[] { valueRangeId, choiceId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// ChoiceId refers to the principal's Id. The link is required, and cascade delete removes
        /// these rows when their AttributeChoice is deleted. Only the dependent-side Choice
        /// navigation is added, so the principal gets no inverse collection here.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ChoiceId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            declaringEntityType.AddNavigation("Choice",
                runtimeForeignKey,
                onDependent: true,
                typeof(AttributeChoice),
                propertyInfo: typeof(ValueRangeAttributeChoice).GetProperty("Choice", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ValueRangeAttributeChoice).GetField("choice", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same pattern for ValueRangeId: a required link with cascade delete, so deleting a
        /// ValueRange removes its choice links.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ValueRangeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            declaringEntityType.AddNavigation("ValueRange",
                runtimeForeignKey,
                onDependent: true,
                typeof(ValueRange),
                propertyInfo: typeof(ValueRangeAttributeChoice).GetProperty("ValueRange", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ValueRangeAttributeChoice).GetField("valueRange", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // With onDependent false, the navigation goes on the principal side, giving ValueRange
            // a Choices collection backed by its choices field.
            principalEntityType.AddNavigation("Choices",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<ValueRangeAttributeChoice>),
                propertyInfo: typeof(ValueRange).GetProperty("Choices", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ValueRange).GetField("choices", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Only the table name is given. The null annotations leave the type unmapped to any
        /// function, SQL query or view, and leave its schema unset.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "ValueRangeAttributeChoice");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
