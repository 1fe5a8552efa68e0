/*
 * Builds the Entity Framework Core runtime metadata for the MaterialUsage entity: its scalar
 * properties, primary key, indexes, two optional foreign keys with their navigations, and its
 * relational table mapping. Create must run first, because it adds the entity type to the
 * RuntimeModel. CreateForeignKey1 and CreateForeignKey2 then look up the ModelId and UpdateId
 * properties by name on that same entity type, and the Id key on the principal type, so they
 * depend on those types already being built. CreateAnnotations maps the type to the MaterialUsage
 * table. Every property is read and written through a backing field, found by reflection, on
 * MaterialUsage or its bases ResourceBase, ResourceUsage and DataEntity.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Diagnostics;
using LordaLin.Imms.Data.Entities;
using System.Collections.Generic;
using System.Reflection;

namespace LordaLin.Imms.CompiledModel
{
#pragma warning disable 219, 612, 618
#nullable disable

    /// <summary>
    /// Holds only static builders for one entity type and keeps no state; each method works on the
    /// RuntimeEntityType or RuntimeModel passed to it.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class MaterialUsageEntityType
    {
        /// <summary>
        /// Registers MaterialUsage in the model, adds its twelve properties, then the key and
        /// indexes that refer to them, and returns the entity type so the foreign key builders can
        /// receive it as the declaring type.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The counts tell the model how many members this type will get, so they must be kept
            // in step with the AddProperty, AddIndex and AddKey calls below and the foreign key
            // builders. The change tracking strategy relies on the entity raising property
            // changing and changed notifications instead of snapshot comparison, while still
            // keeping original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.MaterialUsage",
                typeof(global::LordaLin.Imms.Data.Entities.MaterialUsage),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 12,
                navigationCount: 3,
                foreignKeyCount: 2,
                unnamedIndexCount: 4,
                keyCount: 1);

            // Id comes from DataEntity and is the primary key. With OnAdd generation and a
            // sentinel of 0L, an entity whose Id is still 0 is treated as new and receives a
            // store-generated value on insert. Throw as the after-save behavior makes SaveChanges
            // fail if Id is changed once the row exists.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Field access mode means EF reads and writes _customModel directly, bypassing the
            // property setter, both when loading rows and when saving. Nullable, with at most 4096
            // characters.
            var CustomModel = runtimeEntityType.AddProperty(
                "CustomModel",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ResourceBase).GetProperty("CustomModel", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ResourceBase).GetField("_customModel", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                maxLength: 4096);

            // Same mapping as CustomModel: nullable text of at most 4096 characters, stored
            // through the _description field.
            var Description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ResourceBase).GetProperty("Description", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ResourceBase).GetField("_description", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                maxLength: 4096);

            // A non-nullable bool whose sentinel is false, so false is the value EF treats as
            // unset.
            var Disabled = runtimeEntityType.AddProperty(
                "Disabled",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ResourceBase).GetProperty("Disabled", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ResourceBase).GetField("_disabled", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: false);

            // Nullable because the Model relationship set up in CreateForeignKey1 is optional. The
            // field name is the compiler backing field of an auto-property, so renaming the
            // property changes the field that this lookup needs.
            var ModelId = runtimeEntityType.AddProperty(
                "ModelId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.MaterialUsage).GetProperty("ModelId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.MaterialUsage).GetField("<ModelId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // Nullable text of at most 4096 characters, stored through _name on ResourceBase.
            var Name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ResourceBase).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ResourceBase).GetField("_name", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                maxLength: 4096);

            // Nullable decimal; no precision or scale is set on it here.
            var ResourceAmount = runtimeEntityType.AddProperty(
                "ResourceAmount",
                typeof(decimal?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ResourceBase).GetProperty("ResourceAmount", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ResourceBase).GetField("_resourceAmount", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // Nullable long from DataEntity; it gets a unique index below.
            var SyncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // Non-nullable enum from DataEntity, accessed through the syncStatus field.
            var SyncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // The sentinel is given as the stored value 0 and converted to the matching enum
            // value, so that enum value is the one EF treats as not set.
            SyncStatus.SetSentinelFromProviderValue(0);

            // Nullable MeasureUnit enum whose provider type is string, so the column holds the
            // enum as text rather than as a number.
            var Uom = runtimeEntityType.AddProperty(
                "Uom",
                typeof(global::LordaLin.Imms.Client.MeasureUnit?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ResourceBase).GetProperty("Uom", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ResourceBase).GetField("_uom", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            // Declared on ResourceUsage, not MaterialUsage; it is the foreign key used by
            // CreateForeignKey2.
            var UpdateId = runtimeEntityType.AddProperty(
                "UpdateId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ResourceUsage).GetProperty("UpdateId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ResourceUsage).GetField("<UpdateId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // Nullable text capped at 36 characters, the length of a hyphenated GUID string; a
            // unique index is placed on it below.
            var Uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ResourceBase).GetProperty("Uuid", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ResourceBase).GetField("_uuid", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);

            // The key is built from the id property object created above, not from a name lookup,
            // so it must come after that AddProperty call.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // This makes Id the key that other types can point at.
            runtimeEntityType.SetPrimaryKey(key);

            // Non-unique, because many usage rows may refer to the same model.
            var index = runtimeEntityType.AddIndex(
                new[] { ModelId });

            // Unique, so no two MaterialUsage rows may share the same SyncId value.
            var index0 = runtimeEntityType.AddIndex(
                new[] { SyncId },
                unique: true);

            // Non-unique index on the second foreign key, which lets many usage rows point to one
            // update.
            var index1 = runtimeEntityType.AddIndex(
                new[] { UpdateId });

            // Unique, so each Uuid value appears on at most one MaterialUsage row.
            var index2 = runtimeEntityType.AddIndex(
                new[] { Uuid },
                unique: true);

            // The caller passes this entity type on to the foreign key builders and
            // CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links ModelId to the principal's Id key. Because the relationship is not required,
        /// ModelId may stay null; Cascade means deleting a principal also deletes the MaterialUsage
        /// rows that refer to it. Only the dependent-side navigation is added here.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ModelId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            // Model is a navigation on the dependent side, read and written through the model
            // field of MaterialUsage; no inverse collection is added on the principal in this
            // method.
            var Model = declaringEntityType.AddNavigation("Model",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.AssetModel),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.MaterialUsage).GetProperty("Model", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.MaterialUsage).GetField("model", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            // The key is returned so that the caller holds the relationship that now connects the
            // two types.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links UpdateId to the principal's Id key, optionally and with cascade delete, and,
        /// unlike CreateForeignKey1, adds navigations on both ends.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UpdateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            // Update is the reference from a usage to its ImmsEntityUpdate, stored in the _update
            // field of ResourceUsage.
            var Update = declaringEntityType.AddNavigation("Update",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ResourceUsage).GetProperty("Update", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ResourceUsage).GetField("_update", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            // Inverse collection on ImmsEntityUpdate, held in its materialUsages field;
            // onDependent false puts it on the principal side of the same foreign key.
            var MaterialUsages = principalEntityType.AddNavigation("MaterialUsages",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.MaterialUsage>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetProperty("MaterialUsages", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetField("materialUsages", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            // Both navigations now share the returned foreign key, so EF keeps Update and
            // MaterialUsages in step when either side changes.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets the relational mapping once the entity type exists: the table is MaterialUsage, and
        /// the schema is null, so the provider's default schema applies.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // A null function name, SQL query, view name and view schema mean the type is mapped
            // only to the table, not to a function, raw query or view.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "MaterialUsage");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
