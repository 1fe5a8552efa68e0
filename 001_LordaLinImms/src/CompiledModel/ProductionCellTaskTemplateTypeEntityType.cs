/*
 * Builds the runtime EF Core metadata for the ProductionCellTaskTemplateType entity, a link row
 * with optional references to a ProductionCell and a TaskTemplateType. Create registers the entity
 * with its five properties, its primary key and its three indexes, and returns it.
 * CreateForeignKey1 and CreateForeignKey2 then attach the two relationships and their
 * dependent-side navigations, and CreateAnnotations maps the entity to a table. The foreign-key
 * methods look up this entity's FK properties and the principal's Id key by name, so they work
 * only after Create has run for this type and for both principal types.
 */
namespace LordaLin.Imms.CompiledModel
{
  [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
  public class ProductionCellTaskTemplateTypeEntityType
  {
    /// <summary>
    /// Registers the entity type on the model and returns it for the foreign-key and annotation
    /// steps. Because of the notification-based tracking strategy, EF expects the CLR type to raise
    /// property-changing and property-changed events instead of taking snapshots, while still
    /// keeping original values for updates.
    /// </summary>
    public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
    {
      // The counts size the type's member storage. propertyCount 5, navigationCount 2,
      // foreignKeyCount 2, unnamedIndexCount 3 and keyCount 1 each match the calls in this class,
      // so adding or removing a member here means updating its count too.
      var runtimeEntityType = model.AddEntityType(
          "LordaLin.Imms.Data.Entities.ProductionCellTaskTemplateType",
          typeof(LordaLin.Imms.Data.Entities.ProductionCellTaskTemplateType),
          baseEntityType,
          sharedClrType: false,
          changeTrackingStrategy: Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
          indexerPropertyInfo: null,
          propertyBag: false,
          discriminatorProperty: null,
          discriminatorValue: null,
          derivedTypesCount: 0,
          propertyCount: 5,
          complexPropertyCount: 0,
          navigationCount: 2,
          skipNavigationCount: 0,
          servicePropertyCount: 0,
          foreignKeyCount: 2,
          unnamedIndexCount: 3,
          namedIndexCount: 0,
          keyCount: 1,
          triggerCount: 0);

      // Id is declared on the DataEntity base class, which is why the reflection lookup targets
      // that class with DeclaredOnly. The store generates it on insert. A value of 0 is the
      // sentinel for "not yet assigned", so a new entity with Id 0 gets a generated key, and
      // changing Id after it has been saved throws.
      var id = runtimeEntityType.AddProperty(
          "Id",
          typeof(long),
          propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("Id", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance),
          fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("id", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance),
          propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
          valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
          afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
          sentinel: 0L);
      // Nullable FK to ProductionCell, bound to the auto-property's compiler-generated backing
      // field. Field access mode makes EF read and write that field directly rather than going
      // through the property.
      var productionCellId = runtimeEntityType.AddProperty(
          "ProductionCellId",
          typeof(long?),
          propertyInfo: typeof(LordaLin.Imms.Data.Entities.ProductionCellTaskTemplateType).GetProperty("ProductionCellId", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance),
          fieldInfo: typeof(LordaLin.Imms.Data.Entities.ProductionCellTaskTemplateType).GetField("<ProductionCellId>k__BackingField", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance),
          propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
          nullable: true);
      // SyncId also comes from DataEntity; it is kept in a variable because the unique index below
      // is built on it.
      var syncId = runtimeEntityType.AddProperty(
          "SyncId",
          typeof(long?),
          propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance),
          fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncId", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance),
          propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
          nullable: true);
      // SyncStatus is not kept in a variable because no key or index uses it. Its sentinel is set
      // from provider value 0, so the enum value stored as 0 counts as the property's unset value.
      runtimeEntityType.AddProperty(
          "SyncStatus",
          typeof(LordaLin.Imms.Data.DataSyncStatus),
          propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance),
          fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncStatus", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance),
          propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field).SetSentinelFromProviderValue((object)0);
      // Nullable FK to TaskTemplateType, mapped the same way as ProductionCellId.
      var taskTemplateTypeId = runtimeEntityType.AddProperty(
          "TaskTemplateTypeId",
          typeof(long?),
          propertyInfo: typeof(LordaLin.Imms.Data.Entities.ProductionCellTaskTemplateType).GetProperty("TaskTemplateTypeId", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance),
          fieldInfo: typeof(LordaLin.Imms.Data.Entities.ProductionCellTaskTemplateType).GetField("<TaskTemplateTypeId>k__BackingField", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance),
          propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
          nullable: true);

      // Primary key on Id alone; the principal-side lookups in the FK methods depend on keys like
      // this one already existing.
      var key = runtimeEntityType.AddKey(
          new[] { id });
      runtimeEntityType.SetPrimaryKey(key);

      // Non-unique index on the ProductionCellId FK column. Many rows may point at the same cell.
      var index = runtimeEntityType.AddIndex(
          new[] { productionCellId },
          name: null,
          unique: false);

      // Unique index on SyncId, the only unique index on this type.
      var index0 = runtimeEntityType.AddIndex(
          new[] { syncId },
          name: null,
          unique: true);

      // Non-unique index on the TaskTemplateTypeId FK column, matching the one on
      // ProductionCellId.
      var index1 = runtimeEntityType.AddIndex(
          new[] { taskTemplateTypeId },
          name: null,
          unique: false);

      // This instance is what CreateForeignKey1/2 receive as declaringEntityType and what
      // CreateAnnotations takes.
      return runtimeEntityType;
    }

    /// <summary>
    /// Links ProductionCellId to the principal's Id key. required: false matches the nullable
    /// column, so a row may exist with no cell. Cascade means deleting a ProductionCell also
    /// deletes its linked rows. FindKey only finds the key added by the principal's own Create, so
    /// that call must already have run.
    /// </summary>
    public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
    {
      var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ProductionCellId") },
          principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
          principalEntityType,
          deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
          unique: false, required: false, requiredDependent: false, ownership: false);

      // Adds the ProductionCell reference navigation on the dependent side, backed by the
      // _productionCell field so EF sets it without calling the property setter.
      var productionCell = declaringEntityType.AddNavigation("ProductionCell",
          runtimeForeignKey,
          onDependent: true,
          typeof(LordaLin.Imms.Data.Entities.ProductionCell),
          propertyInfo: typeof(LordaLin.Imms.Data.Entities.ProductionCellTaskTemplateType).GetProperty("ProductionCell", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance),
          fieldInfo: typeof(LordaLin.Imms.Data.Entities.ProductionCellTaskTemplateType).GetField("_productionCell", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance),
          propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

      return runtimeForeignKey;
    }

    /// <summary>
    /// Same shape as CreateForeignKey1, but for TaskTemplateTypeId. The relationship is optional,
    /// and deleting a TaskTemplateType cascades to its linked rows.
    /// </summary>
    public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
    {
      var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("TaskTemplateTypeId") },
          principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
          principalEntityType,
          deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
          unique: false, required: false, requiredDependent: false, ownership: false);

      // Reference navigation to TaskTemplateType, backed by the _taskTemplateType field and
      // accessed by EF through that field.
      var taskTemplateType = declaringEntityType.AddNavigation("TaskTemplateType",
          runtimeForeignKey,
          onDependent: true,
          typeof(LordaLin.Imms.Data.Entities.TaskTemplateType),
          propertyInfo: typeof(LordaLin.Imms.Data.Entities.ProductionCellTaskTemplateType).GetProperty("TaskTemplateType", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance),
          fieldInfo: typeof(LordaLin.Imms.Data.Entities.ProductionCellTaskTemplateType).GetField("_taskTemplateType", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance),
          propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

      return runtimeForeignKey;
    }

    /// <summary>
    /// Maps the entity to the ProductionCellTaskTemplateType table in the provider's default
    /// schema. The null function, SQL query and view annotations give it no function, query or view
    /// mapping.
    /// </summary>
    public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
    {
      runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
      runtimeEntityType.AddAnnotation("Relational:Schema", null);
      runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
      runtimeEntityType.AddAnnotation("Relational:TableName", "ProductionCellTaskTemplateType");
      runtimeEntityType.AddAnnotation("Relational:ViewName", null);
      runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
    }
  }
}
