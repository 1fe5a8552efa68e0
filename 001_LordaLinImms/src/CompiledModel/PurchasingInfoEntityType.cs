/*
 * Builds Entity Framework Core runtime metadata for the PurchasingInfo entity, so the model does
 * not have to be assembled from conventions. Create registers the entity, its thirteen properties
 * and its primary key. CreateForeignKey1 then links it as an owned, one-to-one dependent of
 * BillOfMaterialItem and adds the navigation on that owner. CreateAnnotations maps it to the
 * BillOfMaterialItem table. CreateForeignKey1 looks up properties and keys by name, so Create must
 * already have run for this entity and for the principal.
 */
using System.Reflection;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
// ReSharper disable RedundantNameQualifier

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Holds only static factory methods. The calling model code passes in the RuntimeModel and the
    /// related entity types, and the class keeps no state of its own.
    /// </summary>
    [EntityFrameworkInternal]
    public class PurchasingInfoEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // The counts let the model size its storage up front and must match what follows:
            // thirteen AddProperty calls, one AddKey here and one foreign key added in
            // CreateForeignKey1. This change-tracking strategy requires PurchasingInfo to raise
            // both changing and changed notifications, while EF Core still keeps original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.PurchasingInfo",
                typeof(PurchasingInfo),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 13,
                foreignKeyCount: 1,
                keyCount: 1);

            // This is a shadow property. With no CLR property or field, EF Core keeps the value
            // only in its own entry, which suits a key that exists just to point at the owning
            // item. Changing it after a save throws, and 0 is the sentinel meaning no value has
            // been set yet.
            var billOfMaterialItemId = runtimeEntityType.AddProperty(
                "BillOfMaterialItemId",
                typeof(long),
                propertyInfo: null,
                fieldInfo: null,
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Comment
            runtimeEntityType.AddProperty(
                "Comment",
                typeof(string),
                typeof(PurchasingInfo).GetProperty("Comment", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(PurchasingInfo).GetField("_comment", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Field access means EF Core reads and writes the private backing fields directly
            // rather than going through property setters. False is the unset sentinel for this
            // non-nullable bool.
            runtimeEntityType.AddProperty(
                "Defined",
                typeof(bool),
                typeof(PurchasingInfo).GetProperty("Defined", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(PurchasingInfo).GetField("_defined", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);

            runtimeEntityType.AddProperty(
                "Drawing",
                typeof(string),
                typeof(PurchasingInfo).GetProperty("Drawing", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(PurchasingInfo).GetField("_drawing", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            runtimeEntityType.AddProperty(
                "DropZone",
                typeof(string),
                typeof(PurchasingInfo).GetProperty("DropZone", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(PurchasingInfo).GetField("_dropZone", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The type is a nullable int, so a missing line number is stored as null rather than
            // 0.
            runtimeEntityType.AddProperty(
                "LineNumber",
                typeof(int?),
                typeof(PurchasingInfo).GetProperty("LineNumber", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(PurchasingInfo).GetField("_lineNumber", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            runtimeEntityType.AddProperty(
                "OrderNumber",
                typeof(string),
                typeof(PurchasingInfo).GetProperty("OrderNumber", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(PurchasingInfo).GetField("_orderNumber", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            runtimeEntityType.AddProperty(
                "OrderStatus",
                typeof(string),
                typeof(PurchasingInfo).GetProperty("OrderStatus", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(PurchasingInfo).GetField("_orderStatus", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            runtimeEntityType.AddProperty(
                "OrderUrl",
                typeof(string),
                typeof(PurchasingInfo).GetProperty("OrderUrl", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(PurchasingInfo).GetField("_orderUrl", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            runtimeEntityType.AddProperty(
                "RequestNumber",
                typeof(string),
                typeof(PurchasingInfo).GetProperty("RequestNumber", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(PurchasingInfo).GetField("_requestNumber", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The enum is converted to a string for the provider, so the column holds the member
            // name. Renaming a PurchasingInfoStatus member would leave stored rows that no longer
            // match it.
            runtimeEntityType.AddProperty(
                "RequestStatus",
                typeof(PurchasingInfoStatus?),
                typeof(PurchasingInfo).GetProperty("RequestStatus", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(PurchasingInfo).GetField("_requestStatus", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            runtimeEntityType.AddProperty(
                "RequestUrl",
                typeof(string),
                typeof(PurchasingInfo).GetProperty("RequestUrl", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(PurchasingInfo).GetField("_requestUrl", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            runtimeEntityType.AddProperty(
                "SyncError",
                typeof(string),
                typeof(PurchasingInfo).GetProperty("SyncError", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(PurchasingInfo).GetField("_syncError", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The primary key is BillOfMaterialItemId alone, so each owning item has at most one
            // PurchasingInfo.
            var key = runtimeEntityType.AddKey(
                new[] { billOfMaterialItemId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        /// <summary>
        /// Must run after Create for both entity types. FindProperty and FindKey return null for
        /// names not yet added, and the null-forgiving operator only silences nullability warnings.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The dependent's key column doubles as the foreign key to the owner's Id. Unique plus
            // required makes the link one-to-one with a required owner, and ownership marks
            // PurchasingInfo as owned. Cascade deletes it along with its BillOfMaterialItem.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("BillOfMaterialItemId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation lives on the principal (onDependent is false) and is backed by the
            // private purchasingInfo field. It is eager loaded, so every query for a
            // BillOfMaterialItem brings its PurchasingInfo with it.
            principalEntityType.AddNavigation("PurchasingInfo",
                runtimeForeignKey,
                onDependent: false,
                typeof(PurchasingInfo),
                typeof(BillOfMaterialItem).GetProperty("PurchasingInfo", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(BillOfMaterialItem).GetField("purchasingInfo", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null function, schema, SQL query and view annotations leave this entity mapped only
            // to a table, in the default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name is the same as the owner's, so PurchasingInfo columns sit in the
            // BillOfMaterialItem rows rather than in a table of their own.
            runtimeEntityType.AddAnnotation("Relational:TableName", "BillOfMaterialItem");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
