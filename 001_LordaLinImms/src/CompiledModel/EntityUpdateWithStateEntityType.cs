/*
 * Builds Entity Framework Core runtime metadata for EntityUpdateWithState, a derived entity stored
 * in the shared EntityUpdate table. Rows of this type carry the discriminator value
 * "EntityUpdateWithState" in the DTYPE column. Create adds only the StateUpdateId property and its
 * index, and the other columns come from the base type passed in. CreateForeignKey1 then links
 * StateUpdateId to the principal's Id key and adds the StateUpdate navigation, so it can run only
 * after Create has run for both this type and the principal.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class EntityUpdateWithStateEntityType
    {
        /// <summary>
        /// The properties and key are inherited from baseEntityType, so this call declares one
        /// property and no key. derivedTypesCount is 1, meaning one further type derives from this
        /// one.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.EntityUpdateWithState",
                typeof(global::LordaLin.Imms.Data.Entities.EntityUpdateWithState),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                discriminatorProperty: "DTYPE",
                discriminatorValue: "EntityUpdateWithState",
                derivedTypesCount: 1,
                propertyCount: 1,
                navigationCount: 1,
                foreignKeyCount: 1,
                unnamedIndexCount: 1);

            // StateUpdateId is nullable, so an update row need not point at any state update.
            var stateUpdateId = runtimeEntityType.AddProperty(
                "StateUpdateId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityUpdateWithState).GetProperty("StateUpdateId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityUpdateWithState).GetField("<StateUpdateId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true);

            // The index is non-unique because many update rows may reference the same state
            // update.
            runtimeEntityType.AddIndex(
                new[] { stateUpdateId },
                name: null,
                unique: false);

            return runtimeEntityType;
        }

        /// <summary>
        /// FindProperty and FindKey look up members that the Create calls have already added, so
        /// call this only after both entity types exist. With Cascade delete, removing a principal
        /// row also removes every EntityUpdateWithState row whose StateUpdateId points at it.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(
            global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType,
            global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(
                new[] { declaringEntityType.FindProperty("StateUpdateId")! },
                principalEntityType.FindKey([principalEntityType.FindProperty("Id")!])!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            // The StateUpdate navigation sits on the dependent side and exposes the referenced
            // StateUpdateRecord, read through its backing field.
            var stateUpdate = declaringEntityType.AddNavigation("StateUpdate",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.StateUpdateRecord),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityUpdateWithState).GetProperty("StateUpdate", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityUpdateWithState).GetField("<StateUpdate>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField);

            return runtimeForeignKey;
        }

        /// <summary>
        /// The table name is EntityUpdate rather than the type's own name, so this type shares the
        /// base type's table and is told apart by DTYPE.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "EntityUpdate");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
