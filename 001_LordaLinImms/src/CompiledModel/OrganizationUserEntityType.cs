/*
 * Builds the precompiled Entity Framework metadata for OrganizationUser, the row that links an
 * Organization to a User. Create registers five properties, a primary key and three indexes.
 * CreateForeignKey1 and CreateForeignKey2 look up OrganizationId and UserId by name and add the
 * links to Organization and User, together with their navigations. CreateAnnotations maps the type
 * to the "OrganizationUser" table. Create must therefore run before the other three, and each
 * principal passed in must already have a key on "Id".
 */
namespace LordaLin.Imms.CompiledModel
{
    using System.Collections.Generic;
    using System.Reflection;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Storage;

    [EntityFrameworkInternal]
    public class OrganizationUserEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts declare up front what is added here and in the foreign key methods: five
            // properties, two navigations on this type, two foreign keys, three indexes and one
            // key. The change tracking strategy requires the entity to raise property changing and
            // changed notifications.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.OrganizationUser",
                typeof(LordaLin.Imms.Data.Entities.OrganizationUser),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id comes from the base class DataEntity through its private field id. OnAdd lets the
            // database generate it on insert. The sentinel 0 tells Entity Framework the key is
            // still unset, and Throw rejects any change once the row is saved.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty(
                    "Id",
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField(
                    "id",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // OrganizationId and UserId are auto-properties, so they are reached through their
            // backing fields by name. Giving either property an explicit field would leave this
            // lookup empty.
            var organizationId = runtimeEntityType.AddProperty(
                "OrganizationId",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.OrganizationUser).GetProperty(
                    "OrganizationId",
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.OrganizationUser).GetField(
                    "<OrganizationId>k__BackingField",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            // SyncId may be null. The unique index below still keeps any given value from
            // appearing on two rows.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty(
                    "SyncId",
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField(
                    "syncId",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty(
                    "SyncStatus",
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField(
                    "syncStatus",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The enum's sentinel is given as the stored value 0 and converted back, so whichever
            // DataSyncStatus member stores as 0 counts as unset.
            syncStatus.SetSentinelFromProviderValue(0);

            var userId = runtimeEntityType.AddProperty(
                "UserId",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.OrganizationUser).GetProperty(
                    "UserId",
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.OrganizationUser).GetField(
                    "<UserId>k__BackingField",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // No two link rows can share a SyncId.
            var index = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // This index on UserId alone serves lookups by user. The composite index below cannot
            // do this, because it leads with OrganizationId.
            var index0 = runtimeEntityType.AddIndex(
                new[] { userId });

            // A user can be linked to a given organization only once. For example, saving the pair
            // (7, 42) a second time fails on the unique index.
            var index1 = runtimeEntityType.AddIndex(
                new[] { organizationId, userId },
                unique: true);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Because the link is required, every row must point at an existing Organization.
            // Cascade deletes an Organization's link rows along with it.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("OrganizationId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            // Both ends of the one foreign key are added here: Organization on the link row and
            // the Employees collection on Organization, each set through its private field. Entity
            // Framework keeps the two in step when either side changes.
            declaringEntityType.AddNavigation("Organization",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.Organization),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.OrganizationUser).GetProperty("Organization",
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.OrganizationUser).GetField("organization",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            principalEntityType.AddNavigation("Employees",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<LordaLin.Imms.Data.Entities.OrganizationUser>),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.Organization).GetProperty("Employees",
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.Organization).GetField("employees",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The same rules apply for User: the link is required, and deleting a User removes its
            // link rows. Only the link row gets a navigation here; no inverse collection is
            // registered on User.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UserId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            declaringEntityType.AddNavigation("User",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.OrganizationUser).GetProperty("User",
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.OrganizationUser).GetField("user",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // The null function, schema, query and view entries map the type to a plain table in
            // the default schema, named "OrganizationUser".
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "OrganizationUser");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
