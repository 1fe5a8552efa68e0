/*
 * Builds the Entity Framework Core runtime metadata for the DeviceTaskTemplateDeviceType entity, a
 * row that links a task template to a device type and optionally to a form. Create registers the
 * entity with its nine scalar properties, its primary key and its four indexes. The three
 * CreateForeignKey methods then look those properties up by name on the same entity and attach the
 * relationships and navigations, so they must run after Create, and after the principal entity
 * types and their Id keys exist. CreateAnnotations maps the entity to its table. The counts passed
 * to AddEntityType match exactly what these methods add, so adding a property, navigation, foreign
 * key, index or key here means updating those counts too.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ChangeTracking;
#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Marks the type as Entity Framework infrastructure that application code is not meant to call
    /// directly.
    /// </summary>
    [EntityFrameworkInternal]
    public class DeviceTaskTemplateDeviceTypeEntityType
    {
        /// <summary>
        /// Registers the entity type on the given model and returns it for the later foreign key
        /// and annotation steps. baseEntityType defaults to null, yet Id, SyncId and SyncStatus
        /// still bind to members that the DataEntity class declares.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // Change tracking expects the entity to raise both changing and changed notifications,
            // and keeps original values so updates can be detected.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DeviceTaskTemplateDeviceType",
                typeof(LordaLin.Imms.Data.Entities.DeviceTaskTemplateDeviceType),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 9,
                navigationCount: 3,
                foreignKeyCount: 3,
                unnamedIndexCount: 4,
                keyCount: 1);
            // Id is the primary key. The database assigns it on insert, the value 0 marks it as
            // not yet assigned, and changing it after a save throws. Its property and field are
            // looked up on DataEntity rather than on the entity class.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);
            // Nullable foreign key to the task template, bound to the auto-property's backing
            // field. It is also the first column of the unique pair index defined below.
            var deviceTaskTemplateId = runtimeEntityType.AddProperty(
                "DeviceTaskTemplateId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DeviceTaskTemplateDeviceType).GetProperty("DeviceTaskTemplateId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeviceTaskTemplateDeviceType).GetField("<DeviceTaskTemplateId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            // Nullable foreign key to the device type. It gets its own index and is also the
            // second column of the unique pair index.
            var deviceTypeId = runtimeEntityType.AddProperty(
                "DeviceTypeId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DeviceTaskTemplateDeviceType).GetProperty("DeviceTypeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeviceTaskTemplateDeviceType).GetField("<DeviceTypeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            // Nullable foreign key to a WorkForm, indexed on its own.
            var formId = runtimeEntityType.AddProperty(
                "FormId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DeviceTaskTemplateDeviceType).GetProperty("FormId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeviceTaskTemplateDeviceType).GetField("<FormId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            // Free-text formula, nullable and limited to 2048 characters in the model.
            runtimeEntityType.AddProperty(
                "Formula",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DeviceTaskTemplateDeviceType).GetProperty("Formula", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeviceTaskTemplateDeviceType).GetField("formula", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 2048);
            // Second formula text with the same 2048-character limit.
            runtimeEntityType.AddProperty(
                "FormulaHours",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DeviceTaskTemplateDeviceType).GetProperty("FormulaHours", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeviceTaskTemplateDeviceType).GetField("formulaHours", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 2048);
            // SyncId also comes from DataEntity. The unique index below keeps any two rows from
            // sharing the same SyncId value.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            // SyncStatus is a non-nullable enum inherited from DataEntity.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            // The sentinel is given as a provider value, so whichever enum member is stored as 0
            // counts as the unset value.
            syncStatus.SetSentinelFromProviderValue(0);
            // A nullable enum that is stored in the database as a string rather than a number.
            runtimeEntityType.AddProperty(
                "UnitOfMeasure",
                typeof(LordaLin.Imms.Client.MeasureUnit?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DeviceTaskTemplateDeviceType).GetProperty("UnitOfMeasure", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeviceTaskTemplateDeviceType).GetField("unitOfMeasure", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                providerPropertyType: typeof(string));
            // The single key on Id becomes the primary key that other entities' foreign keys can
            // target.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);
            // Plain index on DeviceTypeId, which speeds lookups of link rows by device type.
            var index = runtimeEntityType.AddIndex(
                new[] { deviceTypeId });
            // Plain index on FormId.
            var index0 = runtimeEntityType.AddIndex(
                new[] { formId });
            // Unique index on SyncId.
            var index1 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);
            // A task template can list a given device type at most once. For example, template 5
            // paired with device type 7 may appear in only one row.
            var index2 = runtimeEntityType.AddIndex(
                new[] { deviceTaskTemplateId, deviceTypeId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links DeviceTaskTemplateId to the Id key of the task template. Cascade delete removes
        /// the link rows when their template is deleted. The null-forgiving lookups assume Create
        /// has already added the property and that the principal already has its Id key.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceTaskTemplateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // Reference navigation on the link row back to its task template.
            var deviceTaskTemplate = declaringEntityType.AddNavigation("DeviceTaskTemplate",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.DeviceTaskTemplate),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DeviceTaskTemplateDeviceType).GetProperty("DeviceTaskTemplate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeviceTaskTemplateDeviceType).GetField("deviceTaskTemplate", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // Inverse collection on the template holding its link rows. This is the one navigation
            // that DeviceTaskTemplateEntityType declares in its navigationCount.
            var deviceTypes = principalEntityType.AddNavigation("DeviceTypes",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<LordaLin.Imms.Data.Entities.DeviceTaskTemplateDeviceType>),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DeviceTaskTemplate).GetProperty("DeviceTypes", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeviceTaskTemplate).GetField("deviceTypes", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links DeviceTypeId to the device type's Id key with cascade delete. Only the
        /// dependent-side navigation is added, so no collection is registered on DeviceType.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceTypeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // Reference navigation from the link row to its device type.
            var deviceType = declaringEntityType.AddNavigation("DeviceType",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.DeviceType),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DeviceTaskTemplateDeviceType).GetProperty("DeviceType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeviceTaskTemplateDeviceType).GetField("deviceType", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links FormId to the WorkForm's Id key. With cascade delete, removing a form also removes
        /// the link rows that point to it.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("FormId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // Reference navigation from the link row to its WorkForm, exposed as Form.
            var form = declaringEntityType.AddNavigation("Form",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.WorkForm),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DeviceTaskTemplateDeviceType).GetProperty("Form", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeviceTaskTemplateDeviceType).GetField("form", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the entity to a plain table named DeviceTaskTemplateDeviceType. The null function,
        /// SQL query and view annotations mean it is read from that table rather than from a view
        /// or query, and the null schema leaves the schema choice to the provider default.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "DeviceTaskTemplateDeviceType");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
