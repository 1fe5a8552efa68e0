/*
 * Tells Entity Framework Core at runtime how Price is stored when
 * ChargeSummary.TotalMiscellaneousExpense owns it as a one-to-one value in table SR. Create adds
 * the entity type with its three properties and primary key. CreateForeignKey1 connects it to
 * ChargeSummary and adds the navigation, and CreateAnnotations adds the table mapping.
 * CreateForeignKey1 depends on Create having added ChargeSummarySRId and on the principal already
 * having a key on SRId, since it finds both by name.
 */
namespace LordaLin.Imms.CompiledModel
{
    using System;
    using System.Reflection;
    using LordaLin.Imms.Data.Entities;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.ChangeTracking;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Storage;
    using Microsoft.EntityFrameworkCore.Storage.Json;
    using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

    [EntityFrameworkInternal]
    public class Price25EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // Because Price is a shared CLR type, this type name is what distinguishes the
            // miscellaneous-expense use from other owned Price values. The notification strategy
            // makes EF rely on Price raising changing and changed events rather than on snapshot
            // comparison. The counts match the three properties, one foreign key and one key that
            // follow.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SR.ChargeSummary#ChargeSummary.TotalMiscellaneousExpense#Price",
                typeof(Price),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 3,
                foreignKeyCount: 1,
                keyCount: 1);

            // This shadow property has no CLR member and serves as both primary key and foreign
            // key, giving each ChargeSummary at most one miscellaneous-expense Price. An update
            // after save throws, and 0 marks the key as unassigned.
            var ChargeSummarySRId = runtimeEntityType.AddProperty(
                "ChargeSummarySRId",
                typeof(long),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // EF reads and writes the amount field directly instead of going through the Amount
            // property.
            var Amount = runtimeEntityType.AddProperty(
                "Amount",
                typeof(decimal?),
                propertyInfo: typeof(Price).GetProperty("Amount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Price).GetField("amount", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: null);

            // The nullable enum is persisted as a string column, and the database never generates
            // a value for it.
            var Currency = runtimeEntityType.AddProperty(
                "Currency",
                typeof(Nullable<global::LordaLin.Imms.Client.InternationalCurrency>),
                propertyInfo: typeof(Price).GetProperty("Currency", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Price).GetField("currency", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                sentinel: null,
                providerPropertyType: typeof(string));

            var key = runtimeEntityType.AddKey(
                new[] { ChargeSummarySRId });
            runtimeEntityType.SetPrimaryKey(key);
            
            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // This is a required, unique and owning relationship from ChargeSummarySRId to the
            // SRId key. The cascade means removing a ChargeSummary also removes this Price.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { ((RuntimeTypeBase)declaringEntityType).FindProperty("ChargeSummarySRId")! },
                principalEntityType.FindKey(new[] { ((RuntimeTypeBase)principalEntityType).FindProperty("SRId")! }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation is declared on the principal ChargeSummary and set through its
            // _totalMiscellaneousExpense field. Eager loading brings the Price in whenever its
            // owner is queried.
            var TotalMiscellaneousExpense = principalEntityType.AddNavigation("TotalMiscellaneousExpense",
                runtimeForeignKey,
                onDependent: false,
                typeof(Price),
                propertyInfo: typeof(ChargeSummary).GetProperty("TotalMiscellaneousExpense", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ChargeSummary).GetField("_totalMiscellaneousExpense", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Only the table name SR carries a value. The null schema, view, function and SQL
            // query annotations leave it a plain table in the default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "SR");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
