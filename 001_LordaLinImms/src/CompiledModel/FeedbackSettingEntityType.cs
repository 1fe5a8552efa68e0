/*
 * Describes the FeedbackSetting entity to Entity Framework Core as prebuilt runtime metadata
 * rather than building it by convention. Create registers the type with its twelve properties and
 * a primary key on InstanceSettingId. CreateForeignKey1 then ties that key to InstanceSetting's Id
 * as an owned one-to-one link and adds the owner's FeedbackSetting navigation. CreateAnnotations
 * maps the type to a table named InstanceSetting. Create has to run first, because
 * CreateForeignKey1 looks up the InstanceSettingId property that Create adds, and the principal
 * type must already have its Id key.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using LordaLin.Imms.Data.Entities;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Marks the class as Entity Framework internal API, whose shape may change between library
    /// releases without notice.
    /// </summary>
    [EntityFrameworkInternal]
    public class FeedbackSettingEntityType
    {
        /// <summary>
        /// The counts passed to AddEntityType match what is actually built: twelve AddProperty
        /// calls and one AddKey here, plus the single foreign key added in CreateForeignKey1.
        /// Adding or removing a member means changing these numbers too. The tracking strategy
        /// expects the entity to raise property changing and changed notifications, while EF still
        /// keeps original values.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.FeedbackSetting",
                typeof(FeedbackSetting),
                baseEntityType,
                sharedClrType: false,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyBag: false,
                discriminatorProperty: null,
                discriminatorValue: null,
                derivedTypesCount: 0,
                propertyCount: 12,
                complexPropertyCount: 0,
                navigationCount: 0,
                skipNavigationCount: 0,
                servicePropertyCount: 0,
                foreignKeyCount: 1,
                unnamedIndexCount: 0,
                namedIndexCount: 0,
                keyCount: 1,
                triggerCount: 0);

            // No PropertyInfo or FieldInfo is given, so InstanceSettingId is a shadow property
            // held only by EF, not on the FeedbackSetting class. Throw makes any change to it
            // after saving fail, and the sentinel 0 marks the value as not yet set.
            var instanceSettingId = runtimeEntityType.AddProperty(
                "InstanceSettingId",
                typeof(long),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Field access makes EF read and write the auto-property's hidden backing field
            // directly, bypassing the setter. The sentinel false means a false value counts as
            // unset.
            var defined = runtimeEntityType.AddProperty(
                "Defined",
                typeof(bool),
                propertyInfo: typeof(FeedbackSetting).GetProperty("Defined", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FeedbackSetting).GetField("<Defined>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);

            // Each string property is registered the same way, with nullable true, so a null value
            // is accepted and stored.
            var email = runtimeEntityType.AddProperty(
                "Email",
                typeof(string),
                propertyInfo: typeof(FeedbackSetting).GetProperty("Email", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FeedbackSetting).GetField("<Email>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var jiraAccessToken = runtimeEntityType.AddProperty(
                "JiraAccessToken",
                typeof(string),
                propertyInfo: typeof(FeedbackSetting).GetProperty("JiraAccessToken", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FeedbackSetting).GetField("<JiraAccessToken>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var jiraConsumerKey = runtimeEntityType.AddProperty(
                "JiraConsumerKey",
                typeof(string),
                propertyInfo: typeof(FeedbackSetting).GetProperty("JiraConsumerKey", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FeedbackSetting).GetField("<JiraConsumerKey>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var jiraConsumerSecret = runtimeEntityType.AddProperty(
                "JiraConsumerSecret",
                typeof(string),
                propertyInfo: typeof(FeedbackSetting).GetProperty("JiraConsumerSecret", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FeedbackSetting).GetField("<JiraConsumerSecret>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // This is the only nullable boolean, so it can hold true, false or null, where the
            // plain bool Defined cannot be null.
            var jiraFeedbackEnabled = runtimeEntityType.AddProperty(
                "JiraFeedbackEnabled",
                typeof(bool?),
                propertyInfo: typeof(FeedbackSetting).GetProperty("JiraFeedbackEnabled", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FeedbackSetting).GetField("<JiraFeedbackEnabled>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var jiraProject = runtimeEntityType.AddProperty(
                "JiraProject",
                typeof(string),
                propertyInfo: typeof(FeedbackSetting).GetProperty("JiraProject", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FeedbackSetting).GetField("<JiraProject>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var jiraTicketPriority = runtimeEntityType.AddProperty(
                "JiraTicketPriority",
                typeof(string),
                propertyInfo: typeof(FeedbackSetting).GetProperty("JiraTicketPriority", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FeedbackSetting).GetField("<JiraTicketPriority>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var jiraTicketType = runtimeEntityType.AddProperty(
                "JiraTicketType",
                typeof(string),
                propertyInfo: typeof(FeedbackSetting).GetProperty("JiraTicketType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FeedbackSetting).GetField("<JiraTicketType>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var jiraTokenSecret = runtimeEntityType.AddProperty(
                "JiraTokenSecret",
                typeof(string),
                propertyInfo: typeof(FeedbackSetting).GetProperty("JiraTokenSecret", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FeedbackSetting).GetField("<JiraTokenSecret>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var jiraUrl = runtimeEntityType.AddProperty(
                "JiraUrl",
                typeof(string),
                propertyInfo: typeof(FeedbackSetting).GetProperty("JiraUrl", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(FeedbackSetting).GetField("<JiraUrl>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The key reuses the shadow InstanceSettingId, so each owning InstanceSetting can have
            // at most one FeedbackSetting row.
            var key = runtimeEntityType.AddKey(
                new[] { instanceSettingId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links the dependent's InstanceSettingId to the principal's key on Id. It depends on
        /// Create having already run for this type, and on the principal's Id key already existing.
        /// Otherwise FindProperty or FindKey returns null before AddForeignKey is reached.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Unique plus ownership makes FeedbackSetting an owned one-to-one part of
            // InstanceSetting, and Cascade deletes it along with its owner. Required is true
            // because the key is a non-nullable long. Setting requiredDependent to false lets an
            // owner exist with no FeedbackSetting.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("InstanceSettingId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                requiredDependent: false,
                ownership: true);

            // The navigation is placed on the principal only (onDependent false), which matches
            // navigationCount 0 in Create. EF reaches it through InstanceSetting's
            // _FeedbackSetting field. Eager loading brings the owned settings back with every
            // InstanceSetting query without an explicit Include.
            var feedbackSetting = principalEntityType.AddNavigation("FeedbackSetting",
                runtimeForeignKey,
                onDependent: false,
                typeof(FeedbackSetting),
                propertyInfo: typeof(InstanceSetting).GetProperty("FeedbackSetting", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(InstanceSetting).GetField("_FeedbackSetting", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true,
                lazyLoadingEnabled: true);

            // The caller receives the foreign key, since the navigation is already attached to the
            // principal type.
            return runtimeForeignKey;
        }

        /// <summary>
        /// The null entries state that the type is not mapped to a function, view or SQL query. The
        /// only target is the InstanceSetting table in the default schema.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "InstanceSetting");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
