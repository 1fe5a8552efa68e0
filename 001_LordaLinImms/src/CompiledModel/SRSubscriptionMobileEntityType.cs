/*
 * Describes to Entity Framework Core, in its runtime metadata form, how SRSubscriptionMobile rows
 * are mapped, and these pieces are meant to be called in a fixed order. Create registers the
 * entity type with its five scalar properties, its primary key and three indexes.
 * CreateForeignKey1 and CreateForeignKey2 then link the PersonId and SrId columns to the Id keys
 * of the Person and SR entity types and attach the navigations on both ends. CreateAnnotations
 * maps the type to its table. The foreign-key methods look properties up by name, so Create must
 * already have run on this type and on each principal type.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class SRSubscriptionMobileEntityType
    {
        /// <summary>
        /// The baseEntityType argument is passed straight through, so the caller decides whether
        /// this type sits in an inheritance hierarchy.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The counts size the metadata collections up front and must equal what is added
            // below: 5 properties, 1 key, 3 indexes here, plus 2 foreign keys and 2 navigations
            // added by the CreateForeignKey methods. The change-tracking strategy requires the
            // entity to raise property-changing and property-changed notifications, while original
            // values are still kept for detecting changes.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SRSubscriptionMobile",
                typeof(global::LordaLin.Imms.Data.Entities.SRSubscriptionMobile),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id, SyncId and SyncStatus are read from the shared DataEntity base class and not
            // from SRSubscriptionMobile itself. With Field access mode, EF reads and writes the
            // private id field directly and skips the property accessors. A value of 0 is treated
            // as "not set", so a new row with Id 0 gets a generated key on insert. Changing Id
            // after the row is saved throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                sentinel: 0L);

            // PersonId and SrId use the compiler-named backing fields of auto-properties. That
            // name must match exactly, or GetField returns null. Their sentinel of 0 marks a
            // foreign key with no value yet.
            var personId = runtimeEntityType.AddProperty(
                "PersonId",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRSubscriptionMobile).GetProperty("PersonId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRSubscriptionMobile).GetField("<PersonId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: 0L);

            var srId = runtimeEntityType.AddProperty(
                "SrId",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRSubscriptionMobile).GetProperty("SrId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRSubscriptionMobile).GetField("<SrId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: 0L);

            // SyncId is the only nullable column here, so its sentinel is null rather than 0.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // The sentinel is given as the stored value 0 and turned into a DataSyncStatus through
            // the property's value conversion, instead of being written as an enum value.
            syncStatus.SetSentinelFromProviderValue(0);

            // The key is built from the Id property found by name. FindProperty returns null for
            // an unknown name, and the null-forgiving operator only hides that, so this must run
            // after Id has been added.
            static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeKey CreatePrimaryKey(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
            {
                var key = runtimeEntityType.AddKey(
                    new[] { runtimeEntityType.FindProperty("Id")! });
                runtimeEntityType.SetPrimaryKey(key);
                return key;
            }

            var key = CreatePrimaryKey(runtimeEntityType);

            // This index on PersonId is not unique, so one person can appear on many rows.
            var index = runtimeEntityType.AddIndex(
                new[] { runtimeEntityType.FindProperty("PersonId")! });

            // Being unique, this index allows each non-null SyncId value on at most one row.
            var index0 = runtimeEntityType.AddIndex(
                new[] { runtimeEntityType.FindProperty("SyncId")! },
                unique: true);

            // This composite unique index puts SrId first and allows each pairing once. For
            // example, SrId 7 with PersonId 3 can exist on one row only, while SrId 7 with
            // PersonId 4 is a separate, allowed row.
            var index1 = runtimeEntityType.AddIndex(
                new[] { runtimeEntityType.FindProperty("SrId")!, runtimeEntityType.FindProperty("PersonId")! },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// The principal type must already have a key made of exactly its Id property, because
        /// FindKey is looked up by that property list. Being required means PersonId must point at
        /// an existing principal. Since unique is false, one principal can have many dependents.
        /// ClientNoAction means EF does not cascade deletes or null out foreign keys on tracked
        /// dependents when the principal is deleted.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PersonId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.ClientNoAction,
                required: true,
                unique: false);

            // The reference navigation sits on the dependent side and is backed by the private
            // person field.
            var person = declaringEntityType.AddNavigation("Person",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Person),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRSubscriptionMobile).GetProperty("Person", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRSubscriptionMobile).GetField("person", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                eagerLoaded: false);

            // The inverse collection is registered on the principal type, using its
            // srSubscriptionMobiles field. Both navigations share runtimeForeignKey, so fixing up
            // one end keeps the other in step.
            var srSubscriptionMobiles = principalEntityType.AddNavigation("SrSubscriptionMobiles",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.SRSubscriptionMobile>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Person).GetProperty("SrSubscriptionMobiles", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Person).GetField("srSubscriptionMobiles", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                eagerLoaded: false);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Uses the same rules as CreateForeignKey1, but for SrId: it is required, non-unique and
        /// ClientNoAction, and it needs the principal's Id key to exist already.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SrId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.ClientNoAction,
                required: true,
                unique: false);

            // The reference navigation Sr on the dependent side is backed by the private sr field.
            var sr = declaringEntityType.AddNavigation("Sr",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.SR),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRSubscriptionMobile).GetProperty("Sr", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRSubscriptionMobile).GetField("sr", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                eagerLoaded: false);

            // On the principal side, the collection of these rows is named
            // PersonNotificationSubscribers and is backed by the personNotificationSubscribers
            // field.
            var personNotificationSubscribers = principalEntityType.AddNavigation("PersonNotificationSubscribers",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.SRSubscriptionMobile>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SR).GetProperty("PersonNotificationSubscribers", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SR).GetField("personNotificationSubscribers", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                eagerLoaded: false);

            return runtimeForeignKey;
        }

        /// <summary>
        /// The null annotations state that the type maps to no function, SQL query or view, and has
        /// no explicit schema, so the table lookup uses the provider's default schema.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "SRSubscriptionMobile");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
