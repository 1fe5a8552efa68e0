/*
 * Builds the Entity Framework Core runtime metadata for the DeviceType entity so the model can be
 * used without building it from configuration at startup. Create registers the entity with its 19
 * scalar properties, an Id primary key and seven indexes, each bound to a private backing field.
 * The four CreateForeignKey methods then link the nullable CreatedById, CurrentTemplateId,
 * MachineId and UpdatedById columns to the Id key of their principal types with set-null deletes
 * and attach navigations. Create must already have run for DeviceType and for each principal type
 * before its foreign key method, because those methods look properties and keys up by name.
 * CreateAnnotations maps the entity to the DeviceType table.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Entity Framework marks its own internal API with this attribute, so the class is tied to the
    /// EF Core internals it calls and may need regenerating when the package changes.
    /// </summary>
    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class DeviceTypeEntityType
    {
        /// <summary>
        /// Returns the new entity type so the caller can pass it to the foreign key and annotation
        /// methods; baseEntityType stays null unless the entity sits in an inheritance hierarchy.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // This strategy needs DeviceType to raise both property-changing and property-changed
            // notifications, because EF tracks changes from those events while still keeping
            // original values. The counts state how many members the type will hold; the 19
            // properties and seven indexes added below match propertyCount and unnamedIndexCount,
            // so change them together.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DeviceType",
                typeof(global::LordaLin.Imms.Data.Entities.DeviceType),
                baseEntityType,
                changeTrackingStrategy: Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 19,
                navigationCount: 13,
                foreignKeyCount: 4,
                unnamedIndexCount: 7,
                keyCount: 1);

            // Id is looked up on DataEntity because DeclaredOnly stops reflection from searching
            // base classes, so the type passed must be the one that declares the member. The
            // database generates the value on insert, with 0 as the unset value: a new entity
            // whose Id is 0 gets a generated key. Once saved, any change to Id throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Field access mode makes EF read and write the _allowedConnectionsByPort field
            // directly, so the property setter and any notification code in it are skipped when
            // entities are loaded. A sentinel of false means false is the value EF treats as not
            // set.
            var allowedConnectionsByPort = runtimeEntityType.AddProperty(
                "AllowedConnectionsByPort",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceType).GetProperty("AllowedConnectionsByPort", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceType).GetField("_allowedConnectionsByPort", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: false);

            // Each date property gets its own DateTimeValueConverter instance, which converts
            // values between the CLR DateTime and the stored form.
            var created = runtimeEntityType.AddProperty(
                "Created",
                typeof(global::System.Nullable<global::System.DateTime>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetProperty("Created", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetField("_created", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            // The backing field name is the one C# gives an auto-property; if CreatedById becomes
            // a property with an explicit field, this GetField call finds nothing and the string
            // must change to match.
            var createdById = runtimeEntityType.AddProperty(
                "CreatedById",
                typeof(global::System.Nullable<long>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetProperty("CreatedById", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetField("<CreatedById>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // Nullable, so a device type may have no current template; CreateForeignKey2 uses it
            // as the foreign key to AssemblyTemplate.
            var currentTemplateId = runtimeEntityType.AddProperty(
                "CurrentTemplateId",
                typeof(global::System.Nullable<long>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceType).GetProperty("CurrentTemplateId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceType).GetField("<CurrentTemplateId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // Description holds at most 8000 characters in the store.
            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetProperty("Description", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetField("_description", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                maxLength: 8000);

            // The enum is nullable on the CLR side, and providerPropertyType tells EF that the
            // database column is a string, not the enum's numeric value.
            var deviceClass = runtimeEntityType.AddProperty(
                "DeviceClass",
                typeof(global::System.Nullable<global::LordaLin.Imms.Client.DeviceClass>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceType).GetProperty("DeviceClass", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceType).GetField("_deviceClass", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            // Disabled, like the other bool flags here, has no value generation and uses false as
            // its unset value.
            var disabled = runtimeEntityType.AddProperty(
                "Disabled",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetProperty("Disabled", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetField("_disabled", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: false);

            var includeWorkProgressReport = runtimeEntityType.AddProperty(
                "IncludeWorkProgressReport",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceType).GetProperty("IncludeWorkProgressReport", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceType).GetField("_includeWorkProgressReport", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: false);

            // Reads and writes go through the _lastModified field, converted the same way as
            // Created and Updated.
            var lastModified = runtimeEntityType.AddProperty(
                "LastModified",
                typeof(global::System.Nullable<global::System.DateTime>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetProperty("LastModified", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetField("_lastModified", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            // MachineId is the foreign key that CreateForeignKey3 links to DeviceStateMachine;
            // null means no machine is assigned.
            var machineId = runtimeEntityType.AddProperty(
                "MachineId",
                typeof(global::System.Nullable<long>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceType).GetProperty("MachineId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceType).GetField("<MachineId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // Name is nullable and has no length limit here, yet the unique index on it below
            // means no two device types may share a name.
            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetField("_name", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            var portsRequired = runtimeEntityType.AddProperty(
                "PortsRequired",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceType).GetProperty("PortsRequired", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceType).GetField("_portsRequired", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: false);

            var supportsAssets = runtimeEntityType.AddProperty(
                "SupportsAssets",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceType).GetProperty("SupportsAssets", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceType).GetField("_supportsAssets", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: false);

            // SyncId comes from DataEntity through its syncId field and has its own unique index,
            // so each non-null value may appear on one device type only.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(global::System.Nullable<long>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // SyncStatus is a non-nullable enum with no sentinel argument; its unset value is set
            // in the next call.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // The sentinel is given as the provider value 0, so the DataSyncStatus member whose
            // stored value is 0 counts as not set.
            syncStatus.SetSentinelFromProviderValue(0);

            // Updated is stored through the _updated field with its own converter instance.
            var updated = runtimeEntityType.AddProperty(
                "Updated",
                typeof(global::System.Nullable<global::System.DateTime>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetProperty("Updated", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetField("_updated", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            // UpdatedById is the nullable foreign key that CreateForeignKey4 links to User.
            var updatedById = runtimeEntityType.AddProperty(
                "UpdatedById",
                typeof(global::System.Nullable<long>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetProperty("UpdatedById", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetField("<UpdatedById>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // Uuid holds at most 36 characters, which is the length of a UUID in its hyphenated
            // text form, and is unique through the index below.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetProperty("Uuid", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetField("_uuid", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);

            // The key object is created first and then promoted; the foreign key methods of other
            // types locate it by looking up the Id property.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // With this call, Id becomes the key that the identity map and every relationship
            // pointing at DeviceType use.
            runtimeEntityType.SetPrimaryKey(key);

            // Each foreign key column gets a non-unique index, so lookups and set-null updates by
            // principal do not scan the table; many device types may share one creator.
            var index = runtimeEntityType.AddIndex(
                new[] { createdById });

            var index0 = runtimeEntityType.AddIndex(
                new[] { currentTemplateId });

            var index1 = runtimeEntityType.AddIndex(
                new[] { machineId });

            // Unique on Name: a second DeviceType with the same name is rejected by the database.
            var index2 = runtimeEntityType.AddIndex(
                new[] { name },
                unique: true);

            // Unique on SyncId, matching the one-to-one use of that value per row.
            var index3 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            var index4 = runtimeEntityType.AddIndex(
                new[] { updatedById });

            // Unique on Uuid; together with Name and SyncId this makes three unique indexes out of
            // seven.
            var index5 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            // The returned entity type still lacks foreign keys and table annotations; the methods
            // below add them.
            return runtimeEntityType;
        }

        /// <summary>
        /// The declaring type is DeviceType and the principal is User, the type of the CreatedBy
        /// navigation.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // FindProperty and FindKey return null when the name is not found, and the ! operators
            // only silence the compiler, so both entity types must already be built by their
            // Create methods. SetNull with required: false matches the nullable CreatedById:
            // deleting a user clears the reference instead of deleting the device type. unique:
            // false lets one user create many device types.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull,
                unique: false,
                required: false);

            // onDependent: true places CreatedBy on DeviceType, backed by the _createdBy field on
            // EntityType; no inverse navigation is added on User here.
            var createdBy = declaringEntityType.AddNavigation("CreatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetProperty("CreatedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetField("_createdBy", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// CurrentTemplate follows the same pattern with AssemblyTemplate as the principal type.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Deleting the referenced template sets CurrentTemplateId to null; several device
            // types may point to the same template.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CurrentTemplateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull,
                unique: false,
                required: false);

            // CurrentTemplate is read and written through _currentTemplate on DeviceType, not
            // through its property.
            var currentTemplate = declaringEntityType.AddNavigation("CurrentTemplate",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.AssemblyTemplate),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceType).GetProperty("CurrentTemplate", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceType).GetField("_currentTemplate", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Unlike the other relationships, this one adds navigations on both sides, so
        /// DeviceStateMachine also sees its device types.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey3(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Deleting a DeviceStateMachine sets MachineId to null on its device types; required:
            // false matches the nullable column.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("MachineId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull,
                unique: false,
                required: false);

            // Machine is the dependent-side reference, held in the _machine field.
            var machine = declaringEntityType.AddNavigation("Machine",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.DeviceStateMachine),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceType).GetProperty("Machine", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceType).GetField("_machine", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            // Types is the principal-side collection on DeviceStateMachine, stored in its types
            // field; EF fixes up both Machine and Types from the same foreign key, so they stay in
            // step for tracked entities.
            var types = principalEntityType.AddNavigation("Types",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.DeviceType>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceStateMachine).GetProperty("Types", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceStateMachine).GetField("types", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            // The created foreign key is returned so the caller can keep it or attach more
            // metadata.
            return runtimeForeignKey;
        }

        /// <summary>
        /// UpdatedBy mirrors CreatedBy: both point to User through separate foreign keys and set
        /// null when the user is deleted.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey4(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UpdatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull,
                unique: false,
                required: false);

            // UpdatedBy is backed by _updatedBy on EntityType and, like CreatedBy, has no inverse
            // on User.
            var updatedBy = declaringEntityType.AddNavigation("UpdatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetProperty("UpdatedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityType).GetField("_updatedBy", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Called after Create to add relational mapping data that the properties and keys do not
        /// carry.
        /// </summary>
        public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // A null function, SQL query and view name mean the entity is mapped only to a table.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name equals the entity name; with Schema null the provider's default
            // schema applies.
            runtimeEntityType.AddAnnotation("Relational:TableName", "DeviceType");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
