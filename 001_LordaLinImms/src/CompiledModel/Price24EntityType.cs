/*
 * Describes to Entity Framework Core, at runtime, how the shared Price class is stored when
 * ChargeSummary.TotalMaterialUsage holds it as an owned one-to-one value mapped to table SR.
 * Create registers the entity type, its three properties and its primary key. CreateForeignKey1
 * then links the type to the ChargeSummary entity and adds the navigation, and CreateAnnotations
 * sets the relational mapping. CreateForeignKey1 must run after Create has added ChargeSummarySRId
 * and after the principal has a key on SRId, because it looks both up by name.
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
    public class Price24EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // Price is registered as a shared CLR type, so this name, not the class, separates
            // this owned use from other uses of Price. The notification strategy requires Price to
            // raise changing and changed events instead of being compared against snapshots. The
            // counts size the type for the three properties, one foreign key and one key added
            // below.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SR.ChargeSummary#ChargeSummary.TotalMaterialUsage#Price",
                typeof(Price),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 3,
                foreignKeyCount: 1,
                keyCount: 1);

            // This shadow property has no CLR member and is both primary key and foreign key to
            // the owner, so each ChargeSummary has at most one material-usage Price. Changing it
            // after save throws, and 0 is the value treated as not yet assigned.
            var ChargeSummarySRId = runtimeEntityType.AddProperty(
                "ChargeSummarySRId",
                typeof(long),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // With field access, EF reads and writes the amount field directly and skips the
            // Amount property's accessors.
            var Amount = runtimeEntityType.AddProperty(
                "Amount",
                typeof(decimal?),
                propertyInfo: typeof(Price).GetProperty("Amount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Price).GetField("amount", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: null);

            // The nullable enum is stored in a string column and is never generated by the
            // database.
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
            // This is a unique, required, owning link from ChargeSummarySRId to the principal key
            // on SRId. Deleting a ChargeSummary deletes its Price with it.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { ((RuntimeTypeBase)declaringEntityType).FindProperty("ChargeSummarySRId")! },
                principalEntityType.FindKey(new[] { ((RuntimeTypeBase)principalEntityType).FindProperty("SRId")! }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation sits on ChargeSummary rather than on the dependent and is filled
            // through the _totalMaterialUsage field. Because it is eager-loaded, the Price is
            // loaded together with its owner.
            var TotalMaterialUsage = principalEntityType.AddNavigation("TotalMaterialUsage",
                runtimeForeignKey,
                onDependent: false,
                typeof(Price),
                propertyInfo: typeof(ChargeSummary).GetProperty("TotalMaterialUsage", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ChargeSummary).GetField("_totalMaterialUsage", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Only the table name is given a value here. The null schema, view, function and SQL
            // query annotations leave SR mapped as a plain table in the default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "SR");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
