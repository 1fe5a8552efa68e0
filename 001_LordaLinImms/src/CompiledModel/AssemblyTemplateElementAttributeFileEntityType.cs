/*
 * Describes, as EF Core runtime metadata, how AssemblyTemplateElementAttributeFile maps to the
 * database. Create registers it in a RuntimeModel as a discriminated subtype (DTYPE) with one own
 * column and five indexes. CreateForeignKey1 and CreateForeignKey2 then link it to an attribute
 * type and an element type. CreateAnnotations maps it to the EavFile table. Create needs the base
 * type's properties to exist already, and the foreign-key methods need both entity types in the
 * model.
 */
namespace LordaLin.Imms.CompiledModel
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.ChangeTracking;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Storage;
    using Microsoft.EntityFrameworkCore.Storage.Json;
    using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
    using Microsoft.EntityFrameworkCore.ValueGeneration;
    using LordaLin.Imms.Data.Entities;

    /// <summary>
    /// Static holder of model-building steps, marked as EF Core internal API.
    /// </summary>
    [EntityFrameworkInternal]
    public class AssemblyTemplateElementAttributeFileEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // keyCount 0 and propertyCount 1 mean the key and the other columns come from
            // baseEntityType. Rows sharing the table are told apart by DTYPE holding this type's
            // name.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssemblyTemplateElementAttributeFile",
                typeof(AssemblyTemplateElementAttributeFile),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                discriminatorProperty: "DTYPE",
                discriminatorValue: "AssemblyTemplateElementAttributeFile",
                propertyCount: 1,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 5,
                keyCount: 0);

            // ElementId is the only property declared here. PropertyAccessMode.Field makes EF read
            // and write the auto-property's backing field directly, bypassing the property
            // accessors.
            var elementId = runtimeEntityType.AddProperty("ElementId", typeof(long?),
                propertyInfo: typeof(AssemblyTemplateElementAttributeFile).GetProperty("ElementId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssemblyTemplateElementAttributeFile).GetField("<ElementId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // AttributeId, DTYPE, SyncId and Uuid are looked up rather than added, so they must
            // already be inherited from the base type. If one is missing, the lookup gives null
            // and the index creation fails.
            runtimeEntityType.AddIndex(new[] { runtimeEntityType.FindProperty("AttributeId")! });

            runtimeEntityType.AddIndex(new[] { runtimeEntityType.FindProperty("DTYPE")! });

            runtimeEntityType.AddIndex(new[] { elementId });

            // SyncId and Uuid each get a unique index, so no two rows in the mapped table may
            // share either value.
            runtimeEntityType.AddIndex(new[] { runtimeEntityType.FindProperty("SyncId")! },
                unique: true);

            runtimeEntityType.AddIndex(new[] { runtimeEntityType.FindProperty("Uuid")! },
                unique: true);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // AttributeId points at the principal's key on Id. No delete behavior is passed here,
            // so the library default applies.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType);

            // The Attribute navigation's getter and field are found on EavValue<FileMetaData>, the
            // class that declares them. No inverse collection is added on the attribute side.
            var attribute = declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                typeof(EavAttribute),
                propertyInfo: typeof(EavValue<FileMetaData>).GetProperty("Attribute", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavValue<FileMetaData>).GetField("_attribute", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // Gives the constraint an explicit database name.
            runtimeForeignKey.AddAnnotation("Relational:Name", "FK_EavFile_EavAttribute_AttributeId1");

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade delete means that removing an AssemblyTemplateElement also deletes the file
            // rows pointing to it through ElementId.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ElementId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            var element = declaringEntityType.AddNavigation("Element",
                runtimeForeignKey,
                onDependent: true,
                typeof(AssemblyTemplateElement),
                propertyInfo: typeof(AssemblyTemplateElementAttributeFile).GetProperty("Element", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssemblyTemplateElementAttributeFile).GetField("_element", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // Inverse side of the same key: the element's FileFields collection, stored in its
            // fileAttributes field.
            var fileFields = principalEntityType.AddNavigation("FileFields",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<AssemblyTemplateElementAttributeFile>),
                propertyInfo: typeof(AssemblyTemplateElement).GetProperty("FileFields", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssemblyTemplateElement).GetField("fileAttributes", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // A null function, SQL query and view mean the type maps only to the table. A null
            // schema leaves the provider's default schema in use.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "EavFile");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
