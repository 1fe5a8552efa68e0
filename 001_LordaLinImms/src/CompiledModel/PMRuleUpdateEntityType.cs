/*
 * Registers PMRuleUpdate in an Entity Framework Core runtime model as a derived type that is
 * stored in the EntityUpdate table and told apart by the DTYPE discriminator value PMRuleUpdate.
 * Create adds only the nullable RuleId column and its index; the key comes from the base entity
 * type passed in. CreateForeignKey1 then links RuleId to a PMRule with cascading delete.
 * CreateAnnotations sets the table mapping before calling the optional Customize hook.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public partial class PMRuleUpdateEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // keyCount is 0 because the key is inherited from baseEntityType. Rows whose DTYPE
            // column holds PMRuleUpdate are read back as this type.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.PMRuleUpdate",
                typeof(LordaLin.Imms.Data.Entities.PMRuleUpdate),
                baseEntityType,
                sharedClrType: false,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyCount: 1,
                navigationCount: 1,
                foreignKeyCount: 1,
                unnamedIndexCount: 1,
                keyCount: 0,
                discriminatorProperty: "DTYPE",
                discriminatorValue: "PMRuleUpdate");

            // RuleId is declared on this type itself; null means the update is not linked to any
            // rule.
            var ruleId = runtimeEntityType.AddProperty(
                "RuleId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.PMRuleUpdate).GetProperty("RuleId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.PMRuleUpdate).GetField("<RuleId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var index = runtimeEntityType.AddIndex(
                new[] { ruleId });

            return runtimeEntityType;
        }

        /// <summary>
        /// Deleting a PMRule cascades to its PMRuleUpdate rows. The foreign key stays optional
        /// because RuleId is nullable. Only the dependent gets a Rule navigation, backed by the
        /// rule field, and PMRule gets no inverse collection here.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("RuleId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: false);

            var rule = declaringEntityType.AddNavigation("Rule",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.PMRule),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.PMRuleUpdate).GetProperty("Rule", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.PMRuleUpdate).GetField("rule", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: false);
            return runtimeForeignKey;
        }

        /// <summary>
        /// EntityUpdate is the table whose DTYPE column marks which rows belong to this type.
        /// Customize runs after all the annotations are set.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "EntityUpdate");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);

            Customize(runtimeEntityType);
        }

        static partial void Customize(RuntimeEntityType runtimeEntityType);
    }
}
