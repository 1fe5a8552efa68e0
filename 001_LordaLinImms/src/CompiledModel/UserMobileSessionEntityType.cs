/*
 * Describes the UserMobileSession entity to the EF Core runtime model. Create registers the type,
 * its three properties and its key. CreateForeignKey1 then makes the entity an owned one-to-one
 * dependent of the principal passed in, and adds the eagerly loaded MobileSession navigation on
 * that principal. CreateAnnotations maps the entity to a table. Create must run before
 * CreateForeignKey1, which finds UserId by name.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel {
    [EntityFrameworkInternal]
    public class UserMobileSessionEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // This strategy needs the entity to raise property-changing and property-changed
            // notifications, with EF keeping original values instead of comparing snapshots. The
            // counts are capacity hints that match what the method adds.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.UserMobileSession",
                typeof(global::LordaLin.Imms.Data.Entities.UserMobileSession),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 3,
                foreignKeyCount: 1,
                unnamedIndexCount: 0,
                keyCount: 1);

            // No CLR property or field is given, so UserId is a shadow property held in EF's
            // entry. Sentinel 0 with ValueGenerated.Never means 0 counts as unset. Changing the
            // value after a save throws.
            var userId = runtimeEntityType.AddProperty(
                "UserId",
                typeof(long),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            var mobileApplicationId = runtimeEntityType.AddProperty(
                "MobileApplicationId",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.UserMobileSession).GetProperty("MobileApplicationId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.UserMobileSession).GetField("mobileApplicationId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            var mobileDeviceToken = runtimeEntityType.AddProperty(
                "MobileDeviceToken",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.UserMobileSession).GetProperty("MobileDeviceToken", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.UserMobileSession).GetField("mobileDeviceToken", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // UserId alone is the key, so each user has at most one session row: a second session
            // for user 7 would collide on key 7.
            var key = runtimeEntityType.AddKey(
                new[] { userId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Unique plus ownership makes this session the owned one-to-one dependent of the
            // principal. Required means it cannot exist without that principal, and Cascade
            // deletes it along with the principal. FindProperty and FindKey return null if the
            // looked-up members were not added first.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UserId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation sits on User only (onDependent false). EagerLoaded makes queries for
            // User load MobileSession without an explicit Include.
            var mobileSession = principalEntityType.AddNavigation("MobileSession",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::LordaLin.Imms.Data.Entities.UserMobileSession),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.User).GetProperty("MobileSession", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.User).GetField("mobileSession", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Only TableName gets a value, so the entity maps to table Person; the nulls mean no
            // function, SQL query, view or schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "Person");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
