/*
 * Builds the Entity Framework Core runtime metadata for the AssemblyTemplateElementAttributeChoice
 * entity inside a RuntimeModel. Create registers the entity type with its seven properties,
 * primary key and five indexes. CreateForeignKey1, CreateForeignKey2 and CreateForeignKey3 then
 * tie it to its attribute, its template element and its chosen value, and attach the navigations.
 * CreateAnnotations maps the type to a relational table. Create must run before the foreign key
 * methods, because they look the properties up by name, and each principal type passed to them
 * must already have an "Id" property with a key on it.
 */
namespace LordaLin.Imms.CompiledModel
{
    #pragma warning disable 219, 612, 618
    #nullable disable

    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class AssemblyTemplateElementAttributeChoiceEntityType
    {
        /// <summary>
        /// Passing no baseEntityType registers the type without a base type. The counts passed to
        /// AddEntityType match what the methods here add: seven properties, one key and five
        /// unnamed indexes in Create, plus three foreign keys and three dependent-side navigations
        /// added later by CreateForeignKey1, CreateForeignKey2 and CreateForeignKey3.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // With this change tracking strategy, EF Core expects the entity to raise
            // INotifyPropertyChanging and INotifyPropertyChanged events instead of relying on
            // snapshot comparison, and it still keeps original values. Entity instances that fail
            // to send these notifications will have their edits missed.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssemblyTemplateElementAttributeChoice",
                typeof(LordaLin.Imms.Data.Entities.AssemblyTemplateElementAttributeChoice),
                baseEntityType,
                changeTrackingStrategy: Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 7,
                navigationCount: 3,
                foreignKeyCount: 3,
                unnamedIndexCount: 5,
                keyCount: 1);

            // Id is declared on the DataEntity base class and backed by its private field "id".
            // Field access means EF reads and writes the field directly and bypasses the property.
            // Because the sentinel is 0L, a new entity with Id 0 counts as unset and gets its key
            // from the store on insert. An entity with Id 42 is inserted with that value. Changing
            // Id after the entity has been saved throws during SaveChanges.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("Id", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!, 
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("id", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!, 
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                sentinel: 0L);

            // AttributeId comes from the generic base EavValue<AttributeChoice> and is reached
            // through its auto-property backing field. It is nullable, so the relationship in
            // CreateForeignKey1 is optional.
            var attributeId = runtimeEntityType.AddProperty(
                "AttributeId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.EavValue<LordaLin.Imms.Data.Entities.AttributeChoice>).GetProperty("AttributeId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!, 
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.EavValue<LordaLin.Imms.Data.Entities.AttributeChoice>).GetField("<AttributeId>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!, 
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // ElementId is declared on the entity class itself, unlike the inherited properties.
            // It is the foreign key used by CreateForeignKey2.
            var elementId = runtimeEntityType.AddProperty(
                "ElementId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssemblyTemplateElementAttributeChoice).GetProperty("ElementId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!, 
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssemblyTemplateElementAttributeChoice).GetField("<ElementId>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!, 
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // SyncId is nullable and inherited from DataEntity. Its unique index below allows no
            // two rows to share the same non-null SyncId.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!, 
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncId", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!, 
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // SyncStatus is a non-nullable enum with no nullable flag, so every row must hold a
            // value.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!, 
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncStatus", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!, 
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // The sentinel, the value that means "not set", is taken from the stored value 0 run
            // back through the property's conversion. So the enum value whose stored form is 0 is
            // the one EF treats as unset.
            syncStatus.SetSentinelFromProviderValue(0);

            // The maximum length of 36 limits the Uuid column. The unique index below rejects two
            // rows with the same Uuid.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.EavValue<LordaLin.Imms.Data.Entities.AttributeChoice>).GetProperty("Uuid", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!, 
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.EavValue<LordaLin.Imms.Data.Entities.AttributeChoice>).GetField("_uuid", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!, 
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);

            // ValueId is declared on EavChoiceValue and points at the chosen AttributeChoice
            // through CreateForeignKey3.
            var valueId = runtimeEntityType.AddProperty(
                "ValueId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.EavChoiceValue).GetProperty("ValueId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!, 
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.EavChoiceValue).GetField("<ValueId>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!, 
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // The primary key is the single Id column. The foreign key methods find the key on
            // each principal type in the same way, by its "Id" property.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // This index on ElementId supports finding all choices of one template element, which
            // is the ChoiceFields collection.
            var index = runtimeEntityType.AddIndex(
                new[] { elementId });

            // Rows with a null SyncId are still admitted or rejected by this unique index
            // according to the database's rules for nulls in unique indexes.
            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            var index1 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            // ValueId is indexed alone as well as second in the composite index below. A lookup by
            // ValueId alone cannot use the composite index's leading column.
            var index2 = runtimeEntityType.AddIndex(
                new[] { valueId });

            // This composite index serves queries that filter on AttributeId alone or on
            // AttributeId and ValueId together, in that column order. It is not unique, so the
            // same attribute and value pair may appear on many rows.
            var index3 = runtimeEntityType.AddIndex(
                new[] { attributeId, valueId });

            // At this point the type has no foreign keys or navigations. Those are added only when
            // the CreateForeignKey methods are called.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links AttributeId to the Id key of the principal type, which the Attribute navigation
        /// types as EavAttribute. Deleting that attribute cascades to these rows. The link is
        /// optional because AttributeId is nullable, so a row with a null AttributeId has no
        /// attribute. Only the dependent side gets a navigation, and the principal gets no inverse
        /// collection.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            // PreferField lets EF read and write the "_attribute" field when it can. Setting
            // eagerLoaded to false means the attribute is loaded only when a query asks for it.
            var attribute = declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.EavAttribute),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.EavValue<LordaLin.Imms.Data.Entities.AttributeChoice>).GetProperty("Attribute", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!, 
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.EavValue<LordaLin.Imms.Data.Entities.AttributeChoice>).GetField("_attribute", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!, 
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                eagerLoaded: false);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links ElementId to the principal's Id, which the Element navigation types as
        /// AssemblyTemplateElement. Marking it not unique makes this one-to-many: one element owns
        /// many choice rows. Deleting the element cascades to them.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ElementId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false,
                unique: false);

            var element = declaringEntityType.AddNavigation("Element",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.AssemblyTemplateElement),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssemblyTemplateElementAttributeChoice).GetProperty("Element", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!, 
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssemblyTemplateElementAttributeChoice).GetField("element", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!, 
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                eagerLoaded: false);
            // The inverse navigation sits on the principal type. The property is named
            // ChoiceFields, but EF uses the differently named field "choiceAttributes" when it
            // prefers field access, so renaming that field breaks this lookup.
            var choiceFields = principalEntityType.AddNavigation("ChoiceFields",
                runtimeForeignKey,
                onDependent: false,
                typeof(System.Collections.Generic.ICollection<LordaLin.Imms.Data.Entities.AssemblyTemplateElementAttributeChoice>),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssemblyTemplateElement).GetProperty("ChoiceFields", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!, 
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssemblyTemplateElement).GetField("choiceAttributes", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!, 
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                eagerLoaded: false);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links ValueId to the principal's Id, which the Value navigation types as
        /// AttributeChoice. This one uses Restrict, unlike the two cascading keys above. Deleting
        /// an AttributeChoice therefore does not remove rows that reference it, and the delete
        /// fails while any row still does.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey3(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ValueId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict,
                required: false);

            // The Value navigation is declared on EavChoiceValue and backed by its "_value" field.
            // It has no inverse on AttributeChoice.
            var value = declaringEntityType.AddNavigation("Value",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.AttributeChoice),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.EavChoiceValue).GetProperty("Value", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!, 
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.EavChoiceValue).GetField("_value", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!, 
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                eagerLoaded: false);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the entity to the table "AssemblyTemplateElementAttributeChoice". A null schema
        /// means the database's default schema. The null function, SQL query and view annotations
        /// keep the type mapped to that table and not to a function, query or view.
        /// </summary>
        public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssemblyTemplateElementAttributeChoice");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
