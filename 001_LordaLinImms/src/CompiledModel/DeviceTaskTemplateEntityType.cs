/*
 * Builds the runtime metadata for the DeviceTaskTemplate entity, whose rows are identified by the
 * value DeviceTaskTemplate in a DTYPE discriminator column and stored in the TaskTemplate table.
 * Create registers the type, and CreateAnnotations sets its table mapping.
 */
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ChangeTracking;
#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class DeviceTaskTemplateEntityType
    {
        /// <summary>
        /// No properties are added here, so the DTYPE column named as the discriminator is not
        /// declared by this method. navigationCount 1 accounts for the DeviceTypes collection that
        /// DeviceTaskTemplateDeviceTypeEntityType.CreateForeignKey1 attaches.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DeviceTaskTemplate",
                typeof(LordaLin.Imms.Data.Entities.DeviceTaskTemplate),
                baseEntityType,
                discriminatorProperty: "DTYPE",
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                discriminatorValue: (object)"DeviceTaskTemplate",
                navigationCount: 1);

            return runtimeEntityType;
        }

        /// <summary>
        /// Maps the type to the TaskTemplate table with no schema, view, function or SQL query.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "TaskTemplate");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
