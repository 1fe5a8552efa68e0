/*
 * Registers, in an Entity Framework Core compiled model, the owned Price value held as the
 * InitialEstimatedCost of an SR row, alongside the EstimatedCost mapping of the same CLR type.
 * Create builds the type with a shadow SRId primary key plus Amount and Currency columns.
 * CreateForeignKey1 links SRId to the SR Id key and adds the SR.InitialEstimatedCost navigation.
 * CreateAnnotations places the type in the SR table. CreateForeignKey1 depends on the SRId
 * property from Create and on the SR Id key already being in the model.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal] public class Price27EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // sharedClrType lets this second Price registration coexist with the EstimatedCost
            // one, because each is told apart by its name. The counts match the three properties,
            // one key and one foreign key added below.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SR.InitialEstimatedCost#Price",
                typeof(global::LordaLin.Imms.Data.Entities.Price),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyCount: 3,
                navigationCount: 0,
                complexPropertyCount: 0,
                keyCount: 1,
                foreignKeyCount: 1,
                unnamedIndexCount: 0,
                derivedTypesCount: 0);

            // Shadow key with no CLR member: its value is taken from the owning SR's Id. The
            // sentinel 0 marks it as unset, and altering it once saved throws.
            var sRId = runtimeEntityType.AddProperty("SRId", typeof(long),
                propertyInfo: null,
                fieldInfo: null,
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L,
                afterSaveBehavior: PropertySaveBehavior.Throw);

            // EF goes through the amount backing field and bypasses the Amount accessors.
            var amount = runtimeEntityType.AddProperty("Amount", typeof(decimal?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetProperty("Amount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetField("amount", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field);

            // Nullable enum property persisted as a string in the database.
            var currency = runtimeEntityType.AddProperty("Currency", typeof(global::LordaLin.Imms.Client.InternationalCurrency?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetProperty("Currency", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetField("currency", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            // Keyed only by SRId, so an SR holds at most one initial estimate.
            var key = runtimeEntityType.AddKey(
                new[] { sRId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Ownership with a unique, required key gives a one-to-one owned link. Deleting the SR
            // cascades to this price.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SRId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation lives on SR, because onDependent is false. Eager loading brings the
            // initial estimate back with every SR query.
            var initialEstimatedCost = principalEntityType.AddNavigation("InitialEstimatedCost",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::LordaLin.Imms.Data.Entities.Price),
                typeof(global::LordaLin.Imms.Data.Entities.SR).GetProperty("InitialEstimatedCost", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(global::LordaLin.Imms.Data.Entities.SR).GetField("initialEstimatedCost", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // With no schema, function, SQL query or view and the table set to SR, these columns
            // are stored in the owner's own table.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "SR");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
