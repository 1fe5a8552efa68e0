/*
 * Builds the runtime Entity Framework Core metadata for DesignConnectorProfile, for use in place
 * of building the model by convention at startup. Create registers the entity type with eleven
 * scalar properties, a primary key on Id and four indexes. CreateForeignKey1 and CreateForeignKey2
 * then tie CreatedById and UpdatedById to a principal type's Id key, with navigations typed as
 * User. CreateAnnotations maps the entity to its table. Create must run before the foreign key
 * methods, because they look up the properties it added by name.
 */
using System;
using System.Reflection;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// The attribute marks this class as Entity Framework Core internal surface rather than API
    /// meant for application code.
    /// </summary>
    [EntityFrameworkInternal]
    public class DesignConnectorProfileEntityType
    {
        /// <summary>
        /// Pass a null baseEntityType when the entity is a hierarchy root. The counts handed to
        /// AddEntityType line up with what follows: 11 AddProperty calls, 2 foreign keys from the
        /// two CreateForeignKey methods, 4 AddIndex calls and 1 AddKey call.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // With this strategy the entity is expected to raise property changing and changed
            // notifications, and EF still keeps a snapshot of original values for detecting
            // changes.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DesignConnectorProfile",
                typeof(DesignConnectorProfile),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 11,
                navigationCount: 4,
                foreignKeyCount: 2,
                unnamedIndexCount: 4,
                keyCount: 1);

            // Id is read from the DataEntity base class, because DeclaredOnly makes reflection
            // search only that exact type. Field access means EF reads and writes the "id" field
            // directly and skips the property setter. Because of sentinel 0L and OnAdd, a new
            // entity whose Id is still 0 counts as unset, so the store generates the key on
            // insert. Throw makes SaveChanges fail if Id is changed after the row has been saved.
            var Id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Created values pass through DateTimeValueConverter on the way to and from the store.
            // Updated uses the same converter, so the two columns stay consistent.
            var Created = runtimeEntityType.AddProperty(
                "Created",
                typeof(DateTime?),
                propertyInfo: typeof(DesignConnectorProfile).GetProperty("Created", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DesignConnectorProfile).GetField("_created", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                valueConverter: new DateTimeValueConverter());

            // Reflection finds the C# compiler's backing-field name for an auto-property here. If
            // CreatedById is rewritten with an explicit field, GetField returns null for this
            // name.
            var CreatedById = runtimeEntityType.AddProperty(
                "CreatedById",
                typeof(long?),
                propertyInfo: typeof(DesignConnectorProfile).GetProperty("CreatedById", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DesignConnectorProfile).GetField("<CreatedById>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never);

            // Description is capped at 8000 characters, and Uuid further down at 36.
            var Description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(DesignConnectorProfile).GetProperty("Description", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DesignConnectorProfile).GetField("_description", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                maxLength: 8000);

            // Disabled is a non-nullable bool with sentinel false, so EF treats false as its
            // default unset value.
            var Disabled = runtimeEntityType.AddProperty(
                "Disabled",
                typeof(bool),
                propertyInfo: typeof(DesignConnectorProfile).GetProperty("Disabled", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DesignConnectorProfile).GetField("_disabled", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);

            var Name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(DesignConnectorProfile).GetProperty("Name", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DesignConnectorProfile).GetField("_name", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never);

            // SyncId is nullable and inherited from DataEntity. It carries the unique index built
            // below, so no two rows may share a non-null SyncId.
            var SyncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never);

            // SyncStatus maps the DataSyncStatus enum and is also declared on DataEntity.
            var SyncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel is given as provider value 0 and converted back to the model type. The
            // DataSyncStatus value whose stored form is 0 therefore counts as unset.
            SyncStatus.SetSentinelFromProviderValue(0);
            var Updated = runtimeEntityType.AddProperty(
                "Updated",
                typeof(DateTime?),
                propertyInfo: typeof(DesignConnectorProfile).GetProperty("Updated", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DesignConnectorProfile).GetField("_updated", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                valueConverter: new DateTimeValueConverter());

            var UpdatedById = runtimeEntityType.AddProperty(
                "UpdatedById",
                typeof(long?),
                propertyInfo: typeof(DesignConnectorProfile).GetProperty("UpdatedById", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DesignConnectorProfile).GetField("<UpdatedById>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never);

            // Uuid is nullable, limited to 36 characters, and unique through index2.
            var Uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(DesignConnectorProfile).GetProperty("Uuid", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DesignConnectorProfile).GetField("_uuid", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                maxLength: 36);

            // The single primary key consists of Id alone. The FindKey lookups in the foreign key
            // methods match a key on Id in this same way.
            var key = runtimeEntityType.AddKey(
                new[] { Id });
            runtimeEntityType.SetPrimaryKey(key);

            // The CreatedById and UpdatedById indexes are non-unique, so many profiles can point
            // to the same user. The SyncId and Uuid indexes are unique.
            var index = runtimeEntityType.AddIndex(
                new[] { CreatedById });

            var index0 = runtimeEntityType.AddIndex(
                new[] { SyncId },
                unique: true);

            var index1 = runtimeEntityType.AddIndex(
                new[] { UpdatedById });

            var index2 = runtimeEntityType.AddIndex(
                new[] { Uuid },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Call this only after Create has built both entity types, because it finds CreatedById on
        /// the declaring type and the Id key on the principal by name. SetNull clears CreatedById
        /// when the referenced principal row is deleted, which works because that property is
        /// nullable. The CreatedBy navigation sits on this dependent side, is typed User and is
        /// reached through the _createdBy field.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            var createdBy = declaringEntityType.AddNavigation("CreatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(DesignConnectorProfile).GetProperty("CreatedBy", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DesignConnectorProfile).GetField("_createdBy", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// This mirrors CreateForeignKey1 for UpdatedById, using the UpdatedBy navigation and the
        /// _updatedBy field. It also uses SetNull, so deleting the principal leaves profiles in
        /// place with UpdatedById cleared.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UpdatedById") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            var updatedBy = declaringEntityType.AddNavigation("UpdatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(DesignConnectorProfile).GetProperty("UpdatedBy", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DesignConnectorProfile).GetField("_updatedBy", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// The entity is mapped only to the table "DesignConnectorProfile". The schema, view,
        /// function and SQL query annotations are null, so no view, function or raw query mapping
        /// applies and the provider's default schema is used.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "DesignConnectorProfile");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
