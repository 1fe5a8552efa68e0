/*
 * Builds the Entity Framework Core runtime metadata for Compliance, a type owned by
 * DeviceCompositionCompliance. Its key, DeviceCompositionComplianceId, exists only in the model
 * with no CLR member. The same property is the foreign key to the owner, so each owner has at most
 * one Compliance and the two share a key value. Create adds the properties and key, and
 * CreateForeignKey1 then ties the result to the already built owner type and adds the owner's
 * Compliance navigation. CreateAnnotations sets the table name.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class ComplianceEntityType
    {
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.Compliance",
                typeof(global::LordaLin.Imms.Data.Entities.Compliance),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 4,
                foreignKeyCount: 1,
                keyCount: 1);

            // This is a shadow key, with no property or field info, so EF Core keeps its value in
            // its own tracking state. It is not generated here but comes from the owner's Id
            // through the foreign key, and changing it after saving throws.
            var deviceCompositionComplianceId = runtimeEntityType.AddProperty(
                "DeviceCompositionComplianceId",
                typeof(long),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: false,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // ComplianceMessage may be null and is capped at 8000 characters.
            var complianceMessage = runtimeEntityType.AddProperty(
                "ComplianceMessage",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Compliance).GetProperty("ComplianceMessage", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Compliance).GetField("_complianceMessage", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                maxLength: 8000,
                sentinel: null);

            // Defined and NonCompliant are plain bool flags whose sentinel of false matches the
            // CLR default.
            var defined = runtimeEntityType.AddProperty(
                "Defined",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Compliance).GetProperty("Defined", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Compliance).GetField("_defined", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: false);

            var nonCompliant = runtimeEntityType.AddProperty(
                "NonCompliant",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Compliance).GetProperty("NonCompliant", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Compliance).GetField("_nonCompliant", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: false);

            // The primary key reuses the shadow foreign-key property, which makes this a
            // shared-key one-to-one link with the owner.
            var key = runtimeEntityType.AddKey(
                new[] { deviceCompositionComplianceId });
            runtimeEntityType.SetPrimaryKey(key);
            return runtimeEntityType;
        }

        /// <summary>
        /// Must run after both Create methods, because it looks up DeviceCompositionComplianceId on
        /// this type and the Id key on the owner. The null-forgiving operators pass any missing
        /// lookup straight on.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // unique and required make the link one-to-one and mandatory, ownership marks
            // Compliance as owned by the principal, and deleting the owner cascades to its
            // Compliance.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceCompositionComplianceId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // Only the owner gets a navigation, read through its compliance field, and Compliance
            // has no navigation back. eagerLoaded means Compliance is loaded along with the owner
            // in queries without an explicit include.
            principalEntityType.AddNavigation("Compliance", runtimeForeignKey, onDependent: false, typeof(global::LordaLin.Imms.Data.Entities.Compliance), propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceCompositionCompliance).GetProperty("Compliance", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceCompositionCompliance).GetField("compliance", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field, eagerLoaded: true);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps Compliance to the table named DeviceCompositionCompliance rather than a table of
        /// its own name, with every other relational target left null.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "DeviceCompositionCompliance");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
