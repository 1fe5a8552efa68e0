/*
 * Builds the precompiled EF Core runtime metadata for the AssetModelAttributeFile entity, which is
 * stored in the EavFile table and told apart by its DTYPE discriminator value. Create registers
 * the entity type with one property of its own, the nullable AssetModelId, and five single-column
 * indexes; AttributeId, DTYPE, SyncId and Uuid are looked up by name rather than added, so they
 * come from the base type passed in. CreateForeignKey1 and CreateForeignKey2 need the type
 * returned by Create, and they link AssetModelId and AttributeId to each principal's Id key.
 * CreateAnnotations then sets the relational table mapping.
 */
using System.Reflection;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ValueGeneration;
using Microsoft.EntityFrameworkCore.Infrastructure;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class AssetModelAttributeFileEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts are sizing hints for members declared on this type alone: one property,
            // two navigations (AssetModel and Attribute), two foreign keys and five indexes,
            // matching what this class adds.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssetModelAttributeFile",
                typeof(AssetModelAttributeFile),
                baseEntityType,
                discriminatorProperty: "DTYPE",
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                discriminatorValue: "AssetModelAttributeFile",
                propertyCount: 1,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 5);

            // With PropertyAccessMode.Field, EF reads and writes the value through the named
            // backing field rather than through the property accessors.
            var assetModelId = runtimeEntityType.AddProperty(
                "AssetModelId",
                typeof(long?),
                typeof(AssetModelAttributeFile).GetProperty("AssetModelId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetModelAttributeFile).GetField("<AssetModelId>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            runtimeEntityType.AddIndex(new[] { assetModelId });

            var attributeId = runtimeEntityType.FindProperty("AttributeId");
            runtimeEntityType.AddIndex(new[] { attributeId });

            var dTYPE = runtimeEntityType.FindProperty("DTYPE");
            runtimeEntityType.AddIndex(new[] { dTYPE });

            var syncId = runtimeEntityType.FindProperty("SyncId");
            // SyncId and Uuid get unique indexes, so a second row with the same value in either
            // column is rejected; the other three indexes only speed lookups.
            runtimeEntityType.AddIndex(new[] { syncId }, unique: true);

            var uuid = runtimeEntityType.FindProperty("Uuid");
            runtimeEntityType.AddIndex(new[] { uuid }, unique: true);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade means deleting an AssetModel also deletes its attribute-file rows; because
            // AssetModelId is nullable, a row may exist with no model.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssetModelId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            declaringEntityType.AddNavigation("AssetModel",
                runtimeForeignKey,
                onDependent: true,
                typeof(AssetModel),
                typeof(AssetModelAttributeFile).GetProperty("AssetModel", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetModelAttributeFile).GetField("<AssetModel>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance));

            // The inverse collection is added on the principal, so AssetModel.FileFields and
            // AssetModelAttributeFile.AssetModel describe one relationship from both ends.
            principalEntityType.AddNavigation("FileFields",
                runtimeForeignKey,
                onDependent: false,
                typeof(System.Collections.Generic.ICollection<AssetModelAttributeFile>),
                typeof(AssetModel).GetProperty("FileFields", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetModel).GetField("<FileFields>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // The Attribute navigation is declared on the generic base EavValue<FileMetaData> and
            // backed by its _attribute field. No inverse is added on EavAttribute, so this link
            // can only be navigated from the value side.
            declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                typeof(EavAttribute),
                typeof(EavValue<FileMetaData>).GetProperty("Attribute", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(EavValue<FileMetaData>).GetField("_attribute", BindingFlags.NonPublic | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // The null entries mean there is no function, schema, SQL query or view mapping. Only
            // the table name is set, so the entity maps to EavFile in the default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "EavFile");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
