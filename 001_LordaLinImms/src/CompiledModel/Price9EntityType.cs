/*
 * Registers with EF Core's runtime model the Price value that a BudgetItem owns through UnitCost.
 * Create adds the owned entity type, its key and its two value properties. CreateForeignKey1 then
 * links the type to the BudgetItem entity type and adds the navigation. CreateAnnotations maps it
 * onto the BudgetItem table. CreateForeignKey1 looks up BudgetItemId by name, so Create must
 * already have run for this type, and the principal must already have its Id key.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class Price9EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The name, not the CLR type, identifies this entity type, because Price is marked as
            // shared and is also used by the lease cost type. The counts match the three
            // properties and the key added here and the one foreign key added in
            // CreateForeignKey1.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.BudgetItem.UnitCost#Price",
                typeof(global::LordaLin.Imms.Data.Entities.Price),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 3,
                foreignKeyCount: 1,
                keyCount: 1);

            // BudgetItemId has no property or field on Price, so its value exists only in EF's
            // tracking state and holds the owning BudgetItem's Id. Zero is the sentinel for an
            // unset key, and Throw makes any change to it after saving fail.
            var budgetItemId = runtimeEntityType.AddProperty(
                "BudgetItemId",
                typeof(long),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: (long)0L);

            // Field access makes EF read and write the private amount field directly, skipping the
            // Amount property's accessors.
            var amount = runtimeEntityType.AddProperty(
                "Amount",
                typeof(decimal?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetProperty("Amount", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetField("amount", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // The nullable enum is converted to a string for the database column.
            var currency = runtimeEntityType.AddProperty(
                "Currency",
                typeof(global::LordaLin.Imms.Client.InternationalCurrency?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetProperty("Currency", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetField("currency", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            // The owner's key doubles as this type's primary key, which allows at most one Price
            // per BudgetItem.
            var key = runtimeEntityType.AddKey(
                new[] { budgetItemId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Ownership, uniqueness and required together make a one-to-one owned link, and
            // Cascade removes the Price with its BudgetItem. FindProperty gives null if Create has
            // not yet added BudgetItemId.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("BudgetItemId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // onDependent false places the navigation on BudgetItem, backed by its _unitCost
            // field, and eagerLoaded loads the price with every BudgetItem query.
            var unitCost = principalEntityType.AddNavigation("UnitCost",
                runtimeForeignKey,
                    onDependent: false,
                    typeof(global::LordaLin.Imms.Data.Entities.Price),
                    propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.BudgetItem).GetProperty("UnitCost", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.BudgetItem).GetField("_unitCost", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    propertyAccessMode: PropertyAccessMode.Field,
                    eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The price columns live in the owner's BudgetItem table, and the null entries mean no
            // schema, view, function or SQL query mapping.
            runtimeEntityType.AddAnnotation("Relational:TableName", "BudgetItem");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
