/*
 * Builds the Entity Framework Core runtime metadata for the Invoice entity. Create registers the
 * type on a RuntimeModel with its 19 scalar properties, its Id primary key and eight indexes. Each
 * CreateForeignKey method links one nullable id property to the Id key of a principal type and
 * adds the matching reference navigation on Invoice. CreateAnnotations maps the type to the
 * "Invoice" table. Create must run first, because the foreign key methods find their properties by
 * name and rely on them being present. Every property and navigation is read and written through a
 * private backing field found by reflection, not through its property setter.
 */
namespace LordaLin.Imms.CompiledModel {
    using System;
    using System.Reflection;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;

    /// <summary>
    /// The attribute marks the class as Entity Framework Core infrastructure, so referencing it
    /// from ordinary application code draws the library's internal-API analyzer warning.
    /// </summary>
    [EntityFrameworkInternal]
    public class InvoiceEntityType
    {
        /// <summary>
        /// Creates and initializes a new runtime entity type.
        /// </summary>
        /// <param name="model">The model in which to create the entity type.</param>
        /// <param name="baseEntityType">The base type or <see langword="null"/>.</param>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // The counts state how many members the type will receive: propertyCount 19 matches
            // the AddProperty calls below, foreignKeyCount 6 matches the six CreateForeignKey
            // methods, and unnamedIndexCount 8 matches the indexes. The change tracking strategy
            // uses changing and changed notifications with original values, so the library expects
            // the Invoice class to raise INotifyPropertyChanging and INotifyPropertyChanged for
            // its members.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.Invoice",
                typeof(global::LordaLin.Imms.Data.Entities.Invoice),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 19,
                navigationCount: 14,
                foreignKeyCount: 6,
                unnamedIndexCount: 8,
                keyCount: 1);

            // Id and its field "id" are declared on DataEntity, not on Invoice. With OnAdd
            // generation and sentinel 0L, an Id of 0 means "not set": a new Invoice with Id 0 gets
            // its key from the database on insert, while a nonzero Id is inserted as given.
            // PropertySaveBehavior.Throw makes SaveChanges throw if Id is changed after the entity
            // has been saved.
            var Id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Created, LastModified, Posted and Updated each get their own DateTimeValueConverter
            // instance, so every read and write of these columns passes through that class's
            // conversion.
            var Created = runtimeEntityType.AddProperty(
                "Created",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetProperty("Created", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetField("_Created", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            // CreatedById is an auto-property, so its field is the hidden backing field C# names
            // after the property. Renaming the property changes that field name, and this GetField
            // lookup would then return null.
            var CreatedById = runtimeEntityType.AddProperty(
                "CreatedById",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetProperty("CreatedById", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetField("<CreatedById>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The 32000-character limit is stored in the model, where relational providers use it
            // when choosing the column type and size.
            var Description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetProperty("Description", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetField("_Description", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 32000);

            // The model type is a nullable InvoiceIntegrationResult, but providerPropertyType says
            // the column holds a string. No converter is given here, so the translation between
            // the two comes from the type mapping.
            var IntegrationResult = runtimeEntityType.AddProperty(
                "IntegrationResult",
                typeof(global::LordaLin.Imms.Client.InvoiceIntegrationResult?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetProperty("IntegrationResult", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetField("_IntegrationResult", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            var LastModified = runtimeEntityType.AddProperty(
                "LastModified",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetProperty("LastModified", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetField("_LastModified", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            // LastStateUpdateId carries a unique index (index0) and a unique foreign key
            // (CreateForeignKey2), so at most one invoice can point to a given state update
            // record.
            var LastStateUpdateId = runtimeEntityType.AddProperty(
                "LastStateUpdateId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetProperty("LastStateUpdateId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetField("<LastStateUpdateId>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var LastUpdateId = runtimeEntityType.AddProperty(
                "LastUpdateId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetProperty("LastUpdateId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetField("<LastUpdateId>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Number is nullable, but index2 makes it unique, so two invoices cannot store the
            // same non-null number.
            var Number = runtimeEntityType.AddProperty(
                "Number",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetProperty("Number", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetField("_Number", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var Posted = runtimeEntityType.AddProperty(
                "Posted",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetProperty("Posted", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetField("_Posted", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            // Revision is a non-nullable int with sentinel 0 and no value generation. Its value
            // comes entirely from the application, and 0 is treated as the unset default.
            var Revision = runtimeEntityType.AddProperty(
                "Revision",
                typeof(int),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetProperty("Revision", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetField("_Revision", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0);

            // SrId is unique through index3 and drives CreateForeignKey4, where deleting the
            // referenced SR cascades to this invoice.
            var SrId = runtimeEntityType.AddProperty(
                "SrId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetProperty("SrId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetField("<SrId>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var StateId = runtimeEntityType.AddProperty(
                "StateId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetProperty("StateId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetField("<StateId>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // SyncId and SyncStatus come from the DataEntity base with its own private fields,
            // like Id. SyncId is unique through index5.
            var SyncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // SyncStatus is non-nullable and is added without a converter argument.
            var SyncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel is set from the provider value 0 rather than from a DataSyncStatus
            // value. Whatever model value the mapping turns 0 into is treated as "not set".
            SyncStatus.SetSentinelFromProviderValue(0);

            // TaxRate and TotalBillableHours have no precision or scale here, so the provider's
            // default decimal column shape applies to both.
            var TaxRate = runtimeEntityType.AddProperty(
                "TaxRate",
                typeof(decimal?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetProperty("TaxRate", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetField("_TaxRate", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var TotalBillableHours = runtimeEntityType.AddProperty(
                "TotalBillableHours",
                typeof(decimal?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetProperty("TotalBillableHours", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetField("_TotalBillableHours", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var Updated = runtimeEntityType.AddProperty(
                "Updated",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetProperty("Updated", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetField("_Updated", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            var UpdatedById = runtimeEntityType.AddProperty(
                "UpdatedById",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetProperty("UpdatedById", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetField("<UpdatedById>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The key covers only Id. Making it the primary key lets other types' foreign keys
            // target Invoice through FindKey on Id, the same way this file's foreign key methods
            // target their principals.
            var key = runtimeEntityType.AddKey(
                new[] { Id });
            runtimeEntityType.SetPrimaryKey(key);

            // This index is not unique, so many invoices can share one CreatedById, giving a
            // many-to-one link to User.
            var index = runtimeEntityType.AddIndex(
                new[] { CreatedById });

            // Uniqueness here matches unique: true in CreateForeignKey2. Together they make the
            // link to InvoiceStateUpdateRecord one-to-one from the invoice's side.
            var index0 = runtimeEntityType.AddIndex(
                new[] { LastStateUpdateId },
                unique: true);

            // Matches the unique foreign key in CreateForeignKey3, so each InvoiceUpdate is the
            // LastUpdate of at most one invoice.
            var index1 = runtimeEntityType.AddIndex(
                new[] { LastUpdateId },
                unique: true);

            // Enforces the unique invoice number in the database, not just in the model.
            var index2 = runtimeEntityType.AddIndex(
                new[] { Number },
                unique: true);

            // Matches the unique foreign key in CreateForeignKey4, so an SR is linked to at most
            // one invoice.
            var index3 = runtimeEntityType.AddIndex(
                new[] { SrId },
                unique: true);

            // Not unique, because many invoices can be in the same InvoiceState.
            var index4 = runtimeEntityType.AddIndex(
                new[] { StateId });

            // SyncId is unique, so two invoices cannot carry the same non-null sync id.
            var index5 = runtimeEntityType.AddIndex(
                new[] { SyncId },
                unique: true);

            // Not unique, so many invoices can share one UpdatedById.
            var index6 = runtimeEntityType.AddIndex(
                new[] { UpdatedById });

            // The type is returned without foreign keys or annotations. The caller adds those
            // through the other methods once all principal types exist in the model.
            return runtimeEntityType;
        }

        /// <summary>
        /// The principal must be the User entity type, since the navigation is typed as User.
        /// FindKey on the principal's Id must find a key, or AddForeignKey receives null.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The relationship is optional with SetNull. Deleting a user clears CreatedById on
            // that user's invoices instead of deleting them. For example, an invoice with
            // CreatedById 7 keeps its row and gets CreatedById null when user 7 is removed.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                required: false);

            // onDependent: true puts the CreatedBy navigation on the Invoice side, backed by the
            // _CreatedBy field.
            declaringEntityType.AddNavigation("CreatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetProperty("CreatedBy", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetField("_CreatedBy", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The principal must be the InvoiceStateUpdateRecord type. unique: true makes this a
            // one-to-one link. SetNull means deleting the record clears LastStateUpdateId and
            // leaves the invoice in place.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LastStateUpdateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                unique: true,
                required: false);

            // Exposes the linked record as the LastStateUpdate reference on Invoice, read and
            // written through _LastStateUpdate.
            declaringEntityType.AddNavigation("LastStateUpdate",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.InvoiceStateUpdateRecord),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetProperty("LastStateUpdate", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetField("_LastStateUpdate", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Same shape as CreateForeignKey2, but the principal is InvoiceUpdate through
            // LastUpdateId. The link is one-to-one, and deleting the update nulls the column.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LastUpdateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                unique: true,
                required: false);

            // LastUpdate is the dependent-side navigation for this link, stored in _LastUpdate.
            declaringEntityType.AddNavigation("LastUpdate",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.InvoiceUpdate),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetProperty("LastUpdate", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetField("_LastUpdate", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey4(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Unlike the user and update links, this one uses Cascade. Deleting the SR deletes the
            // invoice that references it. An invoice with a null SrId has no principal and is
            // unaffected.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SrId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: false);

            // The principal type is SR, reached from Invoice through the Sr navigation backed by
            // _Sr.
            declaringEntityType.AddNavigation("Sr",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.SR),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetProperty("Sr", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetField("_Sr", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey5(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade on a non-unique key. Deleting an InvoiceState deletes every invoice whose
            // StateId points to it, not just one.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("StateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: false);

            // State is the navigation to InvoiceState, stored in the _State field.
            declaringEntityType.AddNavigation("State",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.InvoiceState),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetProperty("State", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetField("_State", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey6(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Mirrors CreateForeignKey1 for the UpdatedById column. The principal is User, and
            // deleting the user sets UpdatedById to null on that user's invoices.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UpdatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                required: false);

            // UpdatedBy is the second User navigation on Invoice. It is kept apart from CreatedBy
            // by its own foreign key property and field.
            declaringEntityType.AddNavigation("UpdatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetProperty("UpdatedBy", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetField("_UpdatedBy", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // The null function, SQL query and view annotations leave Invoice mapped only to a
            // table. A null schema means the database's default schema is used for the "Invoice"
            // table.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "Invoice");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
