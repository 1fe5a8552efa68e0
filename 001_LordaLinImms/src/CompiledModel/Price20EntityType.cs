/*
 * Builds the compiled EF Core metadata for the Price value that a MaterialUsage owns through its
 * Cost navigation. Create registers the entity type, its three properties and a primary key on
 * MaterialUsageId. CreateForeignKey1 then ties that key to the owner's Id and hangs the Cost
 * navigation on the owner. CreateAnnotations maps the type onto the MaterialUsage table. Create
 * has to run before CreateForeignKey1, because the latter finds MaterialUsageId by name on the
 * entity type that Create built.
 */
namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class @Price20EntityType
    {
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // Because sharedClrType is true, the one Price CLR type can be registered under
            // several names; this name ties it to MaterialUsage.Cost. The count arguments presize
            // the metadata collections for what is added below: three properties, one key and one
            // foreign key.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.MaterialUsage.Cost#Price",
                typeof(global::LordaLin.Imms.Data.Entities.Price),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 3,
                foreignKeyCount: 1,
                unnamedIndexCount: 0,
                keyCount: 1,
                servicePropertyCount: 0,
                derivedTypesCount: 0);

            // MaterialUsageId is a shadow property: with no CLR property or field, its value lives
            // only in EF's tracking entry. Throw makes any change after the row is saved raise an
            // exception, and the 0L sentinel means an id of 0 counts as not yet set.
            var materialUsageId = runtimeEntityType.AddProperty(
                "MaterialUsageId",
                typeof(long),
                propertyInfo: null,
                fieldInfo: null,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // With Field access mode, EF reads and writes the private amount field directly and
            // skips the public Amount accessors.
            var amount = runtimeEntityType.AddProperty(
                "Amount",
                typeof(decimal?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetProperty("Amount", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetField("amount", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            // providerPropertyType string means the nullable InternationalCurrency value is
            // converted to text for its database column.
            var currency = runtimeEntityType.AddProperty(
                "Currency",
                typeof(global::LordaLin.Imms.Client.InternationalCurrency?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetProperty("Currency", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetField("currency", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            // The key reuses the owner-link column, so each MaterialUsage has at most one Price
            // and its id alone identifies that Price.
            var key = runtimeEntityType.AddKey(
                new[] { materialUsageId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Ownership, unique and required together make Price a one-to-one owned dependent, and
            // Cascade deletes it with its owner. The null-forgiving lookups expect the owner to
            // already define Id and a key over it.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("MaterialUsageId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                ownership: true,
                unique: true,
                required: true);

            // The navigation lives on the owner (onDependent false), through ResourceBase.Cost and
            // its _cost field. eagerLoaded makes queries for the owner bring Cost along without an
            // explicit Include.
            var cost = principalEntityType.AddNavigation("Cost",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::LordaLin.Imms.Data.Entities.Price),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ResourceBase).GetProperty("Cost", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ResourceBase).GetField("_cost", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // Null entries mean no function, schema, SQL query or view mapping. TableName
            // MaterialUsage puts Price's columns in the owner's own table, so both share one row.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "MaterialUsage");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);

        }
    }
}
