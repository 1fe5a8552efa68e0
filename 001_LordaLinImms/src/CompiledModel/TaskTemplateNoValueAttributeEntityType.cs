/*
 * Defines the runtime EF Core metadata for TaskTemplateNoValueAttribute, a row that links one
 * EavAttribute to one TaskTemplate. Create registers the entity type with five properties, an Id
 * primary key and an index on each of the two link columns. CreateForeignKey1 and
 * CreateForeignKey2 then find those properties by name, so Create must run first.
 * CreateAnnotations maps the type to its table.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.EntityFrameworkCore.ValueGeneration;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Stateless holder of static builders; the model-building code calls them in order: Create,
    /// then the foreign keys, then the annotations.
    /// </summary>
    [EntityFrameworkInternal]
    public class TaskTemplateNoValueAttributeEntityType
    {
        /// <summary>
        /// A null baseEntityType makes this a root type, and derivedTypesCount 0 declares that it
        /// has no subtypes.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts size the entity type's storage and have to match what is added below: 5
            // properties, 2 navigations, 2 foreign keys, 2 unnamed indexes and 1 key. They need
            // updating whenever a member is added or removed. The change-tracking strategy
            // requires the entity class to raise property changing and changed notifications.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.TaskTemplateNoValueAttribute",
                typeof(LordaLin.Imms.Data.Entities.TaskTemplateNoValueAttribute),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                derivedTypesCount: 0,
                propertyCount: 5,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Id is declared on the DataEntity base class, so reflection targets DataEntity with
            // DeclaredOnly. With OnAdd generation and a sentinel of 0L, an Id of 0 counts as unset
            // and the database supplies the value on insert. Throw makes SaveChanges fail if Id is
            // modified after the entity has been saved.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // The field is the backing field of the auto-implemented AttributeId property. Being
            // nullable long, the link can be empty.
            var attributeId = runtimeEntityType.AddProperty(
                "AttributeId",
                typeof(Nullable<long>),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.TaskTemplateNoValueAttribute).GetProperty("AttributeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.TaskTemplateNoValueAttribute).GetField("<AttributeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // SyncId also comes from DataEntity. It is kept in no variable because no key or index
            // uses it.
            runtimeEntityType.AddProperty(
                "SyncId",
                typeof(Nullable<long>),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The sentinel is given as the provider value, enum value 0 stored as Int32. A
            // SyncStatus equal to that value is treated as not set.
            runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field).SetSentinelFromProviderValue((object)(Int32)(global::LordaLin.Imms.Data.DataSyncStatus)0);

            // TaskTemplateId is the second nullable link column and is also bound through its
            // auto-property backing field.
            var taskTemplateId = runtimeEntityType.AddProperty(
                "TaskTemplateId",
                typeof(Nullable<long>),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.TaskTemplateNoValueAttribute).GetProperty("TaskTemplateId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.TaskTemplateNoValueAttribute).GetField("<TaskTemplateId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The single key over Id is made the primary key; the foreign keys from other types
            // resolve it through FindKey on Id.
            var key = runtimeEntityType.AddKey(new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // One unnamed index per foreign key column, matching unnamedIndexCount 2.
            var index = runtimeEntityType.AddIndex(new[] { attributeId });

            var index0 = runtimeEntityType.AddIndex(new[] { taskTemplateId });

            return runtimeEntityType;
        }

        /// <summary>
        /// AttributeId references the Id key of EavAttribute. Cascade means deleting an attribute
        /// deletes every link row that uses it. Only the dependent-side Attribute navigation is
        /// registered.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // Field access via the attribute field; DeclaredOnly requires the field and the
            // property to be declared on TaskTemplateNoValueAttribute.
            declaringEntityType.AddNavigation("Attribute", runtimeForeignKey, onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.EavAttribute),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.TaskTemplateNoValueAttribute).GetProperty("Attribute", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.TaskTemplateNoValueAttribute).GetField("attribute", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            return runtimeForeignKey;
        }

        /// <summary>
        /// TaskTemplateId references TaskTemplate's Id, also with Cascade. For example, deleting a
        /// template that has three such rows removes all three.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("TaskTemplateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // Adds the dependent-side TaskTemplate navigation, one of the two navigations counted
            // in Create.
            declaringEntityType.AddNavigation("TaskTemplate", runtimeForeignKey, onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.TaskTemplate),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.TaskTemplateNoValueAttribute).GetProperty("TaskTemplate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.TaskTemplateNoValueAttribute).GetField("taskTemplate", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // The inverse collection lives on TaskTemplate, backed by its _noValueAttributes
            // field, so it is not part of this type's navigationCount.
            principalEntityType.AddNavigation("NoValueAttributes", runtimeForeignKey, onDependent: false,
                typeof(System.Collections.Generic.ICollection<LordaLin.Imms.Data.Entities.TaskTemplateNoValueAttribute>),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.TaskTemplate).GetProperty("NoValueAttributes", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.TaskTemplate).GetField("_noValueAttributes", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps to the TaskTemplateNoValueAttribute table in the default schema. Unlike
        /// TaskTemplate, no mapping strategy annotation is set.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "TaskTemplateNoValueAttribute");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
