/*
 * Builds the runtime metadata that EF Core uses for the SRSubscriptionInvoiceState entity, so the
 * model does not have to be built by conventions at startup. Create registers the entity type on
 * the given RuntimeModel with five scalar properties, a primary key and three indexes.
 * CreateForeignKey1 and CreateForeignKey2 then link it to InvoiceState and to SRSubscription and
 * attach the navigations. CreateAnnotations maps it to a table. The foreign-key methods find
 * "StateId", "SubscriptionId" and "Id" by name with null-forgiving lookups, so Create must already
 * have run on this type and the principal types must already have their Id keys.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class SRSubscriptionInvoiceStateEntityType
    {
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The counts passed here match what is added below: five properties, two navigations
            // declared on this type, two foreign keys, three indexes and one key. This tracking
            // strategy makes EF rely on the entity's INotifyPropertyChanging and
            // INotifyPropertyChanged events instead of snapshot comparison, while still keeping
            // original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SRSubscriptionInvoiceState",
                typeof(global::LordaLin.Imms.Data.Entities.SRSubscriptionInvoiceState),
                baseEntityType,
                changeTrackingStrategy: Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id is read from the DataEntity base through its private field "id". A value equal to
            // the sentinel 0L counts as unset, so a new entity with Id 0 gets its key from the
            // store on insert. After saving, a change to Id throws rather than being written.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // StateId is a nullable long stored in the auto-property backing field, which lets a
            // row exist without a linked InvoiceState.
            var stateId = runtimeEntityType.AddProperty(
                "StateId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRSubscriptionInvoiceState).GetProperty("StateId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRSubscriptionInvoiceState).GetField("<StateId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // SubscriptionId is nullable like StateId, so the link to a subscription is optional
            // as well.
            var subscriptionId = runtimeEntityType.AddProperty(
                "SubscriptionId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRSubscriptionOption).GetProperty("SubscriptionId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRSubscriptionOption).GetField("<SubscriptionId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // SyncId comes from the DataEntity base and may be null. The unique index added below
            // stops two rows from sharing the same non-null value.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // SyncStatus is an enum on the base type and cannot be null. Like Id, it is accessed
            // through its private field.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: false);
            // The enum value whose provider value is 0 becomes the sentinel, so EF treats that
            // value as "not set" for this property.
            syncStatus.SetSentinelFromProviderValue(0);

            // The primary key is Id alone, and the foreign-key methods look up their principal
            // keys in the same way on their own types.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // This non-unique index on StateId serves lookups and cascades by state alone, because
            // the composite index below starts with SubscriptionId.
            runtimeEntityType.AddIndex(
                new[] { stateId });

            // This index is unique, so duplicate SyncId values are rejected by the store.
            runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // A given subscription can hold each state only once. For example, a second row with
            // SubscriptionId 5 and StateId 2 breaks this index.
            runtimeEntityType.AddIndex(
                new[] { subscriptionId, stateId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// This links StateId to the principal's Id key. The link is optional, and deleting an
        /// InvoiceState also deletes the rows that point to it.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("StateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            // Only the dependent side gets a navigation here, because no inverse collection is
            // added on InvoiceState. FieldDuringConstruction makes EF write the "_state" field
            // while it builds the entity from a query and use the property at other times.
            var state = declaringEntityType.AddNavigation("State",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.InvoiceState),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRSubscriptionInvoiceState).GetProperty("State", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRSubscriptionInvoiceState).GetField("_state", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.FieldDuringConstruction);
            return runtimeForeignKey;
        }

        /// <summary>
        /// This links SubscriptionId to SRSubscription's Id key. It is optional and cascades on
        /// delete, in the same way as the state link.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SubscriptionId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            // This is the reference from each invoice-state row to its subscription, and it is
            // paired with the collection added next.
            var subscription = declaringEntityType.AddNavigation("Subscription",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.SRSubscription),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRSubscriptionOption).GetProperty("Subscription", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRSubscriptionOption).GetField("subscription", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.FieldDuringConstruction);

            // The InvoiceStates collection on SRSubscription is the inverse of Subscription. Both
            // navigations are built on the same foreign key, so EF keeps the two sides consistent.
            var invoiceStates = principalEntityType.AddNavigation("InvoiceStates",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.SRSubscriptionInvoiceState>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRSubscription).GetProperty("InvoiceStates", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRSubscription).GetField("_invoiceStates", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.FieldDuringConstruction);
            // This returns the same foreign key that both navigations were attached to.
            return runtimeForeignKey;
        }

        /// <summary>
        /// This maps the entity to the table "SRSubscriptionInvoiceState". The null values for the
        /// function, SQL query and view annotations state that no such mapping is used, and the
        /// null schema leaves the provider's default schema in place.
        /// </summary>
        public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "SRSubscriptionInvoiceState");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
