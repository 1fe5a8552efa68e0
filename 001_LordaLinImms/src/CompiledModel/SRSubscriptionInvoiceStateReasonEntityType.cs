/*
 * Describes to Entity Framework Core's runtime model how SRSubscriptionInvoiceStateReason rows are
 * stored: five columns, a primary key, three indexes and two cascading relationships. Create must
 * run first, because both foreign-key methods look up the ReasonId and SubscriptionId properties
 * it adds by name. Each foreign-key method also needs its principal entity type
 * (InvoiceStateReason or SRSubscription) already registered with a key on Id. CreateAnnotations
 * then maps the type to its table. Every property and navigation is bound to a backing field that
 * EF reads and writes directly, bypassing the public getters and setters.
 */
namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class SRSubscriptionInvoiceStateReasonEntityType
    {
        /// <summary>
        /// Adds the entity type to the model with its properties, primary key and indexes, and
        /// returns it so the foreign-key methods and CreateAnnotations can use it; baseEntityType
        /// is passed through unchanged and is null when the type has no mapped base.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The counts are capacity hints for the whole entity type, so navigationCount 2 and
            // foreignKeyCount 2 cover what CreateForeignKey1 and CreateForeignKey2 add later, not
            // anything in this method. The change-tracking strategy expects the entity to raise
            // property-changing and property-changed notifications, and EF still keeps original
            // values for comparison.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SRSubscriptionInvoiceStateReason",
                typeof(LordaLin.Imms.Data.Entities.SRSubscriptionInvoiceStateReason),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                navigationCount: 2,
                skipNavigationCount: 0,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id comes from the DataEntity base class, and DeclaredOnly lookups only find members
            // declared on the type named. The database assigns it on insert when it still equals
            // the sentinel 0, so a new entity with Id 0 gets a generated key. Changing it after
            // the row is saved throws.
            var Id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);
            // ReasonId is nullable with a null sentinel, so a row may exist without a reason; the
            // index and foreign key below both use this property.
            var ReasonId = runtimeEntityType.AddProperty(
                "ReasonId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.SRSubscriptionInvoiceStateReason).GetProperty("ReasonId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.SRSubscriptionInvoiceStateReason).GetField("<ReasonId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                sentinel: null);
            // The SubscriptionId property and its backing field are looked up on
            // SRSubscriptionOption rather than on SRSubscriptionInvoiceStateReason, so any change
            // to that class's members affects this mapping.
            var SubscriptionId = runtimeEntityType.AddProperty(
                "SubscriptionId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.SRSubscriptionOption).GetProperty("SubscriptionId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.SRSubscriptionOption).GetField("<SubscriptionId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                sentinel: null);
            // SyncId and SyncStatus, like Id, are read from the DataEntity base type through its
            // private fields syncId and syncStatus.
            var SyncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                sentinel: null);
            var SyncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);
            // Sets the SyncStatus sentinel to whatever enum value the provider value 0 converts
            // to, so EF compares against that converted value rather than a literal.
            SyncStatus.SetSentinelFromProviderValue(0);

            // A single-column primary key on Id; FindKey in the foreign-key methods relies on the
            // matching key of the principal types in the same way.
            var key = runtimeEntityType.AddKey(
                new[] { Id });
            runtimeEntityType.SetPrimaryKey(key);

            // Non-unique index on ReasonId, so many rows can point at the same reason; the
            // SubscriptionId index below is non-unique by default.
            var index = runtimeEntityType.AddIndex(
                new[] { ReasonId },
                unique: false);

            var index0 = runtimeEntityType.AddIndex(
                new[] { SubscriptionId });

            // Unique index on SyncId: saving a second row with a non-null SyncId that is already
            // stored fails at the database.
            var index1 = runtimeEntityType.AddIndex(
                new[] { SyncId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links ReasonId to the Id key of principalEntityType, the InvoiceStateReason type, and
        /// adds the navigations on both ends; it needs Create to have run on declaringEntityType.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Cascade delete removes these rows when their InvoiceStateReason is deleted; rows
            // with a null ReasonId belong to no reason and are not touched.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ReasonId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            // Dependent-side reference Reason, stored in the _reason field; eagerLoaded false
            // means queries leave it unloaded unless they ask for it.
            var ReasonMRSubBegin = declaringEntityType.AddNavigation("Reason",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.InvoiceStateReason),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.SRSubscriptionInvoiceStateReason).GetProperty("Reason", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.SRSubscriptionInvoiceStateReason).GetField("_reason", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                eagerLoaded: false);

            // Inverse collection Subscriptions on InvoiceStateReason, held in its _Subscriptions
            // field, listing every row whose ReasonId points at that reason.
            var SubscriptionsMRRev = principalEntityType.AddNavigation("Subscriptions",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<LordaLin.Imms.Data.Entities.SRSubscriptionInvoiceStateReason>),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.InvoiceStateReason).GetProperty("Subscriptions", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.InvoiceStateReason).GetField("_Subscriptions", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                eagerLoaded: false);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same pattern as CreateForeignKey1, for the relationship to principalEntityType, the
        /// SRSubscription type, through SubscriptionId.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Cascade delete: deleting an SRSubscription deletes its rows here; a null
            // SubscriptionId leaves a row unattached.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SubscriptionId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            // The Subscription navigation, like SubscriptionId, is resolved on
            // SRSubscriptionOption and bound to that type's subscription field.
            var SubscriptionMRSubBegin = declaringEntityType.AddNavigation("Subscription",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.SRSubscription),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.SRSubscriptionOption).GetProperty("Subscription", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.SRSubscriptionOption).GetField("subscription", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                eagerLoaded: false);

            // Inverse collection InvoiceStateReasons on SRSubscription, held in the
            // _invoiceStateReasons field, so each subscription can reach its rows.
            var InvoiceStateReasonsMRRev = principalEntityType.AddNavigation("InvoiceStateReasons",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<LordaLin.Imms.Data.Entities.SRSubscriptionInvoiceStateReason>),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.SRSubscription).GetProperty("InvoiceStateReasons", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.SRSubscription).GetField("_invoiceStateReasons", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                eagerLoaded: false);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Adds the relational mapping annotations; call it after Create on the same
        /// runtimeEntityType.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // Null function, SQL query and view entries mean the type is read from a plain table
            // and not from a function, raw SQL or a view; a null schema leaves the provider's
            // default schema in force.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name equals the class name, so renaming the class does not rename the
            // table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "SRSubscriptionInvoiceStateReason");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
