/*
 * Builds the Entity Framework Core runtime metadata for the SRAttributeDatetime entity, which
 * holds one date-time value linked to an EavAttribute row and an SR row. Create must run first: it
 * registers the seven scalar properties, the primary key on Id and four indexes. CreateForeignKey1
 * and CreateForeignKey2 then find AttributeId and SrId by name on the returned type and link them
 * to the principal types' Id keys, adding the navigations. CreateAnnotations maps the type to a
 * table. The counts passed to AddEntityType equal what these methods add: seven properties, two
 * foreign keys, two navigations on this type, four unnamed indexes and one key.
 */
namespace LordaLin.Imms.CompiledModel
{
    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class SRAttributeDatetimeEntityType
    {
        /// <summary>
        /// Each property is bound to the class that declares it: DataEntity,
        /// EavValue&lt;DateTime&gt;, EavDatetime or SRAttributeDatetime. With
        /// BindingFlags.DeclaredOnly, GetProperty and GetField return null if the member is moved
        /// to another class in the hierarchy or renamed, so such a change must be mirrored here.
        /// Field access mode makes EF Core read and write the backing fields directly, skipping any
        /// logic in the property setters.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SRAttributeDatetime",
                typeof(global::LordaLin.Imms.Data.Entities.SRAttributeDatetime),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 7,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 4,
                keyCount: 1);

            // Id is generated on insert, and 0 is its sentinel, so an entity whose Id is still 0
            // is treated as new and gets its key from the store. Changing Id after the entity has
            // been saved makes EF Core throw.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // AttributeId is nullable and is the dependent side of CreateForeignKey1, so a value
            // row can exist without an attribute.
            var attributeId = runtimeEntityType.AddProperty(
                "AttributeId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::System.DateTime>).GetProperty("AttributeId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::System.DateTime>).GetField("<AttributeId>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // SrId links to an SR row through CreateForeignKey2. Its backing field is the
            // compiler-generated one for an auto-property, so turning SrId into a property with
            // its own field needs this name changed.
            var srId = runtimeEntityType.AddProperty(
                "SrId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRAttributeDatetime).GetProperty("SrId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRAttributeDatetime).GetField("<SrId>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // SyncStatus is an enum with no nullable flag, so its column is required.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // The sentinel is given as a provider value (0), and EF Core maps it to the enum value
            // that stands for "not set" when deciding whether to use a default.
            syncStatus.SetSentinelFromProviderValue(0);

            // Uuid is limited to 36 characters and, through the index below, must be unique among
            // rows.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::System.DateTime>).GetProperty("Uuid", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::System.DateTime>).GetField("_uuid", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);

            // Value goes through DateTimeValueConverter between the DateTime field and the stored
            // form, so what the database holds is whatever that converter produces.
            var value = runtimeEntityType.AddProperty(
                "Value",
                typeof(global::System.DateTime),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavDatetime).GetProperty("Value", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavDatetime).GetField("_value", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());
            // This sentinel is written in provider terms and turned into the CLR sentinel through
            // the converter above; changing the converter can change which DateTime counts as
            // unset.
            value.SetSentinelFromProviderValue(new global::System.DateTime(1, 1, 1, 4, 57, 0, 0, global::System.DateTimeKind.Utc));

            // The single-column key on Id is the only key, so it also serves as the primary key.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Non-unique index on SrId, so lookups of all values for one SR row can use it.
            var index = runtimeEntityType.AddIndex(
                new[] { srId },
                name: null,
                unique: false);

            // Unique index on the nullable SyncId column.
            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            var index1 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            // Composite index, AttributeId first, so it helps queries filtering by attribute, or
            // by attribute and value together; it is not unique, so many rows may share an
            // attribute and a date.
            var index2 = runtimeEntityType.AddIndex(
                new[] { attributeId, value },
                unique: false);

            return runtimeEntityType;
        }

        /// <summary>
        /// Many-to-one from this type to the principal type. Deleting the principal row deletes
        /// these rows too, because of Cascade. Uses the "Id" property's key on the principal, so
        /// that key must already exist there.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                unique: false);
            // Only a dependent-side navigation, Attribute, is added; the principal gets no
            // collection back to these rows.
            var attribute = declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.EavAttribute),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::System.DateTime>).GetProperty("Attribute", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::System.DateTime>).GetField("_attribute", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same pattern as CreateForeignKey1, but through SrId, and also with an inverse
        /// collection. The principal passed in must be the runtime type for SR, because the
        /// TimeFields navigation is looked up on the SR class.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SrId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                unique: false);
            // The Sr navigation's backing field is named srValue, not a compiler-generated name,
            // so the lookup depends on that exact field name in SRAttributeDatetime.
            var sr = declaringEntityType.AddNavigation("Sr",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.SR),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRAttributeDatetime).GetProperty("Sr", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRAttributeDatetime).GetField("srValue", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // Inverse collection on SR, typed as ICollection<SRAttributeDatetime>, filled from
            // rows whose SrId matches the SR's Id.
            var timeFields = principalEntityType.AddNavigation("TimeFields",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.SRAttributeDatetime>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SR).GetProperty("TimeFields", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SR).GetField("timeFields", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Relational mapping: only the table name is set. Null function, SQL query and view
        /// annotations make the type map to the SRAttributeDatetime table rather than to a view,
        /// function or raw query. A null schema leaves the database's default schema in use.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "SRAttributeDatetime");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
