/*
 * Registers WorkFormValueFile in an Entity Framework Core runtime model as a subtype in a
 * discriminator hierarchy, with its one own property, five indexes, two foreign keys with their
 * navigations, and its table mapping. Create must run first, with a base entity type that already
 * holds AttributeId, DTYPE, SyncId and Uuid, because the indexes look those properties up by name.
 * CreateForeignKey1 and CreateForeignKey2 then link the returned type to principal types that must
 * already be in the same model. CreateAnnotations finishes by mapping the type to the EavFile
 * table.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "CA1724:Type names should not match namespaces", Justification = "Required by the underlying provider.")]
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class WorkFormValueFileEntityType
    {
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The counts match what this method and the foreign-key methods add to this type: one
            // property (FormDataId), two navigations (Attribute and FormData), two foreign keys
            // and five indexes. FileValues is added to the principal type, so it is not counted
            // here. A row whose DTYPE column holds "WorkFormValueFile" is read back as this type.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.WorkFormValueFile",
                typeof(global::LordaLin.Imms.Data.Entities.WorkFormValueFile),
                baseEntityType,
                discriminatorProperty: "DTYPE",
                discriminatorValue: "WorkFormValueFile",
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 1,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 5);

            // EF Core reads and writes the auto-property's backing field directly and skips the
            // property accessors. A null sentinel means null counts as "not set". The Save
            // behavior keeps the value writable after the row is first stored.
            var formDataId = runtimeEntityType.AddProperty(
                "FormDataId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormValueFile).GetProperty("FormDataId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormValueFile).GetField("<FormDataId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: null,
                nullable: true,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

            // AttributeId is not declared on this type, so FindProperty has to find it through the
            // base entity type.
            var index = runtimeEntityType.AddIndex(
                new[] { runtimeEntityType.FindProperty("AttributeId")! });

            // This index on the discriminator column supports filtering the shared hierarchy down
            // to this subtype.
            var index0 = runtimeEntityType.AddIndex(
                new[] { runtimeEntityType.FindProperty("DTYPE")! });

            var index1 = runtimeEntityType.AddIndex(
                new[] { formDataId });

            // This index and the Uuid index below are unique, so no two rows covered by the index
            // may share a SyncId or a Uuid.
            var index2 = runtimeEntityType.AddIndex(
                new[] { runtimeEntityType.FindProperty("SyncId")! },
                unique: true);

            var index3 = runtimeEntityType.AddIndex(
                new[] { runtimeEntityType.FindProperty("Uuid")! },
                unique: true);

            return runtimeEntityType;
        }

        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // required: false lets AttributeId be empty. Deleting the principal row still cascades
            // to the value rows that point at it.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            // The Attribute property and the _attribute field are declared on the generic base
            // EavValue<FileMetaData>, so reflection targets that type. With DeclaredOnly, a lookup
            // on WorkFormValueFile would not find them. No inverse navigation is added on the
            // principal side.
            var attribute = declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.EavAttribute),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::LordaLin.Imms.Data.Entities.FileMetaData>).GetProperty("Attribute", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.GetProperty | global::System.Reflection.BindingFlags.SetProperty),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::LordaLin.Imms.Data.Entities.FileMetaData>).GetField("_attribute", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Because required is omitted, this link is optional, which matches the nullable
            // FormDataId. Deleting a WorkFormNativeData row cascades to its file values.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("FormDataId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            // This is the dependent-side reference from a file value to its form data, stored
            // through the formData field.
            var formData = declaringEntityType.AddNavigation("FormData",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.WorkFormNativeData),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormValueFile).GetProperty("FormData", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.GetProperty | global::System.Reflection.BindingFlags.SetProperty),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormValueFile).GetField("formData", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            // The inverse collection belongs to the principal type, so it is added on
            // principalEntityType, and its reflection targets WorkFormNativeData. Both navigations
            // share this single foreign key.
            var fileValues = principalEntityType.AddNavigation("FileValues",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.WorkFormValueFile>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormNativeData).GetProperty("FileValues", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.GetProperty | global::System.Reflection.BindingFlags.SetProperty),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormNativeData).GetField("fileValues", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // The null entries mark the type as not mapped to a function, SQL query or view. The
            // null schema leaves the table in the default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Rows of this type are stored in the EavFile table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "EavFile");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
