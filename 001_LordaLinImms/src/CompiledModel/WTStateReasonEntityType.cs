/*
 * Registers WTStateReason as a derived entity type that shares its base's table. Rows with
 * discriminator column DTYPE equal to "WTStateReason" are read back as this type.
 */
namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class WTStateReasonEntityType
    {
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // No properties, keys or indexes are added here, so all columns come from
            // baseEntityType. The navigation count reserves room for one navigation.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.WTStateReason",
                typeof(global::LordaLin.Imms.Data.Entities.WTStateReason),
                baseEntityType,
                discriminatorProperty: "DTYPE",
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                discriminatorValue: "WTStateReason",
                navigationCount: 1);

            return runtimeEntityType;
        }

        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name "StateReason" is the shared table of the hierarchy, not one named
            // after this type.
            runtimeEntityType.AddAnnotation("Relational:TableName", "StateReason");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
