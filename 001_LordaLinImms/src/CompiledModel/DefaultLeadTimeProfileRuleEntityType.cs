/*
 * Builds the runtime Entity Framework Core metadata for the DefaultLeadTimeProfileRule entity, so
 * the model can be loaded without scanning the entity classes by reflection at startup. Create
 * registers the scalar properties, the primary key and the indexes on a RuntimeModel. The three
 * CreateForeignKey methods then link that entity to its principals by looking up properties by
 * name. CreateAnnotations attaches the relational table mapping. The foreign-key methods can only
 * run after Create has added this type's properties and after each principal type exists with its
 * Id key, because they resolve both sides through FindProperty and FindKey.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Marks the class as internal Entity Framework infrastructure, so code outside the model setup
    /// should not call it directly.
    /// </summary>
    [EntityFrameworkInternal]
    public class DefaultLeadTimeProfileRuleEntityType
    {
        /// <summary>
        /// Adds the entity type to the model and returns it so the caller can pass it to the
        /// foreign-key and annotation methods. The counts passed to AddEntityType size the metadata
        /// collections ahead of time. Each property is bound to both its CLR property and its
        /// backing field, and PropertyAccessMode.Field makes EF read and write the field rather
        /// than the property accessor. baseEntityType is left null unless the caller supplies a
        /// parent type.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DefaultLeadTimeProfileRule",
                typeof(LordaLin.Imms.Data.Entities.DefaultLeadTimeProfileRule),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 8,
                navigationCount: 4,
                foreignKeyCount: 3,
                unnamedIndexCount: 4,
                keyCount: 1);

            // Id is declared on the shared DataEntity base class, not on the rule class. With
            // ValueGenerated.OnAdd and a sentinel of 0L, an Id still equal to 0 at insert counts
            // as unset, so the database supplies the value; a nonzero Id is sent as given.
            // PropertySaveBehavior.Throw makes SaveChanges throw if a saved entity's key is
            // changed.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                sentinel: 0L);

            // Nullable foreign key to a DeviceState row. Its backing field is the
            // compiler-generated field of an auto-property, so the field name must match the
            // auto-property name exactly or the lookup returns null.
            var fromStateId = runtimeEntityType.AddProperty(
                "FromStateId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DefaultLeadTimeProfileRule).GetProperty("FromStateId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DefaultLeadTimeProfileRule).GetField("<FromStateId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Non-nullable int whose sentinel is 0, so EF treats 0 as the CLR default when
            // deciding whether a value was set.
            var leadTimeDays = runtimeEntityType.AddProperty(
                "LeadTimeDays",
                typeof(int),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DefaultLeadTimeProfileRule).GetProperty("LeadTimeDays", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DefaultLeadTimeProfileRule).GetField("leadTimeDays", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0);

            // Nullable foreign key to the owning DefaultLeadTimeProfile, also backed by an
            // auto-property field.
            var leadTimeProfileId = runtimeEntityType.AddProperty(
                "LeadTimeProfileId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DefaultLeadTimeProfileRule).GetProperty("LeadTimeProfileId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DefaultLeadTimeProfileRule).GetField("<LeadTimeProfileId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Nullable sync identifier inherited from DataEntity; the unique index added below
            // applies to it.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncStatus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel is given as the stored provider value 0 rather than as an enum member,
            // so an enum value that maps to 0 counts as the default.
            syncStatus.SetSentinelFromProviderValue(0);

            var toStateId = runtimeEntityType.AddProperty(
                "ToStateId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DefaultLeadTimeProfileRule).GetProperty("ToStateId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DefaultLeadTimeProfileRule).GetField("<ToStateId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // A nullable LeadTimeType enum stored as a string column (providerPropertyType
            // string), so renaming an enum member changes the stored text.
            var type = runtimeEntityType.AddProperty(
                "Type",
                typeof(LordaLin.Imms.Client.LeadTimeType?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DefaultLeadTimeProfileRule).GetProperty("Type", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DefaultLeadTimeProfileRule).GetField("type", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            // Single-column primary key on Id; the foreign-key methods find principal keys the
            // same way, through the Id property.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Non-unique index on FromStateId; the next two blocks index LeadTimeProfileId and
            // SyncId, and a fourth covers ToStateId, one for each foreign-key column.
            var index = runtimeEntityType.AddIndex(
                new[] { fromStateId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { leadTimeProfileId });

            // Unique index, so the database rejects a second row that carries the same SyncId
            // value.
            var index1 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            var index2 = runtimeEntityType.AddIndex(
                new[] { toStateId });

            return runtimeEntityType;
        }

        /// <summary>
        /// Links FromStateId to the principal's Id key. The relationship is optional (required
        /// false), so a rule may have no from-state. Cascade delete removes the rule when its
        /// referenced state row is deleted. The FromState navigation is added only on the dependent
        /// side, so the principal gets no collection of rules.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("FromStateId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: false);

            // Dependent-side reference navigation typed as DeviceState, backed by the fromState
            // field.
            var fromState = declaringEntityType.AddNavigation("FromState",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.DeviceState),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DefaultLeadTimeProfileRule).GetProperty("FromState", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DefaultLeadTimeProfileRule).GetField("fromState", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links LeadTimeProfileId to the profile's Id with cascade delete, so deleting a profile
        /// deletes its rules. Unlike the state links, this relationship gets navigations on both
        /// sides.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LeadTimeProfileId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: false);

            var leadTimeProfile = declaringEntityType.AddNavigation("LeadTimeProfile",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.DefaultLeadTimeProfile),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DefaultLeadTimeProfileRule).GetProperty("LeadTimeProfile", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DefaultLeadTimeProfileRule).GetField("leadTimeProfile", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // Collection navigation on the principal (onDependent false), binding
            // DefaultLeadTimeProfile.Rules and its rules field to this same foreign key.
            var rules = principalEntityType.AddNavigation("Rules",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<LordaLin.Imms.Data.Entities.DefaultLeadTimeProfileRule>),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DefaultLeadTimeProfile).GetProperty("Rules", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DefaultLeadTimeProfile).GetField("rules", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same shape as CreateForeignKey1 but for ToStateId and the ToState navigation. Both links
        /// point at DeviceState, and EF tells them apart by their distinct foreign-key properties.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ToStateId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: false);

            var toState = declaringEntityType.AddNavigation("ToState",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.DeviceState),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.DefaultLeadTimeProfileRule).GetProperty("ToState", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.DefaultLeadTimeProfileRule).GetField("toState", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets the relational mapping. The type maps to a table only; schema, view, function and
        /// SQL-query annotations are null, so the provider uses its default schema and no view or
        /// raw query.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name is fixed here, so renaming the entity class does not change the table
            // it reads from.
            runtimeEntityType.AddAnnotation("Relational:TableName", "DefaultLeadTimeProfileRule");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
