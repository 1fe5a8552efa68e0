/*
 * Builds the Entity Framework Core runtime metadata for the WorkForm entity. Create registers the
 * entity type, its twelve scalar properties, the Id primary key and five indexes. The three
 * CreateForeignKey methods then link CreatedById, CurrentId and UpdatedById to a principal's Id
 * and add navigations for them. CreateAnnotations maps the entity to the WorkForm table. The
 * foreign-key methods find properties by name on the entity type that Create returns, so Create
 * must run first, and each principal passed in must already have a key on its Id. Every member is
 * reached through a named backing field rather than through property accessors.
 */
#pragma warning disable 219, 612, 618
#nullable disable annotations

namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class WorkFormEntityType
    {
        /// <summary>
        /// Adds WorkForm to the given model, optionally under baseEntityType, and returns the new
        /// entity type. Properties are added before the key and indexes because those are built
        /// from the property objects held in the locals. The returned instance is the one later
        /// passed to the CreateForeignKey methods and to CreateAnnotations.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The counts reserve room for the members that get registered: twelve properties,
            // three foreign keys, five unnamed indexes and one key. This change-tracking strategy
            // makes EF rely on INotifyPropertyChanging and INotifyPropertyChanged events from
            // WorkForm instead of comparing snapshots, while still keeping original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.WorkForm",
                typeof(global::LordaLin.Imms.Data.Entities.WorkForm),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 12,
                navigationCount: 8,
                foreignKeyCount: 3,
                unnamedIndexCount: 5,
                keyCount: 1);

            // Id and its field are looked up on DataEntity, the type that declares them. With
            // DeclaredOnly, searching WorkForm for "Id" would find nothing. With Field access, EF
            // reads and writes the field named id directly and never calls the property's getter
            // or setter.
            var Id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Created is stored through DateTimeValueConverter, so what the database holds is
            // whatever that converter produces, not the raw DateTime. The backing field is cre,
            // and the model allows it to be null.
            var Created = runtimeEntityType.AddProperty(
                "Created",
                typeof(global::System.Nullable<global::System.DateTime>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkForm).GetProperty("Created", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkForm).GetField("cre", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            // CreatedById is an auto-property, so its backing field is found by the auto-property
            // field name. Renaming the property changes that name and the lookup.
            var CreatedById = runtimeEntityType.AddProperty(
                "CreatedById",
                typeof(global::System.Nullable<long>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkForm).GetProperty("CreatedById", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkForm).GetField("<CreatedById>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // CurrentId is the dependent side of the unique relationship that CreateForeignKey2
            // sets up, and index0 backs it.
            var CurrentId = runtimeEntityType.AddProperty(
                "CurrentId",
                typeof(global::System.Nullable<long>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkForm).GetProperty("CurrentId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkForm).GetField("<CurrentId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // The model caps Description at 16384 characters. Providers that honour max length
            // size the column from this value.
            var Description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkForm).GetProperty("Description", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkForm).GetField("desc", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                maxLength: 16384);

            // The sentinel false matches the default of bool. A form that was never disabled
            // carries no value that differs from an unset one.
            var Disabled = runtimeEntityType.AddProperty(
                "Disabled",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkForm).GetProperty("Disabled", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkForm).GetField("dis", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: false);

            // LastModified uses the same converter as Created and Updated, so all three timestamps
            // share one stored representation.
            var LastModified = runtimeEntityType.AddProperty(
                "LastModified",
                typeof(global::System.Nullable<global::System.DateTime>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkForm).GetProperty("LastModified", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkForm).GetField("mod", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            // Name is nullable and gets a non-unique index (index1), so several forms may share a
            // name.
            var Name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkForm).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkForm).GetField("nm", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // SyncId also comes from DataEntity. The unique index2 on it means two WorkForm rows
            // cannot hold the same non-null SyncId.
            var SyncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(global::System.Nullable<long>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // The result of this call isn't kept in a local because no key or index refers to
            // SyncStatus. Its sentinel is found by converting the provider value 0 back into a
            // DataSyncStatus value.
            runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field).SetSentinelFromProviderValue(0);

            // Updated uses the field upd and the shared DateTimeValueConverter.
            var Updated = runtimeEntityType.AddProperty(
                "Updated",
                typeof(global::System.Nullable<global::System.DateTime>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkForm).GetProperty("Updated", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkForm).GetField("upd", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            // UpdatedById is the foreign-key column for CreateForeignKey3 and is indexed by
            // index3.
            var UpdatedById = runtimeEntityType.AddProperty(
                "UpdatedById",
                typeof(global::System.Nullable<long>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkForm).GetProperty("UpdatedById", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkForm).GetField("<UpdatedById>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // The single-column key on Id is the one each foreign key pointing at WorkForm would
            // resolve by FindKey on Id.
            var key = runtimeEntityType.AddKey(
                new[] { Id });
            runtimeEntityType.SetPrimaryKey(key);

            // These are plain lookup indexes on the audit user columns. CreatedById here and
            // UpdatedById in index3 may repeat across rows.
            var index = runtimeEntityType.AddIndex(
                new[] { CreatedById });

            // The unique index on CurrentId matches the unique: true foreign key in
            // CreateForeignKey2: each revision can be current for at most one form.
            var index0 = runtimeEntityType.AddIndex(
                new[] { CurrentId },
                unique: true);

            var index1 = runtimeEntityType.AddIndex(
                new[] { Name });

            var index2 = runtimeEntityType.AddIndex(
                new[] { SyncId },
                unique: true);

            var index3 = runtimeEntityType.AddIndex(
                new[] { UpdatedById });

            // The caller keeps this instance and later passes it as declaringEntityType and to
            // CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links CreatedById to the principal's Id key and adds the CreatedBy navigation.
        /// principalEntityType must already have an Id property with a key on it, since FindKey
        /// looks it up by that property.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // With SetNull, deleting the principal row sets CreatedById to null on the forms that
            // point at it rather than deleting them. unique: false lets one principal be creator
            // of many forms.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull,
                unique: false);

            // The navigation sits on the dependent WorkForm and is typed as User. It is reached
            // through the field crb. No inverse navigation is added on the principal here.
            var createdBy = declaringEntityType.AddNavigation("CreatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkForm).GetProperty("CreatedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkForm).GetField("crb", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // Returns the foreign key so the caller can attach it to other metadata if needed.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links CurrentId to the principal's Id as a one-to-one relationship and adds the Current
        /// navigation typed as WorkFormRevision.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // unique: true makes this a one-to-one relationship. Deleting the referenced revision
            // sets CurrentId to null, leaving the form without a current revision.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CurrentId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull,
                unique: true);

            // Current is backed by the field rev. Because Field access mode is used, EF assigns
            // the loaded revision straight into that field.
            var current = declaringEntityType.AddNavigation("Current",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.WorkFormRevision),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkForm).GetProperty("Current", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkForm).GetField("rev", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // Returns the foreign key for CurrentId.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Same shape as CreateForeignKey1, but for UpdatedById and the UpdatedBy navigation backed
        /// by the field upb.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey3(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // SetNull plus unique: false: many forms may name the same updater, and deleting that
            // principal clears UpdatedById on them.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UpdatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull,
                unique: false);

            // The navigation is typed as User, like CreatedBy, so both audit links point at the
            // same kind of principal.
            var updatedBy = declaringEntityType.AddNavigation("UpdatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkForm).GetProperty("UpdatedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkForm).GetField("upb", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // Returns the foreign key for UpdatedById.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets the relational mapping for the entity type returned by Create. Each null value
        /// states explicitly that no such mapping applies.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // A null function name means the entity is not mapped to a database function.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the provider's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            // A null SQL query means the entity is not defined by a raw SQL query.
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Rows are read from and written to the table named WorkForm.
            runtimeEntityType.AddAnnotation("Relational:TableName", "WorkForm");
            // A null view name means the entity is not mapped to a view. ViewSchema is null for
            // the same reason.
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
