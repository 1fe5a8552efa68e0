/*
 * Builds the runtime metadata for WorkFormSectionConditionChoice, whose rows point to an
 * AttributeChoice and to a WorkFormSectionCondition. Create registers the entity type with its
 * five properties, primary key and three indexes. CreateForeignKey1 and CreateForeignKey2 then
 * find ChoiceId and ConditionId by name and tie them to each principal's Id key. For that reason
 * Create must have run on this type, and the principals must already have their Id keys, before
 * either foreign-key method is called. CreateAnnotations then sets the table mapping.
 */
namespace LordaLin.Imms.CompiledModel
{
    using System.Collections.Generic;
    using System.Reflection;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.ChangeTracking;
    using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Metadata.Internal;
    using Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal;

    /// <summary>
    ///     <para>
    ///         This class contains the entity type construction code for the <c>LordaLin.Imms.Data.Entities.WorkFormSectionConditionChoice</c> entity type.
    ///     </para>
    ///     <para>
    ///         This type is internal to Entity Framework Core and is not subject to the same versioning contract
    ///         as other parts of the API. It must not be used outside of the framework.
    ///     </para>
    /// </summary>
    [EntityFrameworkInternal]
    public class WorkFormSectionConditionChoiceEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // The counts match what is added for this type: five properties, one key and three
            // indexes below, plus two foreign keys and two navigations from the foreign-key
            // methods. Keep them in step whenever a member is added or removed. This tracking
            // strategy expects the entity to raise property-changing and property-changed
            // notifications, and it still keeps original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.WorkFormSectionConditionChoice",
                typeof(LordaLin.Imms.Data.Entities.WorkFormSectionConditionChoice),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id lives in the shared DataEntity base, in its private id field. It is generated on
            // insert whenever it still holds the sentinel 0L, so a new entity with Id 0 receives a
            // database value. Changing it after the entity has been saved makes the save throw.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("Id", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // ChoiceId and ConditionId are nullable and use the hidden backing fields of
            // auto-properties. A row can therefore exist without either link, which makes both
            // relationships optional.
            var choiceId = runtimeEntityType.AddProperty(
                "ChoiceId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.WorkFormSectionConditionChoice).GetProperty("ChoiceId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.WorkFormSectionConditionChoice).GetField("<ChoiceId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var conditionId = runtimeEntityType.AddProperty(
                "ConditionId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.WorkFormSectionConditionChoice).GetProperty("ConditionId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.WorkFormSectionConditionChoice).GetField("<ConditionId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // SyncId and SyncStatus also come from DataEntity fields. SyncId is the column of the
            // unique index added further down.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel for the enum is set from store value 0, not from a named member. A
            // SyncStatus equal to whatever maps from 0 is treated as unset.
            syncStatus.SetSentinelFromProviderValue(0);

            var key = runtimeEntityType.AddKey(
                new[] { id });
            // The single key on Id becomes the primary key. Other types' foreign keys that target
            // this entity would look it up by the same property.
            runtimeEntityType.SetPrimaryKey(key);

            // The indexes on ChoiceId and ConditionId are not unique, so the same choice or
            // condition can appear in many rows.
            var index = runtimeEntityType.AddIndex(
                new[] { choiceId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { conditionId });

            // Only SyncId is constrained to be unique, so two rows may not carry the same SyncId
            // value.
            var index1 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // ChoiceId points at AttributeChoice's Id key, and with Cascade, deleting that choice
            // deletes these rows. No inverse navigation is added on the principal, so the link can
            // only be followed from this side.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ChoiceId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            declaringEntityType.AddNavigation("Choice", runtimeForeignKey, onDependent: true, typeof(LordaLin.Imms.Data.Entities.AttributeChoice), propertyInfo: typeof(LordaLin.Imms.Data.Entities.WorkFormSectionConditionChoice).GetProperty("Choice", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance), fieldInfo: typeof(LordaLin.Imms.Data.Entities.WorkFormSectionConditionChoice).GetField("choice", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // ConditionId is linked the same way to WorkFormSectionCondition's Id key, again with
            // cascade delete.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ConditionId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            declaringEntityType.AddNavigation("Condition", runtimeForeignKey, onDependent: true, typeof(LordaLin.Imms.Data.Entities.WorkFormSectionCondition), propertyInfo: typeof(LordaLin.Imms.Data.Entities.WorkFormSectionConditionChoice).GetProperty("Condition", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance), fieldInfo: typeof(LordaLin.Imms.Data.Entities.WorkFormSectionConditionChoice).GetField("condition", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), propertyAccessMode: PropertyAccessMode.Field);

            // The inverse collection lets a condition reach its rows through the private choices
            // field. This uses the same foreign key as the Condition reference above.
            principalEntityType.AddNavigation("Choices", runtimeForeignKey, onDependent: false, typeof(ICollection<LordaLin.Imms.Data.Entities.WorkFormSectionConditionChoice>), propertyInfo: typeof(LordaLin.Imms.Data.Entities.WorkFormSectionCondition).GetProperty("Choices", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance), fieldInfo: typeof(LordaLin.Imms.Data.Entities.WorkFormSectionCondition).GetField("choices", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The entity is mapped to its own table. The null entries record that no schema, view,
            // SQL query or function is mapped.
            runtimeEntityType.AddAnnotation("Relational:TableName", "WorkFormSectionConditionChoice");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
