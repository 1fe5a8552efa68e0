/*
 * Builds the Entity Framework Core runtime metadata for DeploymentUpdate, a type in a
 * discriminated hierarchy stored in the EntityUpdate table. Create registers the type under its
 * base and adds two nullable foreign-key columns with an index on each. CreateForeignKey1 and
 * CreateForeignKey2 then point those columns at DeploymentHistory's Id key and add the matching
 * navigations, so they need this type's Create and DeploymentHistory's Create done first.
 * CreateAnnotations supplies the table mapping.
 */
#pragma warning disable 219, 612, 618
#nullable enable

namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class DeploymentUpdateEntityType
    {
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // Rows in the shared table are told apart by the DTYPE column: this type's rows carry
            // "DeploymentUpdate" and its two derived types carry their own values. No key is added
            // here, so the key comes from baseEntityType, which must be created first and passed
            // in.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DeploymentUpdate",
                typeof(global::LordaLin.Imms.Data.Entities.DeploymentUpdate),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                discriminatorProperty: "DTYPE",
                discriminatorValue: "DeploymentUpdate",
                derivedTypesCount: 2,
                propertyCount: 2,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 2);

            // Nullable, so an update row may hold no link to an install history entry;
            // CreateForeignKey1 finds this property by its exact name.
            var installDeploymentHistoryId = runtimeEntityType.AddProperty(
                "InstallDeploymentHistoryId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeploymentUpdate).GetProperty("InstallDeploymentHistoryId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeploymentUpdate).GetField("<InstallDeploymentHistoryId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            var uninstallDeploymentHistoryId = runtimeEntityType.AddProperty(
                "UninstallDeploymentHistoryId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeploymentUpdate).GetProperty("UninstallDeploymentHistoryId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeploymentUpdate).GetField("<UninstallDeploymentHistoryId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);

            // Each foreign-key column gets its own non-unique index, so several updates may point
            // at the same history entry.
            var index = runtimeEntityType.AddIndex(
                new[] { installDeploymentHistoryId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { uninstallDeploymentHistoryId });

            return runtimeEntityType;
        }

        /// <summary>
        /// With SetNull, deleting the referenced DeploymentHistory clears
        /// InstallDeploymentHistoryId on the updates instead of deleting them; required false
        /// matches the nullable column.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("InstallDeploymentHistoryId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull,
                required: false);

            // The navigation is read and written through the _installDeploymentHistory field, so
            // that field name and this string must change together.
            declaringEntityType.AddNavigation("InstallDeploymentHistory",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.DeploymentHistory),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeploymentUpdate).GetProperty("InstallDeploymentHistory", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeploymentUpdate).GetField("_installDeploymentHistory", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            return runtimeForeignKey;
        }

        /// <summary>
        /// A second, independent relationship to the same principal type. Separate foreign-key
        /// columns and navigation names keep the two links apart, and this one also nulls its
        /// column when the history row is deleted.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UninstallDeploymentHistoryId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull,
                required: false);

            declaringEntityType.AddNavigation("UninstallDeploymentHistory",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.DeploymentHistory),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeploymentUpdate).GetProperty("UninstallDeploymentHistory", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeploymentUpdate).GetField("_uninstallDeploymentHistory", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            return runtimeForeignKey;
        }

        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name is EntityUpdate rather than the type's own name, which fits a
            // hierarchy sharing one table; the null entries rule out schema, view, function and
            // SQL query mappings.
            runtimeEntityType.AddAnnotation("Relational:TableName", "EntityUpdate");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
