/*
 * Builds the runtime Entity Framework Core metadata for the WorkFormSection entity. Create
 * registers the entity type with its scalar properties, primary key and indexes. CreateForeignKey1
 * then wires a section to its parent section, and CreateForeignKey2 wires it to its owning
 * WorkFormRevision; each adds a navigation on both ends of its relationship. CreateAnnotations
 * maps the type to the WorkFormSection table. Both foreign-key methods look up ParentSectionId,
 * RevisionId and the principal's Id by name with a null-forgiving operator, so Create must already
 * have run for every entity type involved.
 */
namespace LordaLin.Imms.CompiledModel
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Reflection;
    using LordaLin.Imms.Client;
    using LordaLin.Imms.Data;
    using LordaLin.Imms.Data.Entities;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Storage;
    using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
    
    /// <summary>
    /// Only static methods; each takes the model or entity types it changes, so the class keeps no
    /// state between calls.
    /// </summary>
    [EntityFrameworkInternal]
    public class WorkFormSectionEntityType
    {
        /// <summary>
        /// Pass baseEntityType only when this entity is mapped as a derived type; null registers it
        /// as a root type. The returned object is what the foreign-key and annotation methods later
        /// receive.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // The counts size the metadata collections up front. propertyCount matches the eleven
            // AddProperty calls below, so adding or removing a property means updating it too. The
            // change-tracking strategy relies on the entity raising property-changing and
            // property-changed notifications, while EF still keeps original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.WorkFormSection",
                typeof(WorkFormSection),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 11,
                navigationCount: 6,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);
            // Id and the other DataEntity members are reflected from DataEntity, not
            // WorkFormSection, because DeclaredOnly finds only members declared on the exact type
            // searched. With sentinel 0L, an Id of 0 counts as unset and the store generates the
            // value on insert. Changing it after saving throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);
            // The nullable string is capped at 8000 characters. That length flows into column type
            // and validation.
            var Description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(WorkFormSection).GetProperty("Description", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(WorkFormSection).GetField("description", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 8000);
            // Values pass through DateTimeValueConverter on every read and write, so stored values
            // are the converter's output, not the raw DateTime.
            var LastModified = runtimeEntityType.AddProperty(
                "LastModified",
                typeof(DateTime?),
                propertyInfo: typeof(WorkFormSection).GetProperty("LastModified", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(WorkFormSection).GetField("lastModified", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            // The nullable enum is stored with a string provider type, so the column holds enum
            // names, not numbers. Renaming an enum member changes what is written and what older
            // rows can be read back as.
            var Layout = runtimeEntityType.AddProperty(
                "Layout",
                typeof(SectionPrintLayoutType?),
                propertyInfo: typeof(WorkFormSection).GetProperty("Layout", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(WorkFormSection).GetField("layout", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));
            var Name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(WorkFormSection).GetProperty("Name", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(WorkFormSection).GetField("name", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // A plain int with sentinel 0: EF treats 0 as the CLR default for this property.
            var OrderNum = runtimeEntityType.AddProperty(
                "OrderNum",
                typeof(int),
                propertyInfo: typeof(WorkFormSection).GetProperty("OrderNum", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(WorkFormSection).GetField("orderNum", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0);
            // The field name is the auto-property backing field, so ParentSectionId must stay an
            // auto-implemented property. A hand-written field would not match this lookup.
            var ParentSectionId = runtimeEntityType.AddProperty(
                "ParentSectionId",
                typeof(long?),
                propertyInfo: typeof(WorkFormSection).GetProperty("ParentSectionId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(WorkFormSection).GetField("<ParentSectionId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // Capped at 2000 characters, unlike Description's 8000.
            var PrintConfig = runtimeEntityType.AddProperty(
                "PrintConfig",
                typeof(string),
                propertyInfo: typeof(WorkFormSection).GetProperty("PrintConfig", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(WorkFormSection).GetField("printConfig", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 2000);
            // Same backing-field rule as ParentSectionId. The nullable long lets a section exist
            // without a revision.
            var RevisionId = runtimeEntityType.AddProperty(
                "RevisionId",
                typeof(long?),
                propertyInfo: typeof(WorkFormSection).GetProperty("RevisionId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(WorkFormSection).GetField("<RevisionId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            var SyncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // No nullable flag, so a value is required. The enum is mapped with its default
            // provider conversion.
            var SyncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel is given in provider terms: whatever enum value the provider value 0
            // converts back to is treated as unset.
            SyncStatus.SetSentinelFromProviderValue(0);

            // The primary key is Id alone. CreateForeignKey1 and CreateForeignKey2 find it again
            // through FindKey on the principal side.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // These two non-unique indexes cover the foreign-key columns used by the
            // parent-section and revision relationships.
            var index = runtimeEntityType.AddIndex(
                new[] { ParentSectionId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { RevisionId });

            // SyncId is unique across all sections. Two rows with the same non-null SyncId cannot
            // both be saved.
            var index1 = runtimeEntityType.AddIndex(
                new[] { SyncId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Self-reference: ParentSection is typed WorkFormSection, and SubSections is reflected
        /// from WorkFormSection, so both arguments are expected to be the WorkFormSection entity
        /// type. Cascade delete means that deleting a section also deletes its subsections, and
        /// theirs in turn, down the tree.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ParentSectionId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // onDependent true puts ParentSection on the child row that holds ParentSectionId.
            var ParentSection = declaringEntityType.AddNavigation("ParentSection",
                runtimeForeignKey,
                onDependent: true,
                typeof(WorkFormSection),
                propertyInfo: typeof(WorkFormSection).GetProperty("ParentSection", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WorkFormSection).GetField("parentSection", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // The collection side lives on the principal. With a self-reference that is the same
            // type, so a section exposes both its parent and its children.
            var SubSections = principalEntityType.AddNavigation("SubSections",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<WorkFormSection>),
                propertyInfo: typeof(WorkFormSection).GetProperty("SubSections", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WorkFormSection).GetField("subSections", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links each section to a WorkFormRevision through RevisionId. Because of cascade delete,
        /// removing a revision removes its sections, and through CreateForeignKey1 their
        /// subsections.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey0 = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("RevisionId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // The Revision reference sits on the section row that holds RevisionId.
            var Revision = declaringEntityType.AddNavigation("Revision",
                runtimeForeignKey0,
                onDependent: true,
                typeof(WorkFormRevision),
                propertyInfo: typeof(WorkFormSection).GetProperty("Revision", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WorkFormSection).GetField("revision", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // The Sections collection is reflected from WorkFormRevision through its sections
            // field. Renaming either member there breaks this mapping.
            var Sections = principalEntityType.AddNavigation("Sections",
                runtimeForeignKey0,
                onDependent: false,
                typeof(ICollection<WorkFormSection>),
                propertyInfo: typeof(WorkFormRevision).GetProperty("Sections", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WorkFormRevision).GetField("sections", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey0;
        }

        /// <summary>
        /// Call it after Create. Null values leave the type unmapped to a function, SQL query or
        /// view. A null schema falls back to the database's default schema, and only the table name
        /// is set.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "WorkFormSection");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
