/*
 * Builds the Entity Framework Core runtime metadata for the AssetModelAttributeDouble entity: its
 * seven scalar properties, primary key, indexes, two foreign keys with their navigations, and its
 * table mapping. Create must run first, because CreateForeignKey1 and CreateForeignKey2 look up
 * the AssetModelId, AttributeId and Id properties by name with a null-forgiving operator. Each
 * foreign key method also needs its principal entity type already built with a key on Id.
 * CreateAnnotations only touches the entity type that Create returns, so it can run any time after
 * Create.
 */
namespace LordaLin.Imms.CompiledModel
{
    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class AssetModelAttributeDoubleEntityType
    {
        /// <summary>
        /// Registers the entity type in the model and attaches every property, the key and the
        /// indexes. It returns the type so the caller can pass it on to the foreign key and
        /// annotation methods.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssetModelAttributeDouble",
                typeof(LordaLin.Imms.Data.Entities.AssetModelAttributeDouble),
                baseEntityType,
                changeTrackingStrategy: Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 7,
                keyCount: 1,
                foreignKeyCount: 2,
                unnamedIndexCount: 4,
                navigationCount: 2,
                skipNavigationCount: 0);

            // Id is declared on DataEntity, not on the entity class itself. With DeclaredOnly, the
            // reflection lookups must target the type that declares the member, or they come back
            // null.
            var eavIdProperty = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);
            // The AssetModelId property is held in aVolueEntityType. It is nullable, and
            // CreateForeignKey1 uses it as the foreign key to AssetModel.
            var aVolueEntityType = runtimeEntityType.AddProperty(
                "AssetModelId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetModelAttributeDouble).GetProperty("AssetModelId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetModelAttributeDouble).GetField("<AssetModelId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // The AttributeId property is held in attributeType. It comes from the generic base
            // EavValue<double> and later backs the foreign key to EavAttribute.
            var attributeType = runtimeEntityType.AddProperty(
                "AttributeId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.EavValue<double>).GetProperty("AttributeId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.EavValue<double>).GetField("<AttributeId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // The nullable SyncId property is held in eavDataEntityType. It receives a unique
            // index below.
            var eavDataEntityType = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // The sentinel for SyncStatus is made from the provider value 0 converted to the enum,
            // so the enum member stored as 0 counts as "not set".
            runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field).SetSentinelFromProviderValue(0);
            // Uuid is capped at 36 characters and carries its own unique index.
            var eavUuidProperty = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.EavValue<double>).GetProperty("Uuid", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.EavValue<double>).GetField("_uuid", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);
            // Value is declared on EavDouble. Its sentinel 0d means a stored 0.0 is treated the
            // same way as an unset value.
            var volueProperty = runtimeEntityType.AddProperty(
                "Value",
                typeof(double),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.EavDouble).GetProperty("Value", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.EavDouble).GetField("_value", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: 0d);

            // The primary key is the single Id property. Both foreign keys on principal types are
            // expected to point at a key of this same shape.
            var key = runtimeEntityType.AddKey(
                new[] { eavIdProperty });
            runtimeEntityType.SetPrimaryKey(key);

            // This non-unique index on AssetModelId supports loading all rows for one asset model,
            // such as the DoubleFields collection.
            var index = runtimeEntityType.AddIndex(
                new[] { aVolueEntityType });

            // This unique index makes two rows with the same non-null SyncId conflict at save
            // time.
            var index0 = runtimeEntityType.AddIndex(
                new[] { eavDataEntityType },
                unique: true);

            var index1 = runtimeEntityType.AddIndex(
                new[] { eavUuidProperty },
                unique: true);

            // This composite index lists AttributeId before Value, so it fits lookups that filter
            // by attribute first and then by value.
            var index2 = runtimeEntityType.AddIndex(
                new[] { attributeType, volueProperty });

            return runtimeEntityType;
        }

        /// <summary>
        /// Links the AssetModelId column to the Id key of the principal type passed in, which is
        /// AssetModel. It adds navigations on both ends.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // FindKey returns null when the principal has no key on Id; the null-forgiving
            // operator then lets AddForeignKey fail. Cascade deletes an asset model's rows
            // together with the asset model.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssetModelId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            // AssetModel is the reference from each row back to its owner. It lives on the
            // dependent side, so onDependent is true.
            declaringEntityType.AddNavigation("AssetModel", runtimeForeignKey, onDependent: true, typeof(LordaLin.Imms.Data.Entities.AssetModel),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetModelAttributeDouble).GetProperty("AssetModel", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetModelAttributeDouble).GetField("<AssetModel>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            // DoubleFields is the inverse collection on AssetModel. It is what lets EF fill an
            // asset model's rows from this same foreign key.
            principalEntityType.AddNavigation("DoubleFields", runtimeForeignKey, onDependent: false, typeof(System.Collections.Generic.ICollection<LordaLin.Imms.Data.Entities.AssetModelAttributeDouble>),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetModel).GetProperty("DoubleFields", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetModel).GetField("<DoubleFields>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links AttributeId to the Id key of the principal type, which is EavAttribute. Deleting
        /// an attribute cascades to its rows.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            // Only the dependent side gets a navigation here, backed by the _attribute field on
            // EavValue<double>. EavAttribute gets no collection of these rows.
            declaringEntityType.AddNavigation("Attribute", runtimeForeignKey, onDependent: true, typeof(LordaLin.Imms.Data.Entities.EavAttribute),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.EavValue<double>).GetProperty("Attribute", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.EavValue<double>).GetField("_attribute", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the entity to the table AssetModelAttributeDouble. The null function, SQL query and
        /// view annotations mean it is read from that table only.
        /// </summary>
        public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the database's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssetModelAttributeDouble");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
