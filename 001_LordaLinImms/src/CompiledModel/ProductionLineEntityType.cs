/*
 * Builds the runtime EF Core metadata for ProductionLine, a standalone entity with no foreign keys
 * or navigations. Create registers the type with five properties, a primary key on Id and a unique
 * index on SyncId, and returns it; CreateAnnotations then maps it to the ProductionLine table. Id,
 * SyncId and SyncStatus are taken from the DataEntity base class, while Description and Name are
 * declared on ProductionLine itself.
 */
namespace LordaLin.Imms.CompiledModel
{
  [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
  public class ProductionLineEntityType
  {
    /// <summary>
    /// Registers the type and returns it for CreateAnnotations. With notification tracking, EF
    /// relies on the CLR type's property-change events. The counts (5 properties, 1 key, 1 unnamed
    /// index, no FKs or navigations) match the calls below and must change along with them.
    /// </summary>
    public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
    {
      var runtimeEntityType = model.AddEntityType(
          "LordaLin.Imms.Data.Entities.ProductionLine",
          typeof(LordaLin.Imms.Data.Entities.ProductionLine),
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
          navigationCount: 0,
          skipNavigationCount: 0,
          servicePropertyCount: 0,
          foreignKeyCount: 0,
          unnamedIndexCount: 1,
          namedIndexCount: 0,
          keyCount: 1,
          triggerCount: 0);

      // Store-generated key from DataEntity. 0 is the sentinel for "not yet assigned", so an
      // insert with Id 0 gets a generated value, and changing Id after a save throws.
      var id = runtimeEntityType.AddProperty(
          "Id",
          typeof(long),
          propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("Id", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance),
          fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("id", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance),
          propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
          valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
          afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
          sentinel: 0L);
      // Optional text with a maximum length of 8000, read and written through the _description
      // field.
      var description = runtimeEntityType.AddProperty(
          "Description",
          typeof(string),
          propertyInfo: typeof(LordaLin.Imms.Data.Entities.ProductionLine).GetProperty("Description", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance),
          fieldInfo: typeof(LordaLin.Imms.Data.Entities.ProductionLine).GetField("_description", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance),
          propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
          nullable: true,
          maxLength: 8000);
      // Name is nullable and, unlike Description, has no maxLength set, so its column size is left
      // to the provider's default.
      var name = runtimeEntityType.AddProperty(
          "Name",
          typeof(string),
          propertyInfo: typeof(LordaLin.Imms.Data.Entities.ProductionLine).GetProperty("Name", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance),
          fieldInfo: typeof(LordaLin.Imms.Data.Entities.ProductionLine).GetField("_name", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance),
          propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
          nullable: true);
      // Kept in a variable only so that the unique index below can be built on it.
      var syncId = runtimeEntityType.AddProperty(
          "SyncId",
          typeof(long?),
          propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance),
          fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncId", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance),
          propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
          nullable: true);
      // The sentinel comes from provider value 0, so the enum value stored as 0 is treated as
      // SyncStatus's unset value.
      runtimeEntityType.AddProperty(
          "SyncStatus",
          typeof(LordaLin.Imms.Data.DataSyncStatus),
          propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance),
          fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncStatus", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance),
          propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field).SetSentinelFromProviderValue((object)0);

      // Primary key on Id alone.
      var key = runtimeEntityType.AddKey(
          new[] { id });
      runtimeEntityType.SetPrimaryKey(key);

      // Unique index on SyncId, the only index on this type.
      var index = runtimeEntityType.AddIndex(
          new[] { syncId },
          name: null,
          unique: true);

      return runtimeEntityType;
    }

    /// <summary>
    /// Maps to the ProductionLine table in the provider's default schema, with no function, SQL
    /// query or view mapping.
    /// </summary>
    public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
    {
      runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
      runtimeEntityType.AddAnnotation("Relational:Schema", null);
      runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
      runtimeEntityType.AddAnnotation("Relational:TableName", "ProductionLine");
      runtimeEntityType.AddAnnotation("Relational:ViewName", null);
      runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
    }
  }
}
