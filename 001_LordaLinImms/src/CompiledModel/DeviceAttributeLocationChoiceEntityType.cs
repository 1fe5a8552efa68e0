/*
 * Builds the runtime metadata Entity Framework Core uses for the DeviceAttributeLocationChoice
 * entity, in place of building it from conventions at startup. Create registers the entity with
 * its six scalar properties, primary key and two indexes. The two foreign-key methods wire
 * AttributeId and ChoiceId to their principals' Id keys and attach the navigations.
 * CreateAnnotations maps the entity to its table. The property lookups in the foreign-key methods
 * only succeed after Create has run on this entity.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.ValueGeneration;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class DeviceAttributeLocationChoiceEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // The counts passed here match the members added below: six properties, one key and
            // two unnamed indexes in Create, and two foreign keys and two navigations declared in
            // the other methods. Keep them in step when members are added or removed.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DeviceAttributeLocationChoice",
                typeof(DeviceAttributeLocationChoice),
                baseEntityType,
                sharedClrType: false,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyCount: 6,
                complexPropertyCount: 0,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Id is taken from DataEntity, while later properties come from EavAttributeCondition
            // and EavAttributeConditionChoice, so DeclaredOnly lookups must name the class that
            // actually declares each member. With sentinel 0L and OnAdd generation, a new entity
            // whose Id is still 0 has its key generated on insert. A changed Id after saving
            // throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: false,
                valueGenerated: ValueGenerated.OnAdd,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // PropertyAccessMode.Field makes EF read and write the compiler-generated backing
            // field directly, so any logic in the AttributeId setter is not run when entities are
            // materialized.
            var attributeId = runtimeEntityType.AddProperty(
                "AttributeId",
                typeof(long?),
                propertyInfo: typeof(EavAttributeCondition).GetProperty("AttributeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavAttributeCondition).GetField("<AttributeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var choiceId = runtimeEntityType.AddProperty(
                "ChoiceId",
                typeof(long?),
                propertyInfo: typeof(EavAttributeConditionChoice).GetProperty("ChoiceId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavAttributeConditionChoice).GetField("<ChoiceId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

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
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: false);
            // The enum value whose stored form is 0 is treated as the unset value for SyncStatus.
            syncStatus.SetSentinelFromProviderValue(0);

            // WidgetOrder is non-nullable with a 0 sentinel, so an order of 0 counts as not
            // explicitly set.
            var widgetOrder = runtimeEntityType.AddProperty(
                "WidgetOrder",
                typeof(int),
                propertyInfo: typeof(EavAttributeCondition).GetProperty("WidgetOrder", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavAttributeCondition).GetField("_widgetOrder", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: false,
                sentinel: 0);

            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // One unnamed index is added for each foreign-key column, AttributeId and ChoiceId.
            var index = runtimeEntityType.AddIndex(
                new[] { attributeId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { choiceId });

            return runtimeEntityType;
        }

        /// <summary>
        /// Must run after Create on both entity types, because it looks up AttributeId here and a
        /// key on Id on the principal. Both lookups use the null-forgiving operator, so neither is
        /// checked before use.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // With ClientSetNull, deleting a tracked principal sets AttributeId to null on tracked
            // dependents in memory rather than deleting them. AttributeId is nullable, which this
            // relies on.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.ClientSetNull);

            // The Attribute navigation on the dependent side is typed as EavAttribute and backed
            // by the _attribute field.
            var attribute = declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                typeof(EavAttribute),
                propertyInfo: typeof(EavAttributeCondition).GetProperty("Attribute", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavAttributeCondition).GetField("_attribute", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: false);

            // The inverse collection is added to the principal, so the principal passed in must be
            // the DeviceAttribute entity type whose locationChoiceConditions field backs it.
            var locationChoiceCondition = principalEntityType.AddNavigation("LocationChoiceConditions",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<DeviceAttributeLocationChoice>),
                propertyInfo: typeof(DeviceAttribute).GetProperty("LocationChoiceConditions", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceAttribute).GetField("locationChoiceConditions", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: false);

            return runtimeForeignKey;
        }

        /// <summary>
        /// ChoiceId relationship, with the same ClientSetNull rule and nullable column as the
        /// AttributeId one.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ChoiceId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.ClientSetNull);

            // Only the dependent-side Choice navigation is added here. The principal gets no
            // collection back to these entities.
            var choice = declaringEntityType.AddNavigation("Choice",
                runtimeForeignKey,
                onDependent: true,
                typeof(AttributeChoice),
                propertyInfo: typeof(EavAttributeConditionChoice).GetProperty("Choice", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavAttributeConditionChoice).GetField("_choice", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: false);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null function, schema, SQL query and view annotations leave the entity mapped only
            // to the table named below, in the default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "DeviceAttributeLocationChoice");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
