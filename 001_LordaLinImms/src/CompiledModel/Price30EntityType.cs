/*
 * Registers, in an Entity Framework Core compiled runtime model, the owned Price value that
 * ServiceTerms exposes as InitialTripCost. Create builds the entity type with a ServiceTermsId
 * key, Amount and Currency. CreateForeignKey1 links that key to the ServiceTerms Id key and adds
 * the InitialTripCost navigation on the owner. CreateAnnotations places the Price columns in the
 * ServiceTerms table. CreateForeignKey1 depends on Create having already added ServiceTermsId.
 */
using System.Reflection;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using LordaLin.Imms.Data.Entities;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class Price30EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // Several entity types share the Price CLR class, so this one is told apart by its
            // name. The counts given match the three properties, one foreign key and one key added
            // below.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.ServiceTerms.InitialTripCost#Price",
                typeof(Price),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 3,
                foreignKeyCount: 1,
                keyCount: 1);

            // Shadow key property: Price has no member for it, and EF keeps the value in its own
            // tracking state. A saved value must not change, since Throw raises an error, and 0
            // marks a key not yet assigned.
            var serviceTermsIdProperty = runtimeEntityType.AddProperty(
                "ServiceTermsId",
                typeof(long),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);
            // EF reads and writes the private amount field rather than calling the Amount
            // property.
            var amountProperty = runtimeEntityType.AddProperty(
                "Amount",
                typeof(decimal?),
                propertyInfo: typeof(Price).GetProperty("Amount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Price).GetField("amount", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The nullable currency enum is converted to a string column through
            // providerPropertyType.
            runtimeEntityType.AddProperty(
                "Currency",
                typeof(InternationalCurrency?),
                propertyInfo: typeof(Price).GetProperty("Currency", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Price).GetField("currency", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            // Using the owner id as the whole key allows only one InitialTripCost Price per
            // ServiceTerms row.
            var key = runtimeEntityType.AddKey(
                new[] { serviceTermsIdProperty });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The principal's Id property and its key must already be registered, because the
            // lookups are not checked. Unique, required and ownership together make this a
            // one-to-one owned relationship, and Cascade removes the Price when its ServiceTerms
            // is deleted.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ServiceTermsId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true,
                unique: true,
                ownership: true);
            // The navigation is defined on ServiceTerms and written through its private
            // _initialTripCost field. Eager loading returns the cost with every ServiceTerms
            // query.
            principalEntityType.AddNavigation("InitialTripCost",
                runtimeForeignKey,
                onDependent: false,
                typeof(Price),
                propertyInfo: typeof(ServiceTerms).GetProperty("InitialTripCost", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ServiceTerms).GetField("_initialTripCost", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Only the table name is set. The nulls leave the function, schema, SQL query and view
            // mappings empty.
            runtimeEntityType.AddAnnotation("Relational:TableName", "ServiceTerms");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
