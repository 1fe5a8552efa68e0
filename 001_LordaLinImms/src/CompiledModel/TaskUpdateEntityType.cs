/*
 * Registers runtime metadata for TaskUpdate, a type in a discriminated hierarchy that shares the
 * EntityUpdate table with other update types. Create adds its four own columns, which sit on top
 * of the base entity type passed in. CreateForeignKey1 then ties TaskStatusReasonId to a
 * TaskStatusReason. CreateAnnotations maps the type to the table.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class TaskUpdateEntityType
    {
        /// <summary>
        /// The base entity type must be supplied for the key and inherited properties to exist;
        /// this type itself declares none.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // Rows for this type carry "TaskUpdate" in the DTYPE discriminator column. keyCount is
            // 0 because the key comes from the base type, and two derived types are expected below
            // it.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.TaskUpdate",
                typeof(TaskUpdate),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                discriminatorProperty: "DTYPE",
                discriminatorValue: "TaskUpdate",
                derivedTypesCount: 2,
                propertyCount: 4,
                foreignKeyCount: 1,
                unnamedIndexCount: 1,
                keyCount: 0,
                navigationCount: 1,
                skipNavigationCount: 0,
                servicePropertyCount: 0);

            var Progress = runtimeEntityType.AddProperty(
                "Progress",
                typeof(int?),
                propertyInfo: typeof(TaskUpdate).GetProperty("Progress", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(TaskUpdate).GetField("progress", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // TaskReset is a non-nullable bool; the false sentinel means an unchanged false is
            // treated as unset when inserting.
            var TaskReset = runtimeEntityType.AddProperty(
                "TaskReset",
                typeof(bool),
                propertyInfo: typeof(TaskUpdate).GetProperty("TaskReset", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(TaskUpdate).GetField("taskReset", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);

            // The enum is nullable and stored as a string column, so renaming an enum member
            // changes what is written and breaks reading of existing rows.
            var TaskStatus = runtimeEntityType.AddProperty(
                "TaskStatus",
                typeof(TaskStatus?),
                propertyInfo: typeof(TaskUpdate).GetProperty("TaskStatus", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(TaskUpdate).GetField("taskStatus", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            var TaskStatusReasonId = runtimeEntityType.AddProperty(
                "TaskStatusReasonId",
                typeof(long?),
                propertyInfo: typeof(TaskUpdate).GetProperty("TaskStatusReasonId", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(TaskUpdate).GetField("<TaskStatusReasonId>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Non-unique index on TaskStatusReasonId, backing the foreign key in
            // CreateForeignKey1.
            var index = runtimeEntityType.AddIndex(
                new[] { TaskStatusReasonId });

            return runtimeEntityType;
        }

        /// <summary>
        /// Joins TaskStatusReasonId to TaskStatusReason.Id; the reason type's Id and key must
        /// already be built.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Restrict means EF Core neither deletes nor nulls updates that still reference a
            // deleted reason. The relationship is optional, so a null TaskStatusReasonId is
            // allowed.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("TaskStatusReasonId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Restrict,
                unique: false,
                required: false,
                requiredDependent: false,
                ownership: false);

            var taskStatusReason = declaringEntityType.AddNavigation("TaskStatusReason",
                runtimeForeignKey,
                onDependent: true,
                typeof(TaskStatusReason),
                propertyInfo: typeof(TaskUpdate).GetProperty("TaskStatusReason", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(TaskUpdate).GetField("taskStatusReason", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// The table name is EntityUpdate, not TaskUpdate, because this type shares one table with
        /// the rest of its hierarchy and is told apart by DTYPE.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "EntityUpdate");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
