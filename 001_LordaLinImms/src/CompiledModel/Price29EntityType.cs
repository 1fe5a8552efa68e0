/*
 * Builds the compiled EF Core metadata for a Price owned by ServiceTerms through its EstimatedCost
 * navigation, with its columns stored in the ServiceTerms table. Create adds the entity type with
 * its Amount and Currency properties and a primary key on a shadow ServiceTermsId.
 * CreateForeignKey1 links that key to the owner's Id key and adds the navigation.
 * CreateAnnotations fixes the table mapping. The owner type needs its Id property and key defined
 * before CreateForeignKey1 is called.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using LordaLin.Imms.Data.Entities;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class Price29EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The "#Price" suffix keeps this owned Price apart from other owned uses of the same
            // class. The size hints equal the members added below: three properties, one foreign
            // key and one key. Price must supply changing and changed notifications for this
            // tracking strategy.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.ServiceTerms.EstimatedCost#Price",
                typeof(Price),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 3,
                foreignKeyCount: 1,
                keyCount: 1);

            // Shadow key property with no CLR member. A value of 0 is treated as unset, and
            // changing it after saving throws.
            var serviceTermsId = runtimeEntityType.AddProperty(
                "ServiceTermsId",
                typeof(long),
                propertyInfo: null,
                fieldInfo: null,
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Access goes through the private amount field, so property setter logic is bypassed.
            runtimeEntityType.AddProperty(
                "Amount",
                typeof(decimal?),
                propertyInfo: typeof(Price).GetProperty("Amount", BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(Price).GetField("amount", BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field);

            // The nullable enum is converted to a string column for storage.
            runtimeEntityType.AddProperty(
                "Currency",
                typeof(global::LordaLin.Imms.Client.InternationalCurrency?),
                propertyInfo: typeof(Price).GetProperty("Currency", BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(Price).GetField("currency", BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            // Because the primary key is also the foreign key, a ServiceTerms row can own only one
            // EstimatedCost.
            var key = runtimeEntityType.AddKey(
                new[] { serviceTermsId });
            runtimeEntityType.SetPrimaryKey(key);
            
            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The lookups use the null-forgiving operator, so they rely on ServiceTermsId and the
            // principal's Id key being present. The estimate is removed when its terms are
            // deleted, and ownership marks it owned.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ServiceTermsId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation sits on ServiceTerms and is eager-loaded, so every ServiceTerms query
            // brings its EstimatedCost, set through _estimatedCost.
            var estimatedCost = principalEntityType.AddNavigation("EstimatedCost",
                runtimeForeignKey,
                onDependent: false,
                typeof(Price),
                propertyInfo: typeof(ServiceTerms).GetProperty("EstimatedCost", BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(ServiceTerms).GetField("_estimatedCost", BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true);
            
            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Sharing the owner's table name places these columns in the ServiceTerms row, while
            // the null entries leave the other relational mappings unset.
            runtimeEntityType.AddAnnotation("Relational:TableName", "ServiceTerms");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
