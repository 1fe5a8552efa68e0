/*
 * Describes the SRCategoryDeviceType entity to Entity Framework Core as runtime metadata: six
 * properties, a primary key, three indexes, two foreign keys with their navigations, and table
 * annotations. Create must run before CreateForeignKey1 and CreateForeignKey2, because those look
 * up the CategoryId and DeviceTypeId properties it adds by name, along with the principal entity's
 * Id key. CreateAnnotations then maps the entity to its table.
 */
namespace LordaLin.Imms.CompiledModel
{
	using LordaLin.Imms.Client;
	using LordaLin.Imms.Data;
	using LordaLin.Imms.Data.Entities;
	using Microsoft.EntityFrameworkCore;
	using Microsoft.EntityFrameworkCore.ChangeTracking;
	using Microsoft.EntityFrameworkCore.Infrastructure;
	using Microsoft.EntityFrameworkCore.Metadata;
	using Microsoft.EntityFrameworkCore.Storage;
	using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
	using System.ComponentModel;
	using System.Reflection;

	[global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
	public class SRCategoryDeviceTypeEntityType
	{
		public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
		{
			// The declared counts match what this class adds: Create adds six properties, three
			// unnamed indexes and one key, and the two CreateForeignKey methods add two foreign
			// keys and two navigations. The tracking strategy requires the entity to raise both
			// changing and changed notifications, and original values are kept for comparison.
			var runtimeEntityType = model.AddEntityType(
				"LordaLin.Imms.Data.Entities.SRCategoryDeviceType",
				typeof(SRCategoryDeviceType),
				baseEntityType,
				changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
				propertyCount: 6,
				navigationCount: 2,
				foreignKeyCount: 2,
				unnamedIndexCount: 3,
				keyCount: 1);

			// Id, SyncId and SyncStatus are declared on DataEntity, so their DeclaredOnly lookups
			// search that type rather than SRCategoryDeviceType. For Id, a sentinel of 0 marks an
			// unset key that is generated on add. Throw makes any change to Id after it is saved
			// an error.
			var id = runtimeEntityType.AddProperty(
				"Id",
				typeof(long),
				propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
				fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
				valueGenerated: ValueGenerated.OnAdd,
				afterSaveBehavior: PropertySaveBehavior.Throw,
				sentinel: 0L);
			// The nullable link to the category is bound to the auto-property's backing field.
			// Save means later changes to it are written.
			var categoryId = runtimeEntityType.AddProperty(
				"CategoryId",
				typeof(long?),
				propertyInfo: typeof(SRCategoryDeviceType).GetProperty("CategoryId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
				fieldInfo: typeof(SRCategoryDeviceType).GetField("<CategoryId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
				nullable: true,
				afterSaveBehavior: PropertySaveBehavior.Save,
				sentinel: null);
			var deviceTypeId = runtimeEntityType.AddProperty(
				"DeviceTypeId",
				typeof(long?),
				propertyInfo: typeof(SRCategoryDeviceType).GetProperty("DeviceTypeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
				fieldInfo: typeof(SRCategoryDeviceType).GetField("<DeviceTypeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
				nullable: true,
				afterSaveBehavior: PropertySaveBehavior.Save,
				sentinel: null);
			// The nullable enum is stored in the database as a string, and EF reads and writes it
			// through the _enforcement field.
			var enforcement = runtimeEntityType.AddProperty(
				"Enforcement",
				typeof(SRCategoryDeviceTypeEnforcement?),
				propertyInfo: typeof(SRCategoryDeviceType).GetProperty("Enforcement", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
				fieldInfo: typeof(SRCategoryDeviceType).GetField("_enforcement", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
				providerPropertyType: typeof(string),
				sentinel: null);
			// Nullable, and kept distinct across rows by the unique index added below.
			var syncId = runtimeEntityType.AddProperty(
				"SyncId",
				typeof(long?),
				propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
				fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
				nullable: true,
				sentinel: null);
			var syncStatus = runtimeEntityType.AddProperty(
				"SyncStatus",
				typeof(DataSyncStatus),
				propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
				fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
			// The SyncStatus value whose stored form is 0 counts as the unset default.
			syncStatus.SetSentinelFromProviderValue(0);

			var key = runtimeEntityType.AddKey(
				new[] { id });
			runtimeEntityType.SetPrimaryKey(key);

			// Each foreign key column gets its own index, supporting the relationships added by
			// CreateForeignKey1 and CreateForeignKey2.
			runtimeEntityType.AddIndex(
				new[] { categoryId });

			runtimeEntityType.AddIndex(
				new[] { deviceTypeId });

			// Two rows cannot share the same SyncId.
			runtimeEntityType.AddIndex(
				new[] { syncId },
				unique: true);

			return runtimeEntityType;
		}

		public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
		{
			// CategoryId points at the principal's Id key. Cascade means deleting that category
			// also deletes its SRCategoryDeviceType rows.
			var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CategoryId")! },
				principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
				principalEntityType,
				deleteBehavior: DeleteBehavior.Cascade);

			// The navigation sits on this dependent entity, with the Category property backed by
			// the _category field. No inverse collection is added here.
			var category = declaringEntityType.AddNavigation("Category",
				runtimeForeignKey,
				onDependent: true,
				typeof(SRCategory),
				propertyInfo: typeof(SRCategoryDeviceType).GetProperty("Category", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
				fieldInfo: typeof(SRCategoryDeviceType).GetField("_category", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

			return runtimeForeignKey;
		}

		public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
		{
			// This follows the same pattern as the category key: DeviceTypeId references the
			// principal's Id, and deleting the device type cascades to these rows.
			var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceTypeId")! },
				principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
				principalEntityType,
				deleteBehavior: DeleteBehavior.Cascade);

			// Dependent-side navigation backed by _deviceType.
			var deviceType = declaringEntityType.AddNavigation("DeviceType",
				runtimeForeignKey,
				onDependent: true,
				typeof(DeviceType),
				propertyInfo: typeof(SRCategoryDeviceType).GetProperty("DeviceType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
				fieldInfo: typeof(SRCategoryDeviceType).GetField("_deviceType", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

			return runtimeForeignKey;
		}

		public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
		{
			// Null values state explicitly that there is no function, schema, SQL query or view,
			// so only the table name applies.
			runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
			runtimeEntityType.AddAnnotation("Relational:Schema", null);
			runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
			runtimeEntityType.AddAnnotation("Relational:TableName", "SRCategoryDeviceType");
			runtimeEntityType.AddAnnotation("Relational:ViewName", null);
			runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
		}
	}
}
