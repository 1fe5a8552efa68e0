/*
 * Describes the OrganizationRole entity to the Entity Framework Core runtime model: its columns,
 * key, unique indexes, its optional link to Organization and its table mapping. Create builds the
 * entity type with its scalar properties, primary key and indexes. CreateForeignKey1 then looks up
 * properties and keys by name on both entity types, so it must run after Create has been called
 * for OrganizationRole and for the principal type. CreateAnnotations adds the relational mapping.
 * Properties are bound to the CLR classes through reflection on their public properties and
 * non-public fields.
 */
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class OrganizationRoleEntityType
    {
        /// <summary>
        /// Returns the entity type with five properties, one key and two indexes; the navigation
        /// and foreign key it reserves room for are added later by CreateForeignKey1.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts describe the finished entity type: five properties, one navigation, one
            // foreign key, two indexes and one key. Keep them in step when members are added or
            // removed. With this change tracking strategy, the entity must raise property changing
            // and changed notifications instead of relying on snapshot comparison.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.OrganizationRole",
                typeof(global::LordaLin.Imms.Data.Entities.OrganizationRole),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                navigationCount: 1,
                foreignKeyCount: 1,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Id, SyncId and SyncStatus are declared on the DataEntity base class, so their
            // reflection lookups target that type. The sentinel 0 marks the key as not yet set, so
            // the database generates it on insert. Changing Id after it has been saved throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Nullable, so a role row can exist without an organization; this is also the foreign
            // key column that CreateForeignKey1 finds by name.
            var organizationId = runtimeEntityType.AddProperty(
                "OrganizationId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.OrganizationRole).GetProperty("OrganizationId", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.OrganizationRole).GetField("<OrganizationId>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic),
                nullable: true,
                sentinel: null);

            // The nullable enum is stored in the database as a string rather than as its numeric
            // value, per providerPropertyType.
            var role = runtimeEntityType.AddProperty(
                "Role",
                typeof(global::LordaLin.Imms.Client.OrganizationRoleEnum?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.OrganizationRole).GetProperty("Role", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.OrganizationRole).GetField("role", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic),
                nullable: true,
                providerPropertyType: typeof(string),
                sentinel: null);

            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic),
                nullable: true,
                sentinel: null);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic));
            // The sentinel is the CLR value converted back from provider value 0, so whichever
            // SyncStatus member maps to 0 counts as unset.
            syncStatus.SetSentinelFromProviderValue(0);

            // Id alone forms the primary key.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // No two rows may share a SyncId.
            var index = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // Composite unique index: an organization holds a given role at most once. For
            // example, a second row with OrganizationId 5 and the same Role as an existing row is
            // rejected.
            var index0 = runtimeEntityType.AddIndex(
                new[] { organizationId, role },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links OrganizationRole.OrganizationId to the principal's Id key, adds navigations on
        /// both sides and returns the foreign key.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Optional because OrganizationId is nullable. Deleting an Organization deletes its
            // OrganizationRole rows by cascade.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("OrganizationId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: false);

            // Reference navigation on the dependent side, exposed as OrganizationRole.Organization
            // and backed by the field organization.
            var organization = declaringEntityType.AddNavigation("Organization",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Organization),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.OrganizationRole).GetProperty("Organization", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.OrganizationRole).GetField("organization", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public));

            // Inverse collection on the principal: Organization.Roles, backed by the field roles,
            // holds the role rows that point at that organization.
            var roles = principalEntityType.AddNavigation("Roles",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<global::LordaLin.Imms.Data.Entities.OrganizationRole>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Organization).GetProperty("Roles", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Organization).GetField("roles", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public));
            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the entity to a plain table named OrganizationRole, with no schema, view, function
        /// or SQL query.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "OrganizationRole");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
