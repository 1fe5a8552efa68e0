/*
 * Describes to Entity Framework Core at runtime how the DeviceTaskUpdate entity maps to the
 * database. Create registers it as a derived type stored in the shared EntityUpdate table, where
 * rows of this type carry the value "DeviceTaskUpdate" in the DTYPE discriminator column, and adds
 * two nullable properties and one index. CreateForeignKey1 then ties HistoryId to the Id key of
 * the principal type and adds the History navigation, and CreateAnnotations sets the table
 * mapping. CreateForeignKey1 works only after Create has added HistoryId and after the principal
 * type has its Id key.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class DeviceTaskUpdateEntityType
    {
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // No key is added here because the type is placed under baseEntityType and takes its
            // key from that type. The change-tracking strategy makes EF Core rely on changing and
            // changed notifications from the entity and keep original values, instead of comparing
            // snapshots. The counts match the Add calls below (two properties, one navigation, one
            // foreign key, one index), so keep them in step when members change.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DeviceTaskUpdate",
                typeof(global::LordaLin.Imms.Data.Entities.DeviceTaskUpdate),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                discriminatorValue: "DeviceTaskUpdate",
                discriminatorProperty: "DTYPE",
                propertyCount: 2,
                navigationCount: 1,
                foreignKeyCount: 1,
                unnamedIndexCount: 1);

            // Field access mode makes EF Core read and write the auto-property's backing field
            // directly, so any property accessor logic is bypassed when loading and saving.
            var historyId = runtimeEntityType.AddProperty(
                "HistoryId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceTaskUpdate).GetProperty("HistoryId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceTaskUpdate).GetField("<HistoryId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // The column is named DeviceTaskUpdate_HistoryId rather than HistoryId, so this type's
            // value has its own column in the shared EntityUpdate table.
            historyId.AddAnnotation("Relational:ColumnName", "DeviceTaskUpdate_HistoryId");

            // Unlike HistoryId, this keeps the default column name and goes through the explicit
            // field referencedModelVersion.
            var referencedModelVersion = runtimeEntityType.AddProperty(
                "ReferencedModelVersion",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceTaskUpdate).GetProperty("ReferencedModelVersion", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceTaskUpdate).GetField("referencedModelVersion", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            var iX_DeviceTaskUpdate_DeviceTaskUpdate_HistoryId = runtimeEntityType.AddIndex(
                new[] { historyId });

            return runtimeEntityType;
        }

        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // FindProperty and FindKey return null if Create has not run or the principal has no
            // Id key, so call order matters. SetNull means deleting the referenced history row
            // clears HistoryId instead of deleting this update.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("HistoryId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);

            // Only the dependent side gets a navigation; this foreign key gets no inverse
            // collection on DeviceHistory.
            var history = declaringEntityType.AddNavigation("History",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.DeviceHistory),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceTaskUpdate).GetProperty("History", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceTaskUpdate).GetField("history", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            return runtimeForeignKey;
        }

        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // The null function, schema, query and view entries leave the type mapped only to the
            // EntityUpdate table in the default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "EntityUpdate");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
