/*
 * Builds the Entity Framework Core runtime metadata for DeviceAttribute as a discriminated type
 * stored in the EavAttribute table, adding its Global flag and its relational table settings;
 * Create has to run before CreateAnnotations.
 */
#pragma warning disable 219, 162

namespace LordaLin.Imms.CompiledModel
{
    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class DeviceAttributeEntityType
    {
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // Rows whose DTYPE column holds "DeviceAttribute" are loaded as this type.
            // baseEntityType comes from the caller, which links the type into a hierarchy that
            // shares one table. The property count of 1 matches the single Global property added
            // below.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DeviceAttribute",
                typeof(global::LordaLin.Imms.Data.Entities.DeviceAttribute),
                baseEntityType,
                changeTrackingStrategy: Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                discriminatorProperty: "DTYPE",
                discriminatorValue: "DeviceAttribute",
                propertyCount: 1,
                navigationCount: 5);

            // Global is read and written through the field isGlobal, and false is its unset
            // sentinel.
            runtimeEntityType.AddProperty(
                "Global",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceAttribute).GetProperty("Global", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceAttribute).GetField("isGlobal", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: false);

            return runtimeEntityType;
        }

        public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name is EavAttribute rather than a name of its own, which is why the
            // discriminator is needed to tell the types stored in it apart.
            runtimeEntityType.AddAnnotation("Relational:TableName", "EavAttribute");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
