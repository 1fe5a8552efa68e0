/*
 * Describes the RequestLog entity to Entity Framework Core as runtime metadata, so the model does
 * not have to be built by convention scanning at startup. Create registers the entity type with
 * its thirteen scalar properties, the primary key on Id, a unique index on SyncId and a plain
 * index on UserId. CreateForeignKey1 then links UserId to the principal type's Id key and adds the
 * User navigation. CreateAnnotations maps the type to the "RequestLog" table. CreateForeignKey1
 * must run after Create for both types, because it looks up properties and keys by name and
 * assumes they already exist.
 */
namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// The EntityFrameworkInternal attribute marks this class as internal EF Core API surface, so
    /// calling it from other application code falls outside EF's public contract.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class RequestLogEntityType
    {
        /// <summary>
        /// Adds the RequestLog entity type to the runtime model and returns it so the caller can
        /// attach foreign keys and annotations. Each property maps to a private field, and each one
        /// is read and written through that field. Properties come from two places: those declared
        /// on the DataEntity base class (Id, SyncId, SyncStatus) and those declared on RequestLog
        /// itself. An optional base entity type is passed through unchanged.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // The counts presize the type's collections and match what this class adds: thirteen
            // properties, one User navigation, one foreign key (added later in CreateForeignKey1),
            // two indexes and one key. Adding or removing a member here means updating the
            // matching count. This change-tracking strategy makes EF rely on the entity's
            // property-changing and property-changed notifications instead of snapshot comparison,
            // while still recording original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.RequestLog",
                typeof(global::LordaLin.Imms.Data.Entities.RequestLog),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 13,
                navigationCount: 1,
                foreignKeyCount: 1,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Id is declared on DataEntity with backing field "id", so reflection is done against
            // the base type with DeclaredOnly. A value equal to the sentinel 0L counts as unset,
            // and the store generates the key on insert. A nonzero Id set before saving is sent as
            // given, and changing Id after the row is saved throws.
            var Id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Body is nullable and capped at 10,485,760 characters, the same limit used for
            // Headers. Field access means EF writes _body directly when materializing, bypassing
            // the property setter and any notification logic it contains.
            var Body = runtimeEntityType.AddProperty(
                "Body",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.RequestLog).GetProperty("Body", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.RequestLog).GetField("_body", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 10485760);

            // Date is a nullable DateTime that passes through DateTimeValueConverter on every save
            // and load, so the stored form is whatever that converter produces, not the raw CLR
            // value.
            var Date = runtimeEntityType.AddProperty(
                "Date",
                typeof(global::System.DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.RequestLog).GetProperty("Date", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.RequestLog).GetField("_date", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            // FailureReason is nullable with a 2000-character limit, matching Path. It has no
            // generated value, so it holds only what the application assigns.
            var FailureReason = runtimeEntityType.AddProperty(
                "FailureReason",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.RequestLog).GetProperty("FailureReason", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.RequestLog).GetField("_failureReason", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 2000);

            // Headers shares Body's 10,485,760-character limit and is nullable.
            var Headers = runtimeEntityType.AddProperty(
                "Headers",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.RequestLog).GetProperty("Headers", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.RequestLog).GetField("_headers", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 10485760);

            // IpAddress has no maxLength, so its column size is left to the provider's default for
            // strings.
            var IpAddress = runtimeEntityType.AddProperty(
                "IpAddress",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.RequestLog).GetProperty("IpAddress", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.RequestLog).GetField("_ipAddress", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

            // Method is a nullable string with no length limit, like IpAddress and Source.
            var Method = runtimeEntityType.AddProperty(
                "Method",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.RequestLog).GetProperty("Method", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.RequestLog).GetField("_method", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

            // Path is nullable and limited to 2000 characters.
            var Path = runtimeEntityType.AddProperty(
                "Path",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.RequestLog).GetProperty("Path", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.RequestLog).GetField("_path", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 2000);

            // Source is nullable with no maximum length set here.
            var Source = runtimeEntityType.AddProperty(
                "Source",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.RequestLog).GetProperty("Source", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.RequestLog).GetField("_source", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

            // Successful is the only non-nullable bool here. Its sentinel false is the CLR
            // default, so an entity created without setting it is saved as false.
            var Successful = runtimeEntityType.AddProperty(
                "Successful",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.RequestLog).GetProperty("Successful", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.RequestLog).GetField("_successful", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: false);

            // SyncId comes from DataEntity's "syncId" field and is nullable. The unique index
            // added below is built on it.
            var SyncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

            // SyncStatus is a non-nullable DataSyncStatus enum declared on DataEntity.
            var SyncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            // The sentinel is given as the stored provider value 0 and converted back to the enum
            // through the property's mapping. The enum member stored as 0 therefore counts as
            // unset.
            SyncStatus.SetSentinelFromProviderValue(0);

            // UserId binds to the auto-implemented property's backing field, unlike the other
            // RequestLog properties, which use named underscore fields. It is nullable, which the
            // SetNull delete behavior in CreateForeignKey1 depends on.
            var UserId = runtimeEntityType.AddProperty(
                "UserId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.RequestLog).GetProperty("UserId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.RequestLog).GetField("<UserId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

            // The single-column key on Id becomes the primary key on the next line.
            // CreateForeignKey1 looks up the same shape of key on the principal type.
            var key = runtimeEntityType.AddKey(
                new[] { Id });
            runtimeEntityType.SetPrimaryKey(key);

            // Unique index over SyncId: no two RequestLog rows may share a SyncId value. How rows
            // with a null SyncId are treated by the index is decided by the database.
            var index = runtimeEntityType.AddIndex(
                new[] { SyncId },
                unique: true);

            // Non-unique index over UserId, the foreign-key column, so rows for one user can be
            // found without scanning the table.
            var index0 = runtimeEntityType.AddIndex(
                new[] { UserId });

            // The returned type still lacks its foreign key and annotations; the caller adds them
            // through the other two methods.
            return runtimeEntityType;
        }

        /// <summary>
        /// Creates the many-to-one link from RequestLog.UserId to the principal's primary key and
        /// returns it. The principal type is expected to be the User entity. Both lookups use the
        /// null-forgiving operator, so "UserId" must already exist on the dependent and a key made
        /// of exactly "Id" must exist on the principal. With SetNull, deleting a user sets UserId
        /// to null on the affected logs instead of deleting them.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UserId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);
            // Adds the dependent-side "User" navigation on RequestLog, backed by the "_user"
            // field. The bindings include non-public members, so the navigation is found even if
            // it is not public. Because eagerLoaded is false, the user is not loaded with a
            // RequestLog unless a query includes it.
            declaringEntityType.AddNavigation("User", runtimeForeignKey, onDependent: true, typeof(global::LordaLin.Imms.Data.Entities.User), propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.RequestLog).GetProperty("User", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.RequestLog).GetField("_user", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), eagerLoaded: false);

            // Returned so the caller can register the foreign key against the principal side as
            // well.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Attaches the relational mapping annotations: the type maps to a table named
        /// "RequestLog". Null values for schema, view, view schema, function and SQL query leave
        /// the provider's default schema in effect. They also mean the entity is not read from a
        /// view, table-valued function or raw SQL.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name is fixed here. Renaming the RequestLog class does not rename the
            // table unless this value changes too.
            runtimeEntityType.AddAnnotation("Relational:TableName", "RequestLog");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
