/*
 * Builds Entity Framework Core runtime metadata for Journal as an owned, shared-type entity stored
 * in the DeviceHistory table. Create must run first, because both foreign-key methods look up its
 * properties by name and the null-forgiving operator then fails if they are missing.
 * CreateForeignKey1 ties each Journal one-to-one to its owning DeviceHistory through the shadow
 * DeviceHistoryId key. CreateForeignKey2 adds an optional link to User. CreateAnnotations then
 * maps the type to a table.
 */
using System;
using System.Reflection;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class Journal0EntityType
    {
        /// <summary>
        /// The counts passed to AddEntityType must match what is added below: five properties, one
        /// key and one unnamed index. The notification-based change tracking strategy expects
        /// Journal to raise property changing and changed events.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DeviceHistory.Journal#Journal",
                typeof(Journal),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                navigationCount: 1,
                foreignKeyCount: 2,
                unnamedIndexCount: 1,
                keyCount: 1);

            // No CLR property or field is given, so DeviceHistoryId is a shadow property. Throw
            // after save makes any change to it once saved an error. A sentinel of 0 marks a key
            // that has not been set yet.
            var deviceHistoryId = runtimeEntityType.AddProperty(
                "DeviceHistoryId",
                typeof(long),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Like the properties after it, Action is read and written through its auto-property
            // backing field, not through the property accessor.
            runtimeEntityType.AddProperty(
                "Action",
                typeof(string),
                typeof(Journal).GetProperty("Action", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(Journal).GetField("<Action>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            runtimeEntityType.AddProperty(
                "End",
                typeof(DateTime?),
                typeof(Journal).GetProperty("End", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(Journal).GetField("<End>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            runtimeEntityType.AddProperty(
                "Start",
                typeof(DateTime?),
                typeof(Journal).GetProperty("Start", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(Journal).GetField("<Start>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // UserId is nullable, so a journal can exist with no user, which the SetNull rule in
            // CreateForeignKey2 relies on.
            var userId = runtimeEntityType.AddProperty(
                "UserId",
                typeof(long?),
                typeof(Journal).GetProperty("UserId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(Journal).GetField("<UserId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The primary key is the owner's id, so a journal row shares its key with its
            // DeviceHistory, which allows at most one journal per history.
            var key = runtimeEntityType.AddKey(
                new[] { deviceHistoryId });
            runtimeEntityType.SetPrimaryKey(key);

            // Indexes UserId, the column used by the User foreign key.
            var index = runtimeEntityType.AddIndex(
                new[] { userId });

            return runtimeEntityType;
        }

        /// <summary>
        /// Must run after Create on both types, because it finds DeviceHistoryId here and Id on the
        /// principal. Unique plus ownership makes Journal a required one-to-one owned part of
        /// DeviceHistory. Cascade deletes the journal together with its history.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceHistoryId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation sits on DeviceHistory, because onDependent is false, and uses its
            // private journal field. Eager loading brings the journal along whenever a
            // DeviceHistory is queried.
            principalEntityType.AddNavigation("Journal",
                runtimeForeignKey,
                onDependent: false,
                typeof(Journal),
                typeof(DeviceHistory).GetProperty("Journal", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(DeviceHistory).GetField("journal", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // With SetNull, deleting a User clears UserId on its journals instead of deleting
            // them.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UserId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            declaringEntityType.AddNavigation("User",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                typeof(Journal).GetProperty("User", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(Journal).GetField("<User>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// The table name is DeviceHistory, the owner's table, so journal columns share that table.
        /// The other mappings are set to null so the type maps to neither a view, a SQL query nor a
        /// function.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "DeviceHistory");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
