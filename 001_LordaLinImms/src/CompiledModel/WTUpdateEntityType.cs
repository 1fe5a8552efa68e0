/*
 * Adds WTUpdate to the EF Core runtime model as a type told apart by the DTYPE discriminator value
 * WTUpdate. It declares no properties, keys, foreign keys or indexes of its own. Its annotations
 * map it to the EntityUpdate table, with every other relational setting left null. Create must run
 * before CreateAnnotations, which annotates the entity type that Create returned.
 */
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using WTUpdate = LordaLin.Imms.Data.Entities.WTUpdate;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class WTUpdateEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.WTUpdate",
                typeof(WTUpdate),
                baseEntityType,
                sharedClrType: false,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyBag: false,
                discriminatorProperty: "DTYPE",
                discriminatorValue: "WTUpdate",
                derivedTypesCount: 0,
                propertyCount: 0,
                complexPropertyCount: 0,
                navigationCount: 1,
                skipNavigationCount: 0,
                servicePropertyCount: 0,
                foreignKeyCount: 0,
                unnamedIndexCount: 0,
                namedIndexCount: 0,
                keyCount: 0,
                triggerCount: 0);

            return runtimeEntityType;
        }

        /// <summary>
        /// Only the table name is given a value, so the type maps to the EntityUpdate table with no
        /// explicit schema, view, function or SQL query.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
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
