/*
 * Builds the Entity Framework Core runtime metadata for the DisposalConditionCode entity by hand,
 * so the model does not have to be discovered from attributes and conventions at startup. Create
 * registers the entity type with its fifteen scalar properties, its primary key and five indexes;
 * CreateForeignKey1 and CreateForeignKey2 then link CreatedById and UpdatedById to a User entity's
 * Id and attach the CreatedBy and UpdatedBy navigations; CreateAnnotations supplies the relational
 * table mapping. The foreign key methods look up properties that Create added, so Create must run
 * first on the same entity type, and the User entity type must already have its key on Id.
 */
#pragma warning disable 219, 612, 618
#nullable enable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// The Entity Framework Core internal-API marker shows this type belongs to the framework's
    /// model-building surface and is not meant to be called from ordinary application code.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class DisposalConditionCodeEntityType
    {
        /// <summary>
        /// Returns the new entity type so later steps can add foreign keys and annotations to it;
        /// baseEntityType stays null unless the entity is registered as part of an inheritance
        /// hierarchy.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // The counts passed here must match what the method adds below: 15 properties, 1 key
            // and 5 unnamed indexes, plus the 2 foreign keys and 2 navigations added by the
            // foreign key methods. The notification-based tracking strategy means EF relies on the
            // entity raising property-changing and property-changed events instead of comparing
            // snapshots, while still keeping original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DisposalConditionCode",
                typeof(global::LordaLin.Imms.Data.Entities.DisposalConditionCode),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 15,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 5,
                keyCount: 1);

            // Id, SyncId and SyncStatus are looked up on DataEntity rather than on
            // DisposalConditionCode because DeclaredOnly only finds members on the type that
            // declares them. With OnAdd and a sentinel of 0L, an entity whose Id is still 0 is
            // treated as new and gets its key from the store on insert; the Throw after-save
            // behavior makes any change to Id after saving fail.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // The sentinel of 0 tells EF that a Color of 0 counts as the unset CLR default. Like
            // every property here, Field access makes EF read and write the private backing field
            // directly, so logic in the property setter does not run when EF materializes or
            // updates the entity.
            var Color = runtimeEntityType.AddProperty(
                "Color",
                typeof(int),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DisposalConditionCode).GetProperty("Color", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DisposalConditionCode).GetField("_color", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: 0);

            // The nullable Compliance enum is stored in the database as a string, because
            // providerPropertyType is string. That means the stored text depends on the enum
            // member names, and renaming a member changes which rows match on read.
            var Compliance = runtimeEntityType.AddProperty(
                "Compliance",
                typeof(global::LordaLin.Imms.Client.AssetConditionCompliance?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DisposalConditionCode).GetProperty("Compliance", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DisposalConditionCode).GetField("_compliance", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                providerPropertyType: typeof(string));

            // Created is a nullable DateTime that passes through the project's
            // DateTimeValueConverter on the way to and from the database; Updated and LastModified
            // use the same converter, so all three are stored the same way.
            var Created = runtimeEntityType.AddProperty(
                "Created",
                typeof(global::System.DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DisposalConditionCode).GetProperty("Created", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DisposalConditionCode).GetField("_created", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            // The field name is the C# auto-property backing field, so CreatedById has no
            // hand-written field. It is nullable so the SetNull delete rule in CreateForeignKey1
            // can clear it when the referenced user is removed.
            var CreatedById = runtimeEntityType.AddProperty(
                "CreatedById",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DisposalConditionCode).GetProperty("CreatedById", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DisposalConditionCode).GetField("<CreatedById>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

            // Description is capped at 4096 characters, which relational providers use when sizing
            // the column. Name and Title have no maxLength, so their column size is left to the
            // provider's default for strings.
            var Description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DisposalConditionCode).GetProperty("Description", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DisposalConditionCode).GetField("_description", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 4096,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

            // Disabled uses false as its sentinel, so a freshly constructed entity with Disabled
            // left at false counts as not explicitly set.
            var Disabled = runtimeEntityType.AddProperty(
                "Disabled",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DisposalConditionCode).GetProperty("Disabled", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DisposalConditionCode).GetField("_disabled", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: false);

            // LastModified is converted with the same DateTimeValueConverter as Created and
            // Updated.
            var LastModified = runtimeEntityType.AddProperty(
                "LastModified",
                typeof(global::System.DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DisposalConditionCode).GetProperty("LastModified", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DisposalConditionCode).GetField("_lastModified", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            // Name has no index of its own; it is indexed only together with Compliance in the
            // unique index added near the end of Create.
            var Name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DisposalConditionCode).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DisposalConditionCode).GetField("_name", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

            // Precedence is a nullable int, so rows may leave it empty.
            var Precedence = runtimeEntityType.AddProperty(
                "Precedence",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DisposalConditionCode).GetProperty("Precedence", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DisposalConditionCode).GetField("_precedence", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

            // SyncId comes from the DataEntity base class and is covered by a unique index below.
            // Two entities that carry the same non-null SyncId therefore conflict when saved.
            var SyncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // SyncStatus, also from DataEntity, is registered without an explicit sentinel in this
            // call; its sentinel is set on the next statement.
            var SyncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // The sentinel is given as the database-side value 0 and is turned into the matching
            // SyncStatus value through the property's value conversion. It therefore does not
            // depend on which CLR enum member happens to be the default.
            SyncStatus.SetSentinelFromProviderValue(0);

            // Title gets its own non-unique index below, which lets lookups by title use the index
            // without requiring titles to be distinct.
            var Title = runtimeEntityType.AddProperty(
                "Title",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DisposalConditionCode).GetProperty("Title", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DisposalConditionCode).GetField("_title", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

            // Updated uses the same DateTimeValueConverter as Created and LastModified.
            var Updated = runtimeEntityType.AddProperty(
                "Updated",
                typeof(global::System.DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DisposalConditionCode).GetProperty("Updated", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DisposalConditionCode).GetField("_updated", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            // UpdatedById mirrors CreatedById. It is an auto-property backing field and is
            // nullable, so the SetNull delete rule in CreateForeignKey2 can clear it.
            var UpdatedById = runtimeEntityType.AddProperty(
                "UpdatedById",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DisposalConditionCode).GetProperty("UpdatedById", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DisposalConditionCode).GetField("<UpdatedById>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

            // The primary key consists of Id alone. The foreign key methods in other entity types
            // locate keys by passing the same property set to FindKey.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // The key must first be added and then promoted to primary; adding it alone would
            // create only an alternate key.
            runtimeEntityType.SetPrimaryKey(key);

            // CreatedById and UpdatedById each get a plain index so that joins to users and the
            // SetNull updates on user deletion can use them.
            var index = runtimeEntityType.AddIndex(
                new[] { CreatedById });

            // Because this index is unique, saving two DisposalConditionCode rows with the same
            // SyncId fails at the database.
            var index0 = runtimeEntityType.AddIndex(
                new[] { SyncId },
                unique: true);

            // This index on Title is non-unique, so it only speeds up lookups by title.
            var index1 = runtimeEntityType.AddIndex(
                new[] { Title });

            // This index on UpdatedById matches the one on CreatedById.
            var index2 = runtimeEntityType.AddIndex(
                new[] { UpdatedById });

            // This composite unique index forbids repeating the pair, not either value alone. For
            // example, Name "A" with two different Compliance values is allowed, while two rows
            // both holding Name "A" and the same Compliance value conflict.
            var index3 = runtimeEntityType.AddIndex(
                new[] { Name, Compliance },
                unique: true);

            // At this point the entity type has no relationships or table mapping yet; those are
            // added by the foreign key methods and CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Declaring type is expected to be the DisposalConditionCode entity type already built by
        /// Create, and principal type the User entity type. The ! operators assume both property
        /// lookups and the key lookup succeed.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // CreatedById references User.Id. With SetNull, deleting a user sets CreatedById to
            // null on the codes that pointed at it rather than deleting those codes, which only
            // works because CreatedById is nullable.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);

            // onDependent true places the CreatedBy navigation on this dependent side. No inverse
            // navigation is added on User here, so a user's created codes are reachable only by
            // querying this entity.
            var createdBy = declaringEntityType.AddNavigation("CreatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DisposalConditionCode).GetProperty("CreatedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DisposalConditionCode).GetField("_createdBy", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            // The foreign key is returned so the caller can keep a reference to the relationship
            // it just added.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Same contract as CreateForeignKey1, but for the UpdatedById column and the UpdatedBy
        /// navigation.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Deleting the referenced user sets UpdatedById to null, the same as CreatedById. The
            // two foreign keys are independent, so a code can point at different users for
            // creation and update.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UpdatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);

            // UpdatedBy is accessed through its _updatedBy field, as CreatedBy is through
            // _createdBy, so navigation fix-up by EF bypasses the public property setter.
            var updatedBy = declaringEntityType.AddNavigation("UpdatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DisposalConditionCode).GetProperty("UpdatedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DisposalConditionCode).GetField("_updatedBy", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            // The foreign key is returned so the caller can keep a reference to this relationship
            // as well.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Adds the relational mapping for the entity type built by Create. Only TableName carries
        /// a value; the other annotations are set explicitly to null.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // A null function name means the entity is not mapped to a database function.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema lets the table use the provider's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            // A null SqlQuery means rows are read from the table rather than from a custom SQL
            // query.
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Rows are stored in a table named DisposalConditionCode, in the singular form of the
            // entity name.
            runtimeEntityType.AddAnnotation("Relational:TableName", "DisposalConditionCode");
            // A null view name means the entity is not mapped to a view for queries.
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            // With no view mapped, the view schema annotation is also left null.
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
