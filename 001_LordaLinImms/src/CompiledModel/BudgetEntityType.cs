/*
 * Describes the Budget entity to Entity Framework Core's runtime model: its 19 properties, primary
 * key, six indexes, four foreign keys with their navigations, and the table mapping. Create must
 * run first, because each CreateForeignKeyN finds Budget's properties by name and the principal's
 * "Id" key, and both must already be on the model. Each CreateForeignKeyN is then called with the
 * principal entity type for that link, and CreateAnnotations attaches the relational mapping.
 * Every property and navigation is bound to a backing field, so EF Core reads and writes the
 * fields directly.
 */
namespace LordaLin.Imms.CompiledModel
{
    using System;
    using System.Reflection;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;

    /// <summary>
    /// Marks the type as part of Entity Framework Core's internal surface, so its shape can change
    /// with EF Core itself and other application code should not call it.
    /// </summary>
    [EntityFrameworkInternal]
    public class BudgetEntityType
    {
        /// <summary>
        /// Registers Budget on the given model and returns the new entity type, so the caller can
        /// pass it to the foreign-key and annotation methods. baseEntityType is null unless Budget
        /// is mapped as a derived type.
        /// </summary>
        public static RuntimeEntityType Create(
            RuntimeModel model,
            RuntimeEntityType baseEntityType = null)
        {
            // The counts size the entity type's internal storage in advance, and they must agree
            // with what is added afterwards. This method adds 19 AddProperty calls, 6 AddIndex
            // calls and 1 AddKey call, and the file defines four CreateForeignKeyN methods. The
            // change-tracking strategy makes EF Core rely on change and changing notifications
            // raised by Budget rather than snapshot comparison, while still keeping original
            // values. A Budget that did not raise those notifications would have its edits go
            // undetected.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.Budget",
                typeof(global::LordaLin.Imms.Data.Entities.Budget),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 19,
                navigationCount: 5,
                foreignKeyCount: 4,
                unnamedIndexCount: 6,
                keyCount: 1);

            // Id is declared on DataEntity, not Budget, so the reflection lookups go to the base
            // type and its private field "id". The sentinel 0L means an entity whose Id is still 0
            // counts as unset, and a value is generated when it is added. The Throw save behaviour
            // makes any change to Id after a save fail instead of being written.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);
            // Setting the provider type to string stores this nullable enum in the database as
            // text rather than as a number. Renaming an enum member therefore changes the stored
            // value that existing rows must match.
            var calculationType = runtimeEntityType.AddProperty(
                "CalculationType",
                typeof(global::LordaLin.Imms.Client.BudgetCalculationType?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetProperty("CalculationType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetField("_calculationType", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));
            // ContractId uses the compiler-named backing field of an auto-property. Renaming the
            // property changes that field name, and GetField would then return null. It is
            // nullable, so a Budget can exist without a Contract.
            var contractId = runtimeEntityType.AddProperty(
                "ContractId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetProperty("ContractId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetField("<ContractId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // Created, EndDate, StartDate and Updated all pass through DateTimeValueConverter on
            // the way to and from the database. Any change to that converter affects how all four
            // columns are read and written.
            var created = runtimeEntityType.AddProperty(
                "Created",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetProperty("Created", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetField("_created", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());
            // CreatedById is the foreign-key column behind the CreatedBy navigation that
            // CreateForeignKey2 sets up. It is indexed further down.
            var createdById = runtimeEntityType.AddProperty(
                "CreatedById",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetProperty("CreatedById", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetField("<CreatedById>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // DefaultLifeExpectancyDays is the only non-nullable column in this entity besides Id
            // and SyncStatus. Its sentinel of 0 tells EF Core that 0 is the unset value for this
            // int.
            var defaultLifeExpectancyDays = runtimeEntityType.AddProperty(
                "DefaultLifeExpectancyDays",
                typeof(int),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetProperty("DefaultLifeExpectancyDays", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetField("_defaultLifeExpectancyDays", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: 0);
            // Description is limited to 8000 characters. Name has no maxLength.
            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetProperty("Description", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetField("_description", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                maxLength: 8000);
            // DeviceId links a Budget to a Device through CreateForeignKey3 and is indexed below.
            var deviceId = runtimeEntityType.AddProperty(
                "DeviceId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetProperty("DeviceId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetField("<DeviceId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            var endDate = runtimeEntityType.AddProperty(
                "EndDate",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetProperty("EndDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetField("_endDate", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());
            // LifeExpectancyType, like CalculationType, Status and Type, is stored as a string
            // through providerPropertyType.
            var lifeExpectancyType = runtimeEntityType.AddProperty(
                "LifeExpectancyType",
                typeof(global::LordaLin.Imms.Client.BudgetAssetLifetimeType?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetProperty("LifeExpectancyType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetField("_lifeExpectancyType", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));
            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetProperty("Name", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetField("_name", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // StartDate and EndDate are independent nullable columns, and this mapping sets no
            // rule on how they relate to each other.
            var startDate = runtimeEntityType.AddProperty(
                "StartDate",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetProperty("StartDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetField("_startDate", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());
            var status = runtimeEntityType.AddProperty(
                "Status",
                typeof(global::LordaLin.Imms.Client.BudgetStatus?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetProperty("Status", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetField("_status", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));
            // SyncId and SyncStatus come from the DataEntity base type with lower-case private
            // fields, like Id. SyncId carries one of the two unique indexes.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // SyncStatus is not nullable, so every Budget row must hold a value for it.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // Sets the sentinel from the provider-side value 0, converted back to a
            // DataSyncStatus, instead of writing the enum value here directly. EF Core uses it to
            // tell an unset SyncStatus from an assigned one.
            syncStatus.SetSentinelFromProviderValue(0);
            // Type's backing field is "_type". The local variable is named type, but it holds the
            // RuntimeProperty for that column.
            var type = runtimeEntityType.AddProperty(
                "Type",
                typeof(global::LordaLin.Imms.Client.BudgetType?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetProperty("Type", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetField("_type", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));
            // Updated uses the same converter as Created. Updated and UpdatedById are plain
            // columns here, and nothing in this mapping sets them automatically.
            var updated = runtimeEntityType.AddProperty(
                "Updated",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetProperty("Updated", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetField("_updated", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());
            // UpdatedById is the foreign-key column behind the UpdatedBy navigation set up by
            // CreateForeignKey4.
            var updatedById = runtimeEntityType.AddProperty(
                "UpdatedById",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetProperty("UpdatedById", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetField("<UpdatedById>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // Uuid is capped at 36 characters and has a unique index, so two Budget rows cannot
            // share the same non-null Uuid string.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetProperty("Uuid", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetField("_uuid", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);
            // The primary key is made of Id alone. The foreign-key methods look up other entities'
            // keys the same way, by their "Id" property.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);
            // The four non-unique indexes below cover the foreign-key columns ContractId,
            // CreatedById, DeviceId and UpdatedById. This supports lookups and joins from the
            // related entities.
            var index = runtimeEntityType.AddIndex(
                new[] { contractId });
            var index0 = runtimeEntityType.AddIndex(
                new[] { createdById });
            var index1 = runtimeEntityType.AddIndex(
                new[] { deviceId });
            // This index and index4 are the only unique ones, on SyncId and Uuid. Duplicate values
            // in either column are rejected by the database when saving.
            var index2 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);
            var index3 = runtimeEntityType.AddIndex(
                new[] { updatedById });
            var index4 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);
            // At this point the entity type has its properties, key and indexes but no foreign
            // keys or navigations. Those are added only when the caller runs the CreateForeignKeyN
            // methods.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links Budget.ContractId to the principal's Id key and returns the new foreign key. The
        /// "!" operators only silence null warnings, so calling this before Create, or with a
        /// principal that has no "Id" key, passes null into AddForeignKey.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade means deleting a Contract also deletes the Budgets that point to it through
            // ContractId.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ContractId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            // The Contract navigation sits on Budget, the dependent side, as onDependent says. It
            // is read and written through the "_contract" field.
            declaringEntityType.AddNavigation("Contract",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Contract),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetProperty("Contract", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetField("_contract", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links Budget.CreatedById to a User's Id key and adds the CreatedBy navigation.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Restrict prevents deleting a User while any Budget still refers to it through
            // CreatedById. Contract deletions, by contrast, cascade.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

            // CreatedBy and UpdatedBy both point at User through separate foreign keys. This is
            // why each navigation needs its own method and property name.
            declaringEntityType.AddNavigation("CreatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetProperty("CreatedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetField("_createdBy", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links Budget.DeviceId to a Device's Id key and adds the Device navigation.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Restrict blocks deleting a Device that Budgets still reference.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

            declaringEntityType.AddNavigation("Device",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Device),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetProperty("Device", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetField("_device", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links Budget.UpdatedById to a User's Id key and adds the UpdatedBy navigation, following
        /// the same pattern as CreateForeignKey2.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey4(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Restrict means a User referenced only as the last updater of a Budget still cannot
            // be deleted while that reference stands.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UpdatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict);

            // UpdatedBy is read and written through the "_updatedBy" field, so it bypasses any
            // logic in the property setter.
            declaringEntityType.AddNavigation("UpdatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetProperty("UpdatedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Budget).GetField("_updatedBy", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Adds the relational mapping for Budget. It can run independently of the foreign-key
        /// methods, but only after Create has produced the entity type.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // The null annotations record that Budget is not mapped to a table-valued function, a
            // schema, a raw SQL query or a view.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Budget rows live in a table named "Budget". With the schema left null, the
            // database's default schema applies.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Budget");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
