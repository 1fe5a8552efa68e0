/*
 * Builds Entity Framework Core runtime metadata for the UserRole entity, a link row that joins a
 * user to a role. Create registers the six mapped properties, the primary key and four indexes,
 * and returns the entity type. CreateForeignKey1 and CreateForeignKey2 then connect it to the Role
 * and User types, looking up properties by name. They therefore need Create to have run already,
 * and the principal types' Id keys must exist. CreateAnnotations maps the type to the "UserRole"
 * table.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

namespace LordaLin.Imms.CompiledModel;

[EntityFrameworkInternal]
public class UserRoleEntityType
{
    public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
    {
        // The counts passed here match what is added below: six properties, two navigations
        // declared on this type (Role and User), two foreign keys, four indexes and one key. Any
        // member added or removed below changes them too. The change-tracking strategy makes EF
        // rely on the entity's property-changing and property-changed notifications rather than
        // snapshot comparison.
        var runtimeEntityType = model.AddEntityType(
            "LordaLin.Imms.Data.Entities.UserRole",
            typeof(LordaLin.Imms.Data.Entities.UserRole),
            baseEntityType,
            changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
            propertyCount: 6,
            navigationCount: 2,
            foreignKeyCount: 2,
            unnamedIndexCount: 4,
            keyCount: 1);

        // Id, SyncId and SyncStatus are declared on the DataEntity base class, so they are looked
        // up there with DeclaredOnly; the other three come from UserRole itself. Field access
        // makes EF read and write the private field directly, bypassing the property setter. A
        // sentinel of 0 means an Id of 0 counts as unset, so a key is generated on add. Changing
        // Id after the row is saved throws.
        var id = runtimeEntityType.AddProperty(
            "Id",
            typeof(long),
            propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("Id", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
            fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("id", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: false,
            valueGenerated: ValueGenerated.OnAdd,
            afterSaveBehavior: PropertySaveBehavior.Throw,
            sentinel: 0L);

        var containerId = runtimeEntityType.AddProperty(
            "ContainerId",
            typeof(long?),
            propertyInfo: typeof(LordaLin.Imms.Data.Entities.UserRole).GetProperty("ContainerId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
            fieldInfo: typeof(LordaLin.Imms.Data.Entities.UserRole).GetField("containerId", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true);

        // RoleId has no named field, so EF writes to the auto-property's hidden backing field.
        var roleId = runtimeEntityType.AddProperty(
            "RoleId",
            typeof(long?),
            propertyInfo: typeof(LordaLin.Imms.Data.Entities.UserRole).GetProperty("RoleId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
            fieldInfo: typeof(LordaLin.Imms.Data.Entities.UserRole).GetField("<RoleId>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true);

        var syncId = runtimeEntityType.AddProperty(
            "SyncId",
            typeof(long?),
            propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
            fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncId", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true);

        var syncStatus = runtimeEntityType.AddProperty(
            "SyncStatus",
            typeof(LordaLin.Imms.Data.DataSyncStatus),
            propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
            fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncStatus", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: false);
        // The store value 0, converted to the enum, is treated as the unset value of SyncStatus.
        syncStatus.SetSentinelFromProviderValue(0);

        // UserId is nullable, so a row may exist without a user. The same holds for RoleId, which
        // makes both relationships optional.
        var userId = runtimeEntityType.AddProperty(
            "UserId",
            typeof(long?),
            propertyInfo: typeof(LordaLin.Imms.Data.Entities.UserRole).GetProperty("UserId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
            fieldInfo: typeof(LordaLin.Imms.Data.Entities.UserRole).GetField("<UserId>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true);

        // The key on Id is the one that other types' foreign keys target. FindKey on Id in
        // CreateForeignKey2 relies on the same setup in the User type.
        var key = runtimeEntityType.AddKey(
            new[] { id });
        runtimeEntityType.SetPrimaryKey(key);

        // Non-unique index on ContainerId; several rows may share a container.
        var index = runtimeEntityType.AddIndex(
            new[] { containerId });

        var index0 = runtimeEntityType.AddIndex(
            new[] { roleId });

        // SyncId is unique when set; because the column is nullable, rows that were never synced
        // carry no value.
        var index1 = runtimeEntityType.AddIndex(
            new[] { syncId },
            unique: true);

        // Unique over the pair, so a user holds a given role at most once. With UserId first, the
        // index also serves lookups by user, while the separate RoleId index covers lookups by
        // role.
        var index2 = runtimeEntityType.AddIndex(
            new[] { userId, roleId },
            unique: true);

        return runtimeEntityType;
    }

    /// <summary>
    /// Links RoleId to Role.Id. The null-forgiving lookups fail if Create has not added RoleId or
    /// the Role type lacks its Id key. Cascade delete removes a role's UserRole rows along with the
    /// role.
    /// </summary>
    public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
    {
        var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("RoleId")! },
            principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
            principalEntityType,
            deleteBehavior: DeleteBehavior.Cascade);

        // Only the dependent side gets a navigation here; Role has no collection back to UserRole
        // in this mapping.
        var role = declaringEntityType.AddNavigation("Role",
            runtimeForeignKey,
            onDependent: true,
            typeof(LordaLin.Imms.Data.Entities.Role),
            propertyInfo: typeof(LordaLin.Imms.Data.Entities.UserRole).GetProperty("Role", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
            fieldInfo: typeof(LordaLin.Imms.Data.Entities.UserRole).GetField("role", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
            propertyAccessMode: PropertyAccessMode.Field);

        return runtimeForeignKey;
    }

    /// <summary>
    /// Links UserId to User.Id with cascade delete, so deleting a user removes that user's role
    /// assignments.
    /// </summary>
    public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
    {
        var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UserId")! },
            principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
            principalEntityType,
            deleteBehavior: DeleteBehavior.Cascade);

        var user = declaringEntityType.AddNavigation("User",
            runtimeForeignKey,
            onDependent: true,
            typeof(LordaLin.Imms.Data.Entities.User),
            propertyInfo: typeof(LordaLin.Imms.Data.Entities.UserRole).GetProperty("User", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
            fieldInfo: typeof(LordaLin.Imms.Data.Entities.UserRole).GetField("user", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
            propertyAccessMode: PropertyAccessMode.Field);

        // The inverse collection lives on User: its Roles property holds UserRole rows, not Role
        // entities, and is filled through the private roles field.
        var roles = principalEntityType.AddNavigation("Roles",
            runtimeForeignKey,
            onDependent: false,
            typeof(System.Collections.Generic.ICollection<LordaLin.Imms.Data.Entities.UserRole>),
            propertyInfo: typeof(LordaLin.Imms.Data.Entities.User).GetProperty("Roles", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
            fieldInfo: typeof(LordaLin.Imms.Data.Entities.User).GetField("roles", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
            propertyAccessMode: PropertyAccessMode.Field);

        return runtimeForeignKey;
    }

    /// <summary>
    /// Only the table name is set. The null schema, view, function and SQL-query annotations leave
    /// the type mapped to a plain table with no explicit schema.
    /// </summary>
    public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
    {
        runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
        runtimeEntityType.AddAnnotation("Relational:Schema", null);
        runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
        runtimeEntityType.AddAnnotation("Relational:TableName", "UserRole");
        runtimeEntityType.AddAnnotation("Relational:ViewName", null);
        runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
    }
}
