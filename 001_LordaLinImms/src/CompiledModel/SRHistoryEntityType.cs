/*
 * Describes to Entity Framework Core how the SRHistory entity maps to the SRHistory table: its
 * sixteen scalar properties, its primary key, eight indexes and seven optional many-to-one links.
 * Create registers the type with its properties, key and indexes on a RuntimeModel and returns it.
 * Each CreateForeignKeyN then adds one foreign key plus its navigation on SRHistory, finding
 * properties and keys by name, so both sides must already be registered. CreateAnnotations adds
 * the table mapping. Every property and navigation uses field access, so EF reads and writes
 * backing fields rather than calling property accessors.
 */
using System;
using LordaLin.Imms.Data.Entities;
using System.Reflection;
using LordaLin.Imms.Data;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable 219, 612, 618
#nullable enable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Has only static methods, so it holds no state; each method works only on the RuntimeModel or
    /// RuntimeEntityType passed to it.
    /// </summary>
    [EntityFrameworkInternal]
    public class SRHistoryEntityType
    {
        /// <summary>
        /// Registers SRHistory on the given model and returns the new entity type, which the caller
        /// later passes to the foreign key and annotation methods. A non-null baseEntityType places
        /// SRHistory under that type; derivedTypesCount of zero means nothing is declared as
        /// deriving from it.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // The counts match what this class adds: sixteen AddProperty calls, one key and eight
            // unnamed indexes here, plus the seven foreign keys from CreateForeignKey1 to
            // CreateForeignKey7. This tracking strategy has EF rely on the entity raising changing
            // and changed notifications, keeping original values, instead of comparing snapshots.
            // SRHistory therefore has to raise those notifications for edits to be seen.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SRHistory",
                typeof(SRHistory),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                derivedTypesCount: 0,
                propertyCount: 16,
                navigationCount: 13,
                foreignKeyCount: 7,
                unnamedIndexCount: 8,
                keyCount: 1);

            // Id, SyncId and SyncStatus are looked up on DataEntity because
            // BindingFlags.DeclaredOnly finds only members declared on the type asked, so
            // inherited members must be found on their declaring class. A value equal to the
            // sentinel 0 marks Id as unset, so a new row with Id 0 gets its key from the database
            // on insert. A row with Id 42 is inserted with 42. Throw after save means changing Id
            // on a saved entity fails.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                sentinel: 0L);

            // Foreign key columns are nullable longs read through C# auto-property backing fields
            // named <Name>k__BackingField. Turning such a property into one with an explicit field
            // changes that name, and GetField then returns null.
            var categoryId = runtimeEntityType.AddProperty(
                "CategoryId",
                typeof(long?),
                propertyInfo: typeof(SRHistory).GetProperty("CategoryId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRHistory).GetField("<CategoryId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // Like every reference column here it is nullable, so a history row can exist with no
            // contract.
            var contractId = runtimeEntityType.AddProperty(
                "ContractId",
                typeof(long?),
                propertyInfo: typeof(SRHistory).GetProperty("ContractId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRHistory).GetField("<ContractId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // Created, LastModified and ReportedOn all pass through a DateTimeValueConverter
            // between the entity and the database, so any value read or written follows that
            // converter's rules. Their fields do not use the k__BackingField pattern, so SRHistory
            // declares these fields itself.
            var created = runtimeEntityType.AddProperty(
                "Created",
                typeof(DateTime?),
                propertyInfo: typeof(SRHistory).GetProperty("Created", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRHistory).GetField("created", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null,
                valueConverter: new DateTimeValueConverter());

            // Points at a User row; CreateForeignKey3 sets what happens to this column when that
            // user is deleted.
            var createdById = runtimeEntityType.AddProperty(
                "CreatedById",
                typeof(long?),
                propertyInfo: typeof(SRHistory).GetProperty("CreatedById", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRHistory).GetField("<CreatedById>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // No value generation is set, so EF expects the application, not the database, to
            // supply this value. It converts the same way as Created.
            var lastModified = runtimeEntityType.AddProperty(
                "LastModified",
                typeof(DateTime?),
                propertyInfo: typeof(SRHistory).GetProperty("LastModified", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRHistory).GetField("lastModified", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null,
                valueConverter: new DateTimeValueConverter());

            // One of five references whose foreign key is cleared, not deleted, when the principal
            // goes away (SetNull in CreateForeignKey4).
            var locationId = runtimeEntityType.AddProperty(
                "LocationId",
                typeof(long?),
                propertyInfo: typeof(SRHistory).GetProperty("LocationId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRHistory).GetField("<LocationId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // Name is capped at 1000 characters, which relational providers use when sizing the
            // column.
            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(SRHistory).GetProperty("Name", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRHistory).GetField("name", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 1000,
                sentinel: null);

            // Unlike Name, Number has no maxLength, so its column takes the provider's default for
            // strings of unbounded length.
            var number = runtimeEntityType.AddProperty(
                "Number",
                typeof(string),
                propertyInfo: typeof(SRHistory).GetProperty("Number", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRHistory).GetField("number", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            var priorityId = runtimeEntityType.AddProperty(
                "PriorityId",
                typeof(long?),
                propertyInfo: typeof(SRHistory).GetProperty("PriorityId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRHistory).GetField("<PriorityId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            var reportedOn = runtimeEntityType.AddProperty(
                "ReportedOn",
                typeof(DateTime?),
                propertyInfo: typeof(SRHistory).GetProperty("ReportedOn", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRHistory).GetField("reportedOn", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null,
                valueConverter: new DateTimeValueConverter());

            // Link to the parent SR; deleting that SR removes this history row as well (Cascade in
            // CreateForeignKey6).
            var srId = runtimeEntityType.AddProperty(
                "SrId",
                typeof(long?),
                propertyInfo: typeof(SRHistory).GetProperty("SrId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRHistory).GetField("<SrId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            var stateId = runtimeEntityType.AddProperty(
                "StateId",
                typeof(long?),
                propertyInfo: typeof(SRHistory).GetProperty("StateId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRHistory).GetField("<StateId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // Carries the unique index added at the end of Create, so two SRHistory rows cannot
            // hold the same SyncId value.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // Apart from Id, this is the only non-nullable scalar, so its default is an actual
            // DataSyncStatus value rather than null.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel comes from provider value 0, not a CLR constant. Whichever
            // DataSyncStatus value is stored as 0 therefore counts as "not set" when EF checks
            // whether the property was assigned.
            syncStatus.SetSentinelFromProviderValue(0);

            // A nullable enum with providerPropertyType string, so the column holds text rather
            // than a number. Renaming an SRTransactionType member changes what is written, and
            // existing rows keep the old text.
            var transactionValue = runtimeEntityType.AddProperty(
                "Transaction",
                typeof(SRTransactionType?),
                propertyInfo: typeof(SRHistory).GetProperty("Transaction", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRHistory).GetField("transaction", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string),
                sentinel: null);

            // Id alone forms the single key, matching keyCount 1.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // One non-unique index per foreign key column, seven in all, so queries that filter or
            // join on CategoryId, ContractId and the others can use an index.
            var index = runtimeEntityType.AddIndex(
                new[] { categoryId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { contractId });

            var index1 = runtimeEntityType.AddIndex(
                new[] { createdById });

            var index2 = runtimeEntityType.AddIndex(
                new[] { locationId });

            var index3 = runtimeEntityType.AddIndex(
                new[] { priorityId });

            var index4 = runtimeEntityType.AddIndex(
                new[] { srId });

            var index5 = runtimeEntityType.AddIndex(
                new[] { stateId });

            // The eighth index and the only unique one; the database rejects a save that would
            // give two rows the same SyncId.
            var index6 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // Returned without foreign keys or annotations; the other methods add those once the
            // principal types also exist in the model.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links CategoryId to the Id key of principalEntityType, which the navigation below types
        /// as SRCategory. Both lookups use the null-forgiving operator, so Create must already have
        /// run for SRHistory, and the principal must have an Id property with a key on it. The link
        /// is optional and non-unique, so many history rows may share a category or have none. With
        /// SetNull, deleting a category clears CategoryId and keeps the history rows.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CategoryId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                required: false,
                unique: false,
                requiredDependent: false,
                ownership: false);

            // onDependent true puts this navigation on SRHistory, stored in the category field. No
            // inverse collection is added to the principal here. eagerLoaded false means queries
            // load it only when asked, for example through Include.
            var category = declaringEntityType.AddNavigation("Category",
                runtimeForeignKey,
                onDependent: true,
                typeof(SRCategory),
                propertyInfo: typeof(SRHistory).GetProperty("Category", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRHistory).GetField("category", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: false);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Same shape as CreateForeignKey1 but for ContractId, and with Cascade: deleting a
        /// contract also deletes its history rows. Rows whose ContractId is null are not touched,
        /// since the link is optional.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ContractId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: false,
                unique: false,
                requiredDependent: false,
                ownership: false);

            var contract = declaringEntityType.AddNavigation("Contract",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.Contract),
                propertyInfo: typeof(SRHistory).GetProperty("Contract", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRHistory).GetField("contract", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: false);
            return runtimeForeignKey;
        }

        /// <summary>
        /// CreatedById to User with SetNull: when the user is deleted, the history row stays and
        /// CreatedById becomes null.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                required: false,
                unique: false,
                requiredDependent: false,
                ownership: false);

            var createdBy = declaringEntityType.AddNavigation("CreatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(SRHistory).GetProperty("CreatedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRHistory).GetField("createdBy", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: false);
            return runtimeForeignKey;
        }

        /// <summary>
        /// LocationId to Location with SetNull, the same optional many-to-one shape as the category
        /// link.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey4(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LocationId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                required: false,
                unique: false,
                requiredDependent: false,
                ownership: false);

            var location = declaringEntityType.AddNavigation("Location",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.Location),
                propertyInfo: typeof(SRHistory).GetProperty("Location", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRHistory).GetField("location", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: false);
            return runtimeForeignKey;
        }

        /// <summary>
        /// PriorityId to Priority with SetNull; a deleted priority leaves the history row with no
        /// priority.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey5(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PriorityId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                required: false,
                unique: false,
                requiredDependent: false,
                ownership: false);

            var priority = declaringEntityType.AddNavigation("Priority",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.Priority),
                propertyInfo: typeof(SRHistory).GetProperty("Priority", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRHistory).GetField("priority", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: false);
            return runtimeForeignKey;
        }

        /// <summary>
        /// SrId to SR with Cascade, the second of two cascading links. Removing an SR removes every
        /// history row that points to it; only rows whose SrId is null survive.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey6(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SrId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: false,
                unique: false,
                requiredDependent: false,
                ownership: false);

            var sr = declaringEntityType.AddNavigation("Sr",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.SR),
                propertyInfo: typeof(SRHistory).GetProperty("Sr", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRHistory).GetField("sr", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: false);
            return runtimeForeignKey;
        }

        /// <summary>
        /// StateId to SRState with SetNull, the seventh foreign key, which brings the total to the
        /// foreignKeyCount of 7 declared in Create.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey7(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("StateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                required: false,
                unique: false,
                requiredDependent: false,
                ownership: false);

            var state = declaringEntityType.AddNavigation("State",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.SRState),
                propertyInfo: typeof(SRHistory).GetProperty("State", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRHistory).GetField("state", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: false);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets the relational mapping on the type that Create returned. Function, schema, SQL
        /// query, view and view schema are all null, so the entity maps to one table and to nothing
        /// else.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the provider's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name is set explicitly. Renaming the SRHistory class leaves the table name
            // as it is, and changing this string moves the whole entity to a different table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "SRHistory");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
