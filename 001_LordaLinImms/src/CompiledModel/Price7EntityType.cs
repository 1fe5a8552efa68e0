/*
 * Registers an owned one-to-one Price entity that lives inside the BillOfMaterialItem table and is
 * reached from its owner through the Cost navigation. Create adds the entity type, a shadow key
 * column BillOfMaterialItemId, the two Price values and a primary key on that column.
 * CreateForeignKey1 ties the same column to the owner's Id and attaches the navigation.
 * CreateForeignKey1 finds properties by name, so Create must already have run, and the principal
 * must already have an Id property and key.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class Price7EntityType
    {
        // <summary>
        //  Creates and configures the <see cref="RuntimeEntityType" />.
        // </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // The name joins owner, navigation and CLR type because Price is shared by several
            // owned types (sharedClrType); the counts 3, 1 and 1 must match the properties,
            // foreign keys and keys added below and in CreateForeignKey1.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.BillOfMaterialItem.Cost#Price",
                typeof(LordaLin.Imms.Data.Entities.Price),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 3,
                foreignKeyCount: 1,
                keyCount: 1);

            // With no property or field info this is a shadow property held only by the change
            // tracker; sentinel 0L makes a value of 0 count as unset, and Throw rejects changing
            // it after a save.
            var billOfMaterialItemId = runtimeEntityType.AddProperty(
                "BillOfMaterialItemId",
                typeof(long),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);
            runtimeEntityType.AddProperty(
                "Amount",
                typeof(decimal?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.Price).GetProperty("Amount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.Price).GetField("amount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Static)!,
                propertyAccessMode: PropertyAccessMode.Field);
            // The string provider type means Currency is converted to text for storage, and a null
            // Currency stays a null column.
            runtimeEntityType.AddProperty(
                "Currency",
                typeof(LordaLin.Imms.Client.InternationalCurrency?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.Price).GetProperty("Currency", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.Price).GetField("currency", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Static)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            // The primary key is the owner's id itself, so each owner has at most one Cost row.
            var key = runtimeEntityType.AddKey(
                new[] { billOfMaterialItemId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Unique, required and ownership make this a one-to-one owned link, and Cascade
            // deletes the Price with its owner; the ! operators assume both lookups succeed.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("BillOfMaterialItemId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation is on the principal side (onDependent false), declared on
            // ResourceBase with backing field _cost, and eagerLoaded brings the Price along
            // whenever its owner is loaded.
            var costNavigation = principalEntityType.AddNavigation("Cost",
                runtimeForeignKey,
                onDependent: false,
                clrType: typeof(LordaLin.Imms.Data.Entities.Price),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.ResourceBase).GetProperty("Cost", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.ResourceBase).GetField("_cost", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Static),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true);
            return runtimeForeignKey;
        }

        /// <summary>
        ///     Performs the configuration of the relational annotations on the <see cref="RuntimeEntityType" />.
        /// </summary>
        /// <remarks>
        ///     This method is called from OnModelCreating when using runtime configuration and
        ///     as part of model finalization when using compiled configuration.
        /// </remarks>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Naming the owner's table stores the Price columns in that table; the null
            // annotations leave function, schema, SQL query and view unset.
            runtimeEntityType.AddAnnotation("Relational:TableName", "BillOfMaterialItem");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
