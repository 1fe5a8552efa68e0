/*
 * Adds the relationship between DeviceIncompliance and Device to EF Core's runtime model and sets
 * how DeviceIncompliance maps to its table. CreateForeignKey1 expects the declaring type to
 * already have a DeviceId property and the Device type to have its Id key. CreateAnnotations
 * places the type in the DeviceIncompliance table under a table-per-hierarchy strategy.
 */
using System.Collections.Generic;
using System.Reflection;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable 219, 612, 618
#nullable enable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public partial class DeviceIncomplianceEntityType
    {
        /// <summary>
        /// Ties DeviceId to Device's Id key. With SetNull, deleting a Device clears DeviceId on its
        /// incompliances instead of deleting them, which requires DeviceId to accept null.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            var device = declaringEntityType.AddNavigation("Device", runtimeForeignKey, onDependent: true, typeof(Device), propertyInfo: typeof(DeviceIncompliance).GetProperty("Device", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), fieldInfo: typeof(DeviceIncompliance).GetField("device", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), eagerLoaded: false);

            // Device gets the inverse Incompliances collection through its incompliances field, so
            // incompliances can be reached from the device as well.
            var incompliances = principalEntityType.AddNavigation("Incompliances", runtimeForeignKey, onDependent: false, typeof(ICollection<DeviceIncompliance>), propertyInfo: typeof(Device).GetProperty("Incompliances", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), fieldInfo: typeof(Device).GetField("incompliances", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), eagerLoaded: false);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // TPH stores DeviceIncompliance and any types derived from it in the single
            // DeviceIncompliance table named below.
            runtimeEntityType.AddAnnotation("Relational:MappingStrategy", "TPH");
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "DeviceIncompliance");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
