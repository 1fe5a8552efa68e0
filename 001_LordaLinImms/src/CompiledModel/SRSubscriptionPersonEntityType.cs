/*
 * Describes the SRSubscriptionPerson entity to Entity Framework Core's runtime model. It declares
 * five properties with a primary key on Id, three indexes, and two optional relationships: one to
 * Person and one to SRSubscription. Each relationship has an inverse Subscribers collection on the
 * subscription side. Create must run first, because both CreateForeignKey methods look up its
 * properties by name. They also need the principal types to already have a key on Id.
 * CreateAnnotations then maps the type to the SRSubscriptionPerson table.
 */
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ValueGeneration;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel {
    [EntityFrameworkInternal]
    public class SRSubscriptionPersonEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts match what this method and the two foreign-key methods add to this type,
            // so adding a property, index, navigation or relationship means changing them as well.
            // With this tracking strategy the entity must raise property-changing and
            // property-changed notifications, and EF keeps original values for change detection.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SRSubscriptionPerson",
                typeof(SRSubscriptionPerson),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id comes from the base DataEntity and is read and written through its private id
            // field, not through the property setter. The database assigns it on insert. The
            // sentinel of 0 marks a new entity as not yet having an Id. Changing Id after the
            // entity is saved makes SaveChanges throw.
            var Id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // PersonId is nullable, so a row can exist without a person; this matches required:
            // false in CreateForeignKey1.
            var PersonId = runtimeEntityType.AddProperty(
                "PersonId",
                typeof(long?),
                propertyInfo: typeof(SRSubscriptionPerson).GetProperty("PersonId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRSubscriptionPerson).GetField("<PersonId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var SubscriptionId = runtimeEntityType.AddProperty(
                "SubscriptionId",
                typeof(long?),
                propertyInfo: typeof(SRSubscriptionOption).GetProperty("SubscriptionId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRSubscriptionOption).GetField("<SubscriptionId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // SyncId gets a unique index below, so two rows cannot hold the same non-null SyncId.
            var SyncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var SyncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The enum value stored as 0 is the one EF compares against to decide that SyncStatus
            // was never set.
            SyncStatus.SetSentinelFromProviderValue(0);

            // The key is Id alone, even though the pair of foreign keys is also unique.
            var key = runtimeEntityType.AddKey(
                new[] { Id });
            runtimeEntityType.SetPrimaryKey(key);

            // This separate PersonId index serves lookups by person alone. The composite index
            // below starts with SubscriptionId, so it cannot serve those lookups.
            var index = runtimeEntityType.AddIndex(
                new[] { PersonId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { SyncId },
                unique: true);

            // This index stops one person from joining the same subscription twice. For example, a
            // second row with SubscriptionId 7 and PersonId 42 is rejected.
            var index1 = runtimeEntityType.AddIndex(
                new[] { SubscriptionId, PersonId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links PersonId to the principal's Id key. FindKey returns null if that key was not
        /// created. With ClientNoAction, deleting a Person makes EF neither delete these rows nor
        /// null their PersonId. Only the dependent-side Person navigation is added; Person gets no
        /// inverse collection here.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PersonId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.ClientNoAction,
                required: false);

            var person = declaringEntityType.AddNavigation("Person",
                runtimeForeignKey,
                onDependent: true,
                typeof(Person),
                propertyInfo: typeof(SRSubscriptionPerson).GetProperty("Person", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRSubscriptionPerson).GetField("person", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links SubscriptionId to the subscription's Id with the same ClientNoAction delete rule.
        /// Unlike CreateForeignKey1, it adds navigations on both ends of the relationship.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SubscriptionId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.ClientNoAction);

            var subscription = declaringEntityType.AddNavigation("Subscription",
                runtimeForeignKey,
                onDependent: true,
                typeof(SRSubscription),
                propertyInfo: typeof(SRSubscriptionOption).GetProperty("Subscription", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRSubscriptionOption).GetField("subscription", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // Subscribers is the inverse collection on SRSubscription, loaded and modified through
            // its private _subscribers field.
            var subscribers = principalEntityType.AddNavigation("Subscribers",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<SRSubscriptionPerson>),
                propertyInfo: typeof(SRSubscription).GetProperty("Subscribers", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRSubscription).GetField("_subscribers", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// The null entries mean the type is mapped to no function, SQL query or view, and to no
        /// explicit schema. That leaves only the SRSubscriptionPerson table in the provider's
        /// default schema.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "SRSubscriptionPerson");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
