/*
 * Builds Entity Framework Core runtime metadata for the FouoSetting entity, which is owned by
 * InstanceSetting and keyed by the owner's id. Create registers the type with twelve properties
 * and a primary key on InstanceSettingId. CreateForeignKey1 ties that key to the principal's Id
 * key and adds the FouoSetting navigation on InstanceSetting. CreateAnnotations maps the type to a
 * table named InstanceSetting. Create must run before CreateForeignKey1, because CreateForeignKey1
 * looks up InstanceSettingId by name on the declaring type; the principal's Id key must also
 * already exist.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ValueGeneration;
using Microsoft.EntityFrameworkCore.Update;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Performance", "CA1810:Initialize reference type static fields inline", Justification = "EF compiled model initialization.")]
    [EntityFrameworkInternal]
    public class FouoSettingEntityType
    {
        /// <summary>
        /// Registers the entity type on the model and returns it, so the caller can pass it on to
        /// CreateForeignKey1 and CreateAnnotations. The foreign key counted in the AddEntityType
        /// call is not added here; CreateForeignKey1 adds it.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts pre-size the type and match the calls below: twelve AddProperty calls,
            // one key here, and one foreign key later. This change-tracking strategy expects
            // FouoSetting instances to raise property-changing and property-changed notifications,
            // with original values kept as well. Add or remove a property without updating the
            // count and the two will disagree.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.FouoSetting",
                typeof(global::LordaLin.Imms.Data.Entities.FouoSetting),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 12,
                navigationCount: 0,
                complexPropertyCount: 0,
                derivedTypesCount: 0,
                foreignKeyCount: 1,
                unnamedIndexCount: 0,
                keyCount: 1);
            // No property or field info is given, so this key has no CLR member on FouoSetting and
            // lives only in EF's metadata. Its value comes from the owner through the foreign key
            // rather than being generated. Throw after save means changing it on a saved entity
            // raises an error. The sentinel 0 marks the value as not yet set.
            var instanceSettingId = runtimeEntityType.AddProperty(
                "InstanceSettingId",
                typeof(long),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);
            // Field access makes EF read and write the private appendFilenamePrefix field directly
            // rather than going through the property. Any logic in the setter therefore does not
            // run when EF loads values. DeclaredOnly means the member must be declared on
            // FouoSetting itself, not inherited. If the field is renamed, GetField returns null.
            var appendFilenamePrefix = runtimeEntityType.AddProperty(
                "AppendFilenamePrefix",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FouoSetting).GetProperty("AppendFilenamePrefix", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FouoSetting).GetField("appendFilenamePrefix", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: false);
            // Same shape as AppendFilenamePrefix. The sentinel false means false is treated as the
            // unset value, and with ValueGenerated.Never nothing replaces it on insert.
            var appendFilenameSuffix = runtimeEntityType.AddProperty(
                "AppendFilenameSuffix",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FouoSetting).GetProperty("AppendFilenameSuffix", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FouoSetting).GetField("appendFilenameSuffix", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: false);
            // String properties like this one pass nullable: true and no value-generation,
            // save-behavior or sentinel arguments. A null here is simply stored as null.
            var backgroundColor = runtimeEntityType.AddProperty(
                "BackgroundColor",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FouoSetting).GetProperty("BackgroundColor", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FouoSetting).GetField("backgroundColor", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // Backed by the private color field under the same field-access rule. It also allows
            // null.
            var color = runtimeEntityType.AddProperty(
                "Color",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FouoSetting).GetProperty("Color", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FouoSetting).GetField("color", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // Nullable string stored through the downloadWarning field. EF does not need a setter
            // on the property to populate it.
            var downloadWarning = runtimeEntityType.AddProperty(
                "DownloadWarning",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FouoSetting).GetProperty("DownloadWarning", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FouoSetting).GetField("downloadWarning", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // Boolean flag using the same field-backed, never-generated pattern as the other
            // flags. A false value is saved as written.
            var enabled = runtimeEntityType.AddProperty(
                "Enabled",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FouoSetting).GetProperty("Enabled", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FouoSetting).GetField("enabled", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: false);
            // Boolean flag mapped through printBeforeAfterDataRows. Save on both before and after
            // save means it can be changed and updated after the row exists, unlike the key.
            var printBeforeAfterDataRows = runtimeEntityType.AddProperty(
                "PrintBeforeAfterDataRows",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FouoSetting).GetProperty("PrintBeforeAfterDataRows", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FouoSetting).GetField("printBeforeAfterDataRows", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: false);
            // Nullable string held in printoutFooterText.
            var printoutFooterText = runtimeEntityType.AddProperty(
                "PrintoutFooterText",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FouoSetting).GetProperty("PrintoutFooterText", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FouoSetting).GetField("printoutFooterText", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // Nullable string read and written via the private text field. The same DeclaredOnly
            // lookup applies, so it must be declared on FouoSetting itself.
            var text = runtimeEntityType.AddProperty(
                "Text",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FouoSetting).GetProperty("Text", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FouoSetting).GetField("text", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // Boolean flag kept in watermarkInApp with the same save and sentinel rules as the
            // other flags.
            var watermarkInApp = runtimeEntityType.AddProperty(
                "WatermarkInApp",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FouoSetting).GetProperty("WatermarkInApp", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FouoSetting).GetField("watermarkInApp", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: false);
            // Last of the twelve properties. Keep its position and count in line with the
            // propertyCount passed to AddEntityType above.
            var watermarkOnExport = runtimeEntityType.AddProperty(
                "WatermarkOnExport",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.FouoSetting).GetProperty("WatermarkOnExport", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.FouoSetting).GetField("watermarkOnExport", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: false);
            // The key has the single column InstanceSettingId. As a result, at most one
            // FouoSetting exists per InstanceSetting id.
            var key = runtimeEntityType.AddKey(
                new[] { instanceSettingId });
            runtimeEntityType.SetPrimaryKey(key);
            return runtimeEntityType;
        }

        /// <summary>
        /// Expects declaringEntityType to be the type returned by Create and principalEntityType to
        /// be InstanceSetting with an Id key already added. If either lookup finds nothing, the
        /// foreign key is built from null metadata.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade removes the FouoSetting data when its InstanceSetting is deleted. unique
            // plus the key on InstanceSettingId make the relationship one-to-one. required means a
            // FouoSetting must have an owner. requiredDependent false lets an InstanceSetting
            // exist without a FouoSetting. ownership marks FouoSetting as an owned type rather
            // than an independent entity.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("InstanceSettingId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                requiredDependent: false,
                ownership: true);
            // The navigation is added on the principal only (onDependent false), so FouoSetting
            // has no navigation back to its owner. EF writes the private _FouoSetting field on
            // InstanceSetting. eagerLoaded makes the owned value load whenever the owner is
            // queried, so no explicit Include is needed.
            var fouoSetting = principalEntityType.AddNavigation("FouoSetting",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::LordaLin.Imms.Data.Entities.FouoSetting),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.InstanceSetting).GetProperty("FouoSetting", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.InstanceSetting).GetField("_FouoSetting", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true,
                lazyLoadingEnabled: true);
            // The foreign key is returned so the caller can hold it. The navigation added above is
            // reached through it.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Adds relational mapping annotations to the type. It must run on the same
        /// RuntimeEntityType that Create returned.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null function name, schema, SQL query, view name and view schema mean the type is
            // mapped only to a table, in the default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The columns for FouoSetting's properties go into the table named InstanceSetting.
            runtimeEntityType.AddAnnotation("Relational:TableName", "InstanceSetting");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
