/*
 * Registers WorkFormAttributeDefinition in an Entity Framework Core runtime model as one type in a
 * discriminated hierarchy stored in the EavAttribute table. Create adds the type with
 * discriminator column DTYPE and value WorkFormAttributeDefinition, plus its one own property
 * FieldPath, and returns it. CreateAnnotations then receives that object and sets the table
 * mapping, so it must run after Create.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class WorkFormAttributeDefinitionEntityType
    {
        /// <summary>
        /// Passing baseEntityType places this type under that type; with keyCount 0 it defines no
        /// key of its own and uses the key of its base.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // A row whose DTYPE column holds WorkFormAttributeDefinition is read back as this
            // type, and saving an instance writes that value into DTYPE.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.WorkFormAttributeDefinition",
                typeof(global::LordaLin.Imms.Data.Entities.WorkFormAttributeDefinition),
                baseEntityType,
                sharedClrType: false,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyBag: false,
                discriminatorProperty: "DTYPE",
                discriminatorValue: "WorkFormAttributeDefinition",
                derivedTypesCount: 0,
                propertyCount: 1,
                complexPropertyCount: 0,
                navigationCount: 1,
                skipNavigationCount: 0,
                servicePropertyCount: 0,
                foreignKeyCount: 0,
                unnamedIndexCount: 0,
                namedIndexCount: 0,
                keyCount: 0,
                triggerCount: 0);

            // FieldPath is nullable, never generated, and read and written through the private
            // field path; it is the only property this type adds on top of its base.
            var fieldPath = runtimeEntityType.AddProperty(
                "FieldPath",
                typeof(string),
                typeof(global::LordaLin.Imms.Data.Entities.WorkFormAttributeDefinition).GetProperty("FieldPath", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(global::LordaLin.Imms.Data.Entities.WorkFormAttributeDefinition).GetField("path", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                PropertyAccessMode.Field,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);

            return runtimeEntityType;
        }

        /// <summary>
        /// Points this type at the EavAttribute table it shares with its base; the null entries
        /// mean no schema, view, function or raw SQL mapping applies.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "EavAttribute");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
