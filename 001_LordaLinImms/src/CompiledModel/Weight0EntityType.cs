/*
 * Registers in an Entity Framework Core runtime model an owned entity that holds a Weight for its
 * owner, stored in the "AssetModel" table. Create adds the entity with its three properties and a
 * primary key. CreateForeignKey1 then links it one-to-one to the principal through AssetModelId
 * and adds the SkuWeight navigation on SKU. CreateAnnotations sets the relational mapping.
 * CreateForeignKey1 looks up the principal's "Id" key, so the principal must already be in the
 * model with that key before it runs.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class Weight0EntityType
    {
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The name differs from the ModelWeight#Weight entry while the CLR type is the same
            // Weight class, which is why sharedClrType is true. The counts match the three
            // properties, one key and one foreign key added below. Change tracking expects Weight
            // to raise changing and changed notifications, and EF keeps original values for
            // updates.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssetModel.SkuWeight#Weight",
                typeof(global::LordaLin.Imms.Data.Entities.Weight),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 3,
                complexPropertyCount: 0,
                foreignKeyCount: 1,
                keyCount: 1);

            // AssetModelId has no CLR property or field, so it exists only in EF's state for each
            // Weight and carries the owner's Id. With Throw, a save fails if the value was changed
            // after the row was saved. 0 is the sentinel that EF reads as "not set".
            var assetModelId = runtimeEntityType.AddProperty(
                "AssetModelId",
                typeof(long),
                propertyInfo: null,
                fieldInfo: null,
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // The enum is stored in the database as a string and may be null. With Field access,
            // EF reads and writes the units field, not the property.
            var units = runtimeEntityType.AddProperty(
                "Units",
                typeof(global::LordaLin.Imms.Client.MeasureUnit?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Weight).GetProperty("Units", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Weight).GetField("units", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));
            // Value is backed by the field named amount. EF sets that field directly when
            // materializing, so any setter logic is skipped.
            runtimeEntityType.AddProperty(
                "Value",
                typeof(float?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Weight).GetProperty("Value", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Weight).GetField("amount", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            // Because the key is the owner's id alone, each owner has at most one weight row.
            var key = runtimeEntityType.AddKey(
                new[] { assetModelId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // If the principal has no "Id" property or no key on it, the lookups yield null, so
            // the principal must be complete first. Cascade means deleting the owner deletes this
            // weight. Because the key is unique and required, each weight has exactly one owner.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssetModelId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // onDependent false puts the navigation on the principal, pointing at this Weight. It
            // is bound to SKU's SkuWeight property through the _skuWeight field. eagerLoaded means
            // queries for the owner bring the weight back without an explicit Include.
            var skuWeight = principalEntityType.AddNavigation("SkuWeight",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::LordaLin.Imms.Data.Entities.Weight),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SKU).GetProperty("SkuWeight", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SKU).GetField("_skuWeight", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                eagerLoaded: true,
                lazyLoadingEnabled: true);
            return runtimeForeignKey;
        }

        public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // Every name here except the table is null, so the entity maps to the AssetModel table
            // in the default schema, with no view, function or SQL query. The ModelWeight#Weight
            // entry names the same table.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssetModel");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
