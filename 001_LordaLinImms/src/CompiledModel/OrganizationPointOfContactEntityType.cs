/*
 * Builds Entity Framework Core runtime metadata for the OrganizationPointOfContact entity, a row
 * that links an Organization to a PointOfContact. Create registers the entity type with its five
 * scalar properties, its primary key and three unique indexes, and returns it. CreateForeignKey1
 * and CreateForeignKey2 then look up those properties by name to wire the two relationships and
 * their navigations. CreateAnnotations maps the type to its table. The foreign-key methods find
 * OrganizationId, PointOfContactId and Id by name, so Create must have run on both entity types
 * before they are called.
 */
namespace LordaLin.Imms.CompiledModel
{
    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class OrganizationPointOfContactEntityType
    {
        /// <summary>
        /// Registers the type on the model and returns it, so the caller can hand the same object
        /// to the foreign-key and annotation methods; a null baseEntityType registers it with no
        /// base type.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // The counts size the metadata up front and match what is added later: five
            // AddProperty calls here, three AddIndex calls, one key, and two foreign keys plus two
            // dependent-side navigations from the two foreign-key methods. The tracking strategy
            // has EF rely on the entity's changing and changed notifications to detect edits,
            // while still keeping original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.OrganizationPointOfContact",
                typeof(LordaLin.Imms.Data.Entities.OrganizationPointOfContact),
                baseEntityType,
                changeTrackingStrategy: Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id is declared on the base DataEntity and read through its private field id, so EF
            // skips the property setter. With sentinel 0L, an Id of 0 counts as unset, so the
            // store assigns one on insert. After a save, changing the value throws.
            var id = ((Microsoft.EntityFrameworkCore.Metadata.RuntimeTypeBase)runtimeEntityType).AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("Id", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("id", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: false,
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);
            // OrganizationId is nullable and uses the auto-property backing field, so a row may
            // exist without an organization; this matches the optional foreign key in
            // CreateForeignKey1.
            var organizationId = ((Microsoft.EntityFrameworkCore.Metadata.RuntimeTypeBase)runtimeEntityType).AddProperty(
                "OrganizationId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.OrganizationPointOfContact).GetProperty("OrganizationId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.OrganizationPointOfContact).GetField("<OrganizationId>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            var pointOfContactId = ((Microsoft.EntityFrameworkCore.Metadata.RuntimeTypeBase)runtimeEntityType).AddProperty(
                "PointOfContactId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.OrganizationPointOfContact).GetProperty("PointOfContactId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.OrganizationPointOfContact).GetField("<PointOfContactId>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // SyncId and SyncStatus also come from DataEntity through its private fields, so every
            // entity deriving from it shares these columns.
            var syncId = ((Microsoft.EntityFrameworkCore.Metadata.RuntimeTypeBase)runtimeEntityType).AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncId", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            var syncStatus = ((Microsoft.EntityFrameworkCore.Metadata.RuntimeTypeBase)runtimeEntityType).AddProperty(
                "SyncStatus",
                typeof(LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncStatus", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // A SyncStatus whose stored value is 0 is treated as unset when EF checks whether the
            // property has been given a value.
            syncStatus.SetSentinelFromProviderValue(0);

            // The single-column key on Id is also the target that other types use when they
            // reference this one.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Each non-null PointOfContactId may appear in only one row, so a point of contact is
            // linked to at most one organization.
            var index = runtimeEntityType.AddIndex(
                new[] { pointOfContactId },
                unique: true);

            // A non-null SyncId can appear only once, so one SyncId identifies a single row.
            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // The pair is unique; for example, OrganizationId 5 with PointOfContactId 9 can appear
            // only once.
            var index1 = runtimeEntityType.AddIndex(
                new[] { organizationId, pointOfContactId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links OrganizationId to the Id key of the Organization type. Because required is false,
        /// a row may have no organization. Cascade means deleting an Organization also deletes its
        /// link rows.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("OrganizationId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            // The reference navigation on this type shares the foreign key with the
            // PointsOfContact collection, so EF keeps both sides in step when either one changes.
            // Lazy loading fetches the organization the first time the navigation is read.
            var organization = declaringEntityType.AddNavigation("Organization",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.Organization),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.OrganizationPointOfContact).GetProperty("Organization", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.OrganizationPointOfContact).GetField("organization", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                lazyLoadingEnabled: true);

            // The principal-side collection, read through the Organization field pointsOfContact,
            // holds every link row whose OrganizationId equals that organization's Id.
            var pointsOfContact = principalEntityType.AddNavigation("PointsOfContact",
                runtimeForeignKey,
                onDependent: false,
                typeof(System.Collections.Generic.ICollection<LordaLin.Imms.Data.Entities.OrganizationPointOfContact>),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.Organization).GetProperty("PointsOfContact", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.Organization).GetField("pointsOfContact", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                lazyLoadingEnabled: true);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links PointOfContactId to the Id key of the PointOfContact type. Cascade means deleting
        /// a point of contact also deletes its link row.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PointOfContactId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            // The navigation is stored in the field named point, so this string has to match the
            // field on OrganizationPointOfContact, or GetField finds nothing.
            var pointOfContact = declaringEntityType.AddNavigation("PointOfContact",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.PointOfContact),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.OrganizationPointOfContact).GetProperty("PointOfContact", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.OrganizationPointOfContact).GetField("point", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                lazyLoadingEnabled: true);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the entity to the table OrganizationPointOfContact. The null schema, view, function
        /// and SQL-query annotations mean it is read only from that table, in the default schema.
        /// </summary>
        public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "OrganizationPointOfContact");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
