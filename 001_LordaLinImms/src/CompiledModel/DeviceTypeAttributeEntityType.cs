/*
 * Builds Entity Framework Core runtime metadata for the DeviceTypeAttribute entity and registers
 * it on a RuntimeModel. Create adds the entity type, its thirteen scalar properties, its primary
 * key and its six indexes. Each CreateForeignKey method then looks those properties up by name to
 * link one nullable id column to a principal entity's Id key and attach navigations, so Create
 * must already have run for this type and for each principal type. CreateAnnotations maps the type
 * to its table. Every property is read and written through its backing field, not through its
 * property accessors.
 */
namespace LordaLin.Imms.CompiledModel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.ChangeTracking;
    using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Infrastructure.Internal;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Metadata.Internal;
    using Microsoft.EntityFrameworkCore.Storage;
    using Microsoft.EntityFrameworkCore.ValueGeneration;
    using Microsoft.EntityFrameworkCore.ValueGeneration.Internal;

    /// <summary>
    /// Holds only static builders that the model setup calls in turn. Nothing in the class keeps
    /// state between calls, and all results live in the RuntimeModel and entity types passed in.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class DeviceTypeAttributeEntityType
    {
        /// <summary>
        /// The counts given to AddEntityType must agree with what is added afterwards. There are 13
        /// AddProperty calls and 6 AddIndex calls here, 1 key, and 4 foreign keys and 4
        /// dependent-side navigations from the CreateForeignKey methods. Adding or removing a
        /// member means updating the matching count.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The change tracking strategy requires the entity to raise property changing and
            // changed notifications, and original values are still kept for updates. sharedClrType
            // false ties the CLR type to this one entity type, and no discriminator is set because
            // no derived types are counted.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DeviceTypeAttribute",
                typeof(global::LordaLin.Imms.Data.Entities.DeviceTypeAttribute),
                baseEntityType,
                sharedClrType: false,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyBag: false,
                discriminatorProperty: null,
                discriminatorValue: null,
                derivedTypesCount: 0,
                propertyCount: 13,
                complexPropertyCount: 0,
                navigationCount: 4,
                skipNavigationCount: 0,
                servicePropertyCount: 0,
                foreignKeyCount: 4,
                unnamedIndexCount: 6,
                namedIndexCount: 0,
                keyCount: 1,
                triggerCount: 0);

            // Id is declared on the DataEntity base type, and DeclaredOnly lookups only find
            // members on their declaring type, so the reflection must target DataEntity. With
            // sentinel 0L and OnAdd generation, an Id of 0 means unset and the store generates one
            // on insert. A nonzero Id such as 5 is inserted as given. Throw makes SaveChanges fail
            // if Id is changed after the row is saved.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Nullable link to the attribute row. It is the foreign key used by CreateForeignKey1
            // and is part of both the single-column index and the composite unique index. The
            // backing field name is the auto-property's own field, so it must match the property
            // name exactly.
            var attributeId = runtimeEntityType.AddProperty(
                "AttributeId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavAssociation).GetProperty("AttributeId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavAssociation).GetField("<AttributeId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // The nullable FieldBehavior enum is stored with a string provider type, so the
            // database column holds text and not a number. It is read and written through the
            // behavior field.
            var behavior = runtimeEntityType.AddProperty(
                "Behavior",
                typeof(global::LordaLin.Imms.Client.FieldBehavior?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavAssociation).GetProperty("Behavior", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavAssociation).GetField("behavior", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            // Nullable foreign key column for the default choice. CreateForeignKey2 finds it by
            // this exact name "ChoiceDefaultValueId".
            var choiceDefaultValueId = runtimeEntityType.AddProperty(
                "ChoiceDefaultValueId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavAssociation).GetProperty("ChoiceDefaultValueId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavAssociation).GetField("<ChoiceDefaultValueId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // Nullable foreign key column for the default file. CreateForeignKey3 finds it by this
            // name.
            var defaultFileId = runtimeEntityType.AddProperty(
                "DefaultFileId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavAssociation).GetProperty("DefaultFileId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavAssociation).GetField("<DefaultFileId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // The max length is 10485760, which is 10 × 1024 × 1024 characters. Strings longer
            // than that exceed the column's configured length.
            var defaultValue = runtimeEntityType.AddProperty(
                "DefaultValue",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavAssociation).GetProperty("DefaultValue", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavAssociation).GetField("defaultValue", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                maxLength: 10485760);

            // This is the only scalar property declared on DeviceTypeAttribute itself, not on a
            // base type. It is the foreign key used by CreateForeignKey4 and the first column of
            // the composite unique index.
            var deviceTypeId = runtimeEntityType.AddProperty(
                "DeviceTypeId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceTypeAttribute).GetProperty("DeviceTypeId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceTypeAttribute).GetField("<DeviceTypeId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // The formula text is capped at 8000 characters.
            var formula = runtimeEntityType.AddProperty(
                "Formula",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavAssociation).GetProperty("Formula", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavAssociation).GetField("formula", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                maxLength: 8000);

            // Nullable int with no default, so a null value is stored as NULL.
            var instanceCountMax = runtimeEntityType.AddProperty(
                "InstanceCountMax",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavAssociation).GetProperty("InstanceCountMax", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavAssociation).GetField("instanceCountMax", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // Values pass through DateTimeValueConverter on every read and write. That makes the
            // stored form whatever that converter produces, not the raw DateTime.
            var lastModified = runtimeEntityType.AddProperty(
                "LastModified",
                typeof(global::System.DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavAssociation).GetProperty("LastModified", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavAssociation).GetField("lastModified", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            // Declared on DataEntity like Id and SyncStatus. Because a unique index is placed on
            // it below, two rows cannot share the same non-null SyncId.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // Non-nullable enum, so every row must have a value.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // The sentinel is taken from provider value 0 through the property's conversion, so a
            // SyncStatus that maps to 0 in the store counts as the unset default value.
            syncStatus.SetSentinelFromProviderValue(0);

            // Limited to 36 characters and covered by a unique index, so duplicate non-null values
            // are rejected by the database.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavAssociation).GetProperty("Uuid", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavAssociation).GetField("uuid", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);

            // The single-column key on Id is both the only key counted in keyCount and the primary
            // key, which principals elsewhere look up by Id the same way.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The variable is reassigned for each unnamed index and never read. Only the AddIndex
            // calls matter. This index covers the AttributeId foreign key alone.
            var index = runtimeEntityType.AddIndex(
                new[] { attributeId });

            // Indexes the ChoiceDefaultValueId foreign key used by CreateForeignKey2.
            index = runtimeEntityType.AddIndex(
                new[] { choiceDefaultValueId });

            // Indexes the DefaultFileId foreign key used by CreateForeignKey3.
            index = runtimeEntityType.AddIndex(
                new[] { defaultFileId });

            // Unique, so two rows with the same non-null SyncId conflict on insert or update.
            index = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // Unique index on Uuid. A second row with the same non-null value fails at the
            // database.
            index = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            // Each attribute may appear at most once per device type. For example, rows with
            // (DeviceTypeId 1, AttributeId 7) twice conflict, while (1, 7) and (2, 7) are both
            // allowed. A separate index is named index0, but the result is unused like the others.
            var index0 = runtimeEntityType.AddIndex(
                new[] { deviceTypeId, attributeId },
                unique: true);

            // The caller uses the returned type to build foreign keys and annotations later.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links AttributeId to the principal's Id key as an optional relationship with cascade
        /// delete. Removing an attribute also removes its rows here. Only the dependent side gets a
        /// navigation, so the principal has no collection of these rows.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            // The navigation property is looked up on the closed generic
            // EavAssociation<DeviceAttribute>, while its backing field is looked up on the
            // non-generic EavAssociation. Each lookup uses DeclaredOnly, so each must name the
            // type that really declares the member.
            declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.DeviceAttribute),
                typeof(global::LordaLin.Imms.Data.Entities.EavAssociation<global::LordaLin.Imms.Data.Entities.DeviceAttribute>).GetProperty("Attribute", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                typeof(global::LordaLin.Imms.Data.Entities.EavAssociation).GetField("attribute", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            // The caller receives the new foreign key, which is already attached to the declaring
            // type.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links ChoiceDefaultValueId to the principal's Id with SetNull. Deleting the referenced
        /// choice clears this column instead of deleting the row. No required flag is passed here.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ChoiceDefaultValueId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);

            // The navigation is typed as AttributeChoice and lives on the dependent side only.
            // Both the property and the field are on EavAssociation.
            declaringEntityType.AddNavigation("ChoiceDefaultValue",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.AttributeChoice),
                typeof(global::LordaLin.Imms.Data.Entities.EavAssociation).GetProperty("ChoiceDefaultValue", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                typeof(global::LordaLin.Imms.Data.Entities.EavAssociation).GetField("choiceDefaultValue", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            // Returns the foreign key without adding any inverse navigation to the principal.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links DefaultFileId to the principal's Id with SetNull. Deleting the file leaves this
        /// row in place with a null DefaultFileId.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey3(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DefaultFileId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);

            // The navigation is typed as FileMetaData and uses the defaultFile field for reads and
            // writes.
            declaringEntityType.AddNavigation("DefaultFile",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.FileMetaData),
                typeof(global::LordaLin.Imms.Data.Entities.EavAssociation).GetProperty("DefaultFile", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                typeof(global::LordaLin.Imms.Data.Entities.EavAssociation).GetField("defaultFile", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            // Returns the DefaultFile foreign key without adding an inverse navigation.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links DeviceTypeId to the device type's Id as an optional relationship with cascade
        /// delete. Deleting a device type removes its attribute rows. Unlike the other three
        /// methods, this one wires navigations on both ends.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey4(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceTypeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            // The dependent-side navigation is backed by the _deviceType field declared on
            // DeviceTypeAttribute.
            declaringEntityType.AddNavigation("DeviceType",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.DeviceType),
                typeof(global::LordaLin.Imms.Data.Entities.DeviceTypeAttribute).GetProperty("DeviceType", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                typeof(global::LordaLin.Imms.Data.Entities.DeviceTypeAttribute).GetField("_deviceType", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            // This is the inverse collection on the principal, backed by DeviceType's _attributes
            // field. Because it is added to the principal type, it counts toward DeviceType's
            // navigationCount, not this type's.
            principalEntityType.AddNavigation("Attributes",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.DeviceTypeAttribute>),
                typeof(global::LordaLin.Imms.Data.Entities.DeviceType).GetProperty("Attributes", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                typeof(global::LordaLin.Imms.Data.Entities.DeviceType).GetField("_attributes", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            // The same foreign key now carries both navigations, and the caller gets it back.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the entity to the table named "DeviceTypeAttribute". The null schema, view,
        /// function and SQL query entries leave it on the default schema, mapped to that table
        /// only. Changing the table name here points all queries at a different table.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "DeviceTypeAttribute");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
