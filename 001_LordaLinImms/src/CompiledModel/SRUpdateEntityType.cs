/*
 * Builds the Entity Framework Core runtime metadata for SRUpdate, a type stored in the
 * EntityUpdate table and told apart from other rows there by a DTYPE column holding "SRUpdate".
 * Create adds the two properties SRUpdate declares itself, HistoryId and RestartMetrics, plus an
 * index on HistoryId; inherited mapping comes through the baseEntityType passed in.
 * CreateForeignKey1 must follow Create because it finds HistoryId by name. The Assigned collection
 * is attached to this type by SRUpdateAssigneeEntityType.CreateForeignKey1.
 */
namespace LordaLin.Imms.CompiledModel
{
    using LordaLin.Imms.Data.Entities;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using SRUpdate = LordaLin.Imms.Data.Entities.SRUpdate;

    [EntityFrameworkInternal]
    public class SRUpdateEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // propertyCount 2 matches the two properties added below. navigationCount 3 covers
            // History, which is added here, plus navigations such as Assigned that other builders
            // attach to this type.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SRUpdate",
                typeof(SRUpdate),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                discriminatorProperty: "DTYPE",
                discriminatorValue: "SRUpdate",
                propertyCount: 2,
                navigationCount: 3,
                foreignKeyCount: 1,
                unnamedIndexCount: 1);

            var historyId = runtimeEntityType.AddProperty(
                "HistoryId",
                typeof(long?),
                propertyInfo: typeof(SRUpdate).GetProperty("HistoryId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRUpdate).GetField("<HistoryId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never);
            // The column is named SRUpdate_HistoryId rather than HistoryId, so raw SQL against
            // EntityUpdate must use that name.
            historyId.AddAnnotation("Relational:ColumnName", "SRUpdate_HistoryId");

            // With sentinel false, a RestartMetrics of false is the value EF treats as unset for
            // this bool.
            runtimeEntityType.AddProperty(
                "RestartMetrics",
                typeof(bool),
                propertyInfo: typeof(SRUpdate).GetProperty("RestartMetrics", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRUpdate).GetField("_restartMetrics", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);

            // This index is not unique, so many updates can point at the same history.
            runtimeEntityType.AddIndex(
                new[] { historyId });

            return runtimeEntityType;
        }

        /// <summary>
        /// Links HistoryId to SRHistory's Id key. SetNull means deleting a history clears HistoryId
        /// on its updates instead of deleting them, which works because HistoryId is nullable. Only
        /// the dependent-side History navigation is added here.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("HistoryId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            var history = declaringEntityType.AddNavigation("History",
                runtimeForeignKey,
                onDependent: true,
                typeof(SRHistory),
                propertyInfo: typeof(SRUpdate).GetProperty("History", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRUpdate).GetField("_history", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps SRUpdate to table EntityUpdate, which it shares with rows told apart by DTYPE. The
        /// null entries mean there is no function, schema, SQL query or view mapping.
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
