/*
 * Describes, for the runtime model, the Price value that a ChargeSummary owns through its
 * GrandTotal navigation. Create registers the owned type with a shadow key, an amount and a
 * currency. CreateForeignKey1 then ties that key to the owner's SRId key and adds the navigation
 * on the owner. CreateAnnotations maps the type to the SR table. Create must run first, because
 * CreateForeignKey1 looks up ChargeSummarySRId by name, and the principal type must already have a
 * key on SRId.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class Price22EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The name includes the owner path because Price is a shared CLR type: one class backs
            // several owned navigations, so each navigation needs its own entity type name. The
            // notification strategy needs Price to raise property-changing and property-changed
            // events. The counts match the three properties, one key and one foreign key added
            // below.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SR.ChargeSummary#ChargeSummary.GrandTotal#Price",
                typeof(LordaLin.Imms.Data.Entities.Price),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 3,
                foreignKeyCount: 1,
                keyCount: 1);

            // This is a shadow property with no CLR member that holds the owner's id: a
            // ChargeSummary with SRId 42 owns a GrandTotal whose ChargeSummarySRId is 42. Changing
            // it after a save throws, and the value 0 counts as not yet set.
            var chargeSummarySrId = runtimeEntityType.AddProperty(
                "ChargeSummarySRId",
                typeof(long),
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            runtimeEntityType.AddProperty(
                "Amount",
                typeof(Nullable<decimal>),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.Price).GetProperty("Amount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.Price).GetField("amount", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // A string provider type is declared, so the nullable enum is converted to and from
            // text in the column.
            runtimeEntityType.AddProperty(
                "Currency",
                typeof(Nullable<LordaLin.Imms.Client.InternationalCurrency>),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.Price).GetProperty("Currency", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.Price).GetField("currency", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                providerPropertyType: typeof(string));

            // The key is the owner's id alone, which allows at most one GrandTotal row per
            // ChargeSummary.
            var key = runtimeEntityType.AddKey(
                new[] { chargeSummarySrId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The foreign key is unique, required and owning, so each Price belongs to exactly one
            // ChargeSummary, and deleting that owner also deletes the Price.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ChargeSummarySRId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("SRId") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // With onDependent false, the navigation lives on ChargeSummary. PreferField makes EF
            // read and write _grandTotal directly, and eagerLoaded loads the Price together with
            // its owner.
            var grandTotal = principalEntityType.AddNavigation("GrandTotal",
                runtimeForeignKey,
                onDependent: false,
                typeof(LordaLin.Imms.Data.Entities.Price),
                typeof(LordaLin.Imms.Data.Entities.ChargeSummary).GetProperty("GrandTotal", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(LordaLin.Imms.Data.Entities.ChargeSummary).GetField("_grandTotal", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                PropertyAccessMode.PreferField,
                eagerLoaded: true,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Only the table name is set. The Price columns go into SR, and the function, query
            // and view mappings stay null.
            runtimeEntityType.AddAnnotation("Relational:TableName", "SR");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
