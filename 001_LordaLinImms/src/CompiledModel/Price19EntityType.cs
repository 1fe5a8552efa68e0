/*
 * Describes to Entity Framework Core, at run time, how the Price value owned by a LaborRate
 * through its HourlyRate navigation is stored. Create registers the type, its three properties and
 * a primary key on LaborRateId. CreateForeignKey1 ties that key to the LaborRate key on Id as a
 * required one-to-one ownership and adds the HourlyRate navigation. It looks up properties by
 * name, so it relies on Create having added LaborRateId and on the principal having a key on Id.
 * CreateAnnotations maps the type onto the LaborRate table.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class Price19EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The name pairs owner, navigation and class, so this entry stays distinct from other
            // entries that share the Price class; the counts size the type for three properties,
            // one foreign key and one key.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.LaborRate.HourlyRate#Price",
                typeof(Price),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyBag: false,
                propertyCount: 3,
                foreignKeyCount: 1,
                keyCount: 1);

            // No property or field is given, so LaborRateId exists only in EF's tracking as a
            // shadow value; 0 marks it as not yet set, and changing it after a save throws.
            var laborRateId = runtimeEntityType.AddProperty(
                "LaborRateId",
                typeof(long),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Field access means EF reads and writes the amount field directly and skips any logic
            // in the Amount setter.
            runtimeEntityType.AddProperty(
                "Amount",
                typeof(decimal?),
                propertyInfo: typeof(Price).GetProperty("Amount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Price).GetField("amount", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // Currency is held as a string in the database, and null is allowed.
            runtimeEntityType.AddProperty(
                "Currency",
                typeof(InternationalCurrency?),
                propertyInfo: typeof(Price).GetProperty("Currency", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Price).GetField("currency", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            // The owner's key is reused as the primary key, so each LaborRate has at most one
            // Price; a LaborRate with Id 7 owns the Price keyed 7.
            var key = runtimeEntityType.AddKey(
                new[] { laborRateId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade and required mean the Price cannot exist without its LaborRate and is
            // deleted with it; unique keeps the link one-to-one.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LaborRateId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation is declared on LaborRate, the principal side, and set through the
            // compiler backing field of the HourlyRate auto-property; eagerLoaded loads the Price
            // with every LaborRate query.
            principalEntityType.AddNavigation("HourlyRate", runtimeForeignKey,
                false,
                typeof(Price),
                typeof(LaborRate).GetProperty("HourlyRate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(LaborRate).GetField("<HourlyRate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Mapping to the owner's table stores Amount and Currency as columns in the LaborRate
            // row; the null entries leave the function, schema, SQL query and view mappings unset.
            runtimeEntityType.AddAnnotation("Relational:TableName", "LaborRate");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
