using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ValueGeneration;

#pragma warning disable 219, 162

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// This is the compiled-model entry for DeletedPMTask. It shares the DeletedTask table with
    /// DeletedDeviceTask and uses DTYPE value "DeletedPMTask".
    /// </summary>
    [EntityFrameworkInternal]
    public class DeletedPMTaskEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // No key is declared here because it is inherited through baseEntityType. The entity
            // must raise property changing and changed notifications, since EF tracks it through
            // them and keeps the original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DeletedPMTask",
                typeof(global::LordaLin.Imms.Data.Entities.DeletedPMTask),
                baseEntityType,
                changeTrackingStrategy: Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                discriminatorProperty: "DTYPE",
                discriminatorValue: "DeletedPMTask",
                propertyCount: 3,
                navigationCount: 3,
                foreignKeyCount: 3,
                unnamedIndexCount: 3,
                keyCount: 0);

            // ContractId and DeviceId come from the shared DeletedImmsTask class. They are mapped
            // again here with the same settings as in DeletedDeviceTaskEntityType, because both
            // types write the same columns of DeletedTask.
            var contractId = runtimeEntityType.AddProperty(
                "ContractId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeletedImmsTask).GetProperty("ContractId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeletedImmsTask).GetField("<ContractId>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnUpdateSometimes,
                sentinel: null,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                beforeSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

            // DeviceId is optional; null means the deleted task refers to no device.
            var deviceId = runtimeEntityType.AddProperty(
                "DeviceId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeletedImmsTask).GetProperty("DeviceId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeletedImmsTask).GetField("<DeviceId>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnUpdateSometimes,
                sentinel: null,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                beforeSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

            // PmRuleId is declared on DeletedPMTask only. DeletedDeviceTask rows in the same table
            // leave it unset.
            var pmRuleId = runtimeEntityType.AddProperty(
                "PmRuleId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeletedPMTask).GetProperty("PmRuleId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeletedPMTask).GetField("<PmRuleId>k__BackingField", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                sentinel: null,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                beforeSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

            // The indexes are non-unique because any number of deleted tasks can share a contract,
            // device or PM rule.
            runtimeEntityType.AddIndex(
                new[] { contractId },
                unique: false);
            runtimeEntityType.AddIndex(
                new[] { deviceId },
                unique: false);
            runtimeEntityType.AddIndex(
                new[] { pmRuleId },
                unique: false);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // This is an optional link: ContractId may be null. If the contract is removed, its
            // deleted PM tasks are removed with it.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ContractId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false,
                requiredDependent: false,
                ownership: false,
                unique: false);

            // EF sets the private field contract directly instead of going through the Contract
            // property. The navigation loads only when requested.
            var contract = declaringEntityType.AddNavigation("Contract",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Contract),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeletedImmsTask).GetProperty("Contract", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeletedImmsTask).GetField("contract", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                eagerLoaded: false);

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Device removal also cascades to these rows, and DeviceId may be null.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false,
                requiredDependent: false,
                ownership: false,
                unique: false);

            // This navigation is backed by the private field device, which must keep that name.
            var device = declaringEntityType.AddNavigation("Device",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Device),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeletedImmsTask).GetProperty("Device", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeletedImmsTask).GetField("device", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                eagerLoaded: false);

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Unlike the SR task rule of DeletedDeviceTask, which is set to null, this
            // relationship cascades: removing a PM rule deletes its deleted PM tasks.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PmRuleId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false,
                requiredDependent: false,
                ownership: false,
                unique: false);

            // This navigation is backed by the private field pmRule on DeletedPMTask and is not
            // eager-loaded.
            var pmRule = declaringEntityType.AddNavigation("PmRule",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.PMRule),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeletedPMTask).GetProperty("PmRule", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeletedPMTask).GetField("pmRule", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                eagerLoaded: false);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table is shared with DeletedDeviceTask, so a table-name change must be made in
            // both types.
            runtimeEntityType.AddAnnotation("Relational:TableName", "DeletedTask");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
