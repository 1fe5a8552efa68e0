/*
 * Registers the MaterializedPath type with EF Core's runtime model as a type owned by Symptom.
 * Create adds the entity type with its SymptomId key and Path value, plus a unique index on Path.
 * CreateForeignKey1 links SymptomId to the owner's Id and adds the owner-side navigation, and
 * CreateAnnotations maps the type onto the Symptom table. Create must run first, because
 * CreateForeignKey1 looks up SymptomId on the type that Create built.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class MaterializedPath5EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The "#MaterializedPath" suffix gives this shared-type entry a name of its own, so
            // the same CLR type can also be registered under Asset. The counts match what follows:
            // two properties, one foreign key, one unnamed index and one key.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.Symptom.MaterializedPath#MaterializedPath",
                typeof(LordaLin.Imms.Data.Entities.MaterializedPath),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 2,
                foreignKeyCount: 1,
                unnamedIndexCount: 1,
                keyCount: 1);

            // No CLR member is passed, so SymptomId exists only in EF's tracked state. The
            // sentinel 0 means "not yet set", and changing the value after saving throws.
            var symptomId = runtimeEntityType.AddProperty(
                "SymptomId",
                typeof(long),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Path is read and written through the private path field, not through the property's
            // accessors.
            var path = runtimeEntityType.AddProperty(
                "Path",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.MaterializedPath).GetProperty("Path", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.MaterializedPath).GetField("path", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // The owner's id is also the primary key, so each symptom has at most one path.
            var key = runtimeEntityType.AddKey(
                new[] { symptomId });
            runtimeEntityType.SetPrimaryKey(key);

            // Two symptoms can never store the same Path.
            var index = runtimeEntityType.AddIndex(
                new[] { path },
                unique: true);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The principal must already have an Id property carrying a key. Cascade delete with
            // ownership removes the path together with its symptom, and unique makes the link
            // one-to-one.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SymptomId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true,
                ownership: true,
                unique: true);

            // The navigation lives on HierarchicalObject<Symptom> behind its materializedPath
            // field. Because it is eager-loaded, the path arrives with every symptom query.
            principalEntityType.AddNavigation("MaterializedPath", runtimeForeignKey, onDependent: false,
                typeof(LordaLin.Imms.Data.Entities.MaterializedPath),
                typeof(LordaLin.Imms.Data.Entities.HierarchicalObject<LordaLin.Imms.Data.Entities.Symptom>).GetProperty("MaterializedPath", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(LordaLin.Imms.Data.Entities.HierarchicalObject<LordaLin.Imms.Data.Entities.Symptom>).GetField("materializedPath", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                PropertyAccessMode.Field,
                eagerLoaded: true,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Only the table name is set, and it is the owner's table, so the path is stored in
            // the Symptom rows.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Symptom");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
