/*
 * Describes one persistence entity to Entity Framework Core's runtime model: its CLR type, its
 * fourteen mapped properties, a primary key, two unique indexes and its relational table mapping.
 * Create builds the entity type and returns it, and CreateAnnotations then takes that same
 * instance and attaches table-level settings, so Create must run first. Three properties (Id,
 * SyncId, SyncStatus) are bound to members declared on the DataEntity base class. The other eleven
 * are bound to members declared directly on AuthenticationProvider.
 */
namespace LordaLin.Imms.CompiledModel
{
    using System;
    using System.Reflection;
    using LordaLin.Imms.Client;
    using LordaLin.Imms.Data;
    using LordaLin.Imms.Data.Entities;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;

    [EntityFrameworkInternal]
    public class AuthenticationProviderEntityType
    {
        /// <summary>
        /// Properties are added before the key and indexes because AddKey and AddIndex take the
        /// property objects returned by AddProperty, which is why Id, Name and SyncId are kept in
        /// locals.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts reserve capacity for the members that follow; propertyCount 14 and
            // unnamedIndexCount 2 match the AddProperty and AddIndex calls below. The chosen
            // change tracking strategy requires entity instances to raise property changing and
            // changed notifications, while EF Core still keeps a snapshot of original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AuthenticationProvider",
                typeof(AuthenticationProvider),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 14,
                foreignKeyCount: 1,
                unnamedIndexCount: 2,
                keyCount: 1);

            // The reflection lookups use DeclaredOnly, so they search DataEntity rather than the
            // derived type, because that is where Id and its backing field live. A value equal to
            // the sentinel 0L marks the key as unset, so the value is generated on add. Throw
            // means changing Id after the entity is saved raises an exception.
            var Id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                sentinel: 0L);

            // The sentinel false is the CLR default, so EF Core treats a false value as not
            // explicitly set. Any database default would then apply in its place.
            runtimeEntityType.AddProperty(
                "Disabled",
                typeof(bool),
                propertyInfo: typeof(AuthenticationProvider).GetProperty("Disabled", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AuthenticationProvider).GetField("disabled", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                sentinel: false);

            runtimeEntityType.AddProperty(
                "ExternalUserIdHint",
                typeof(string),
                propertyInfo: typeof(AuthenticationProvider).GetProperty("ExternalUserIdHint", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AuthenticationProvider).GetField("externalUserIdHint", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true);

            runtimeEntityType.AddProperty(
                "ExternalUserIdRegex",
                typeof(string),
                propertyInfo: typeof(AuthenticationProvider).GetProperty("ExternalUserIdRegex", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AuthenticationProvider).GetField("externalUserIdRegex", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true);

            // The nullable enum is converted to a string column (providerPropertyType), so the
            // stored value is the enum member name rather than its number. The backing field name
            // differs from the property name and must match the field exactly, or GetField returns
            // null.
            runtimeEntityType.AddProperty(
                "ExternalUserSystem",
                typeof(ExternalUserSystem?),
                propertyInfo: typeof(AuthenticationProvider).GetProperty("ExternalUserSystem", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AuthenticationProvider).GetField("externalUsersSystem", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true,
                providerPropertyType: typeof(string));

            runtimeEntityType.AddProperty(
                "Invisible",
                typeof(bool),
                propertyInfo: typeof(AuthenticationProvider).GetProperty("Invisible", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AuthenticationProvider).GetField("invisible", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                sentinel: false);

            runtimeEntityType.AddProperty(
                "LogoutUrl",
                typeof(string),
                propertyInfo: typeof(AuthenticationProvider).GetProperty("LogoutUrl", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AuthenticationProvider).GetField("logoutUrl", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true);

            var Name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(AuthenticationProvider).GetProperty("Name", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AuthenticationProvider).GetField("name", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true);

            runtimeEntityType.AddProperty(
                "Order",
                typeof(int),
                propertyInfo: typeof(AuthenticationProvider).GetProperty("Order", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AuthenticationProvider).GetField("order", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                sentinel: 0);

            runtimeEntityType.AddProperty(
                "ReactivationPolicy",
                typeof(AccountReactivationPolicy?),
                propertyInfo: typeof(AuthenticationProvider).GetProperty("ReactivationPolicy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AuthenticationProvider).GetField("reactivationPolicy", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true,
                providerPropertyType: typeof(string));

            // Like Id, SyncId maps to a base-class member. It is nullable, which matters for the
            // unique index on it further down.
            var SyncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true);

            // No sentinel argument is passed here. Instead, the sentinel is set afterwards from
            // the provider value 0, so EF Core converts 0 back through the property's value
            // converter to get the CLR value that counts as unset.
            runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .SetSentinelFromProviderValue(0);

            // Type, ReactivationPolicy and ExternalUserSystem share this pattern: nullable enums
            // persisted as strings.
            runtimeEntityType.AddProperty(
                "Type",
                typeof(AuthenticationType?),
                propertyInfo: typeof(AuthenticationProvider).GetProperty("Type", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AuthenticationProvider).GetField("type", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true,
                providerPropertyType: typeof(string));

            // maxLength 40 limits the column size used for UserPrompt. A longer prompt has to be
            // shortened before saving, or the database rejects it.
            runtimeEntityType.AddProperty(
                "UserPrompt",
                typeof(string),
                propertyInfo: typeof(AuthenticationProvider).GetProperty("UserPrompt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AuthenticationProvider).GetField("userPrompt", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                maxLength: 40,
                nullable: true);

            // The single-column key on Id is the one key counted by keyCount: 1, and SetPrimaryKey
            // makes it the identity EF Core tracks instances by.
            var key = runtimeEntityType.AddKey(
                new[] { Id });
            runtimeEntityType.SetPrimaryKey(key);

            // Each Name may occur only once among stored providers.
            runtimeEntityType.AddIndex(
                new[] { Name },
                unique: true);

            // This unique index means no two providers may share a SyncId value.
            runtimeEntityType.AddIndex(
                new[] { SyncId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Runs on the instance returned by Create.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null for function name, schema, SQL query, view name and view schema means the
            // entity is mapped to none of these. It is not tied to a function, view or raw SQL
            // query, and it uses the default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name is the only relational mapping given a value, so rows are read from
            // and written to the AuthenticationProvider table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AuthenticationProvider");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
