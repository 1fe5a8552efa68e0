/*
 * Registers LocationAttribute in the compiled EF Core model as a derived type that stores its rows
 * in the EavAttribute table. Each row is told apart by the value "LocationAttribute" in the DTYPE
 * discriminator column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class LocationAttributeEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The base type and the DTYPE column are supplied from outside this method. The
            // navigation count reserves room for one navigation, which is not added here.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.LocationAttribute",
                typeof(global::LordaLin.Imms.Data.Entities.LocationAttribute),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                discriminatorProperty: "DTYPE",
                discriminatorValue: "LocationAttribute",
                navigationCount: 1);

            return runtimeEntityType;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Sharing the EavAttribute table means this type's rows sit beside the other attribute
            // types and are filtered by the discriminator.
            runtimeEntityType.AddAnnotation("Relational:TableName", "EavAttribute");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
