/*
 * Sets up the relationship and table mapping of the WorkFormRevision runtime entity type. One
 * method links each revision's FormId to a WorkForm's Id key and adds navigations in both
 * directions. The other attaches the relational annotations. Both methods work on entity types
 * that must already hold the properties and keys they look up by name.
 */
namespace LordaLin.Imms.CompiledModel
{
    using System.Collections.Generic;
    using System.Reflection;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.ChangeTracking;
    using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Metadata.Internal;
    using Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal;

    /// <summary>
    ///     <para>
    ///         This class contains the entity type construction code for the <c>LordaLin.Imms.Data.Entities.WorkFormRevision</c> entity type.
    ///     </para>
    ///     <para>
    ///         This type is internal to Entity Framework Core and is not subject to the same versioning contract
    ///         as other parts of the API. It must not be used outside of the framework.
    ///     </para>
    /// </summary>
    [EntityFrameworkInternal]
    public partial class WorkFormRevisionEntityType
    {
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // FindProperty and FindKey only look up metadata that already exists, so FormId must
            // be on the revision type and a key on Id must be on the principal before this runs;
            // the ! marks assume both are found. With Cascade, deleting a WorkForm also deletes
            // its revisions.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("FormId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // This is the dependent-side reference navigation. Field access makes the context read
            // and write the private form field directly rather than going through the Form
            // property.
            declaringEntityType.AddNavigation("Form", runtimeForeignKey, onDependent: true, typeof(LordaLin.Imms.Data.Entities.WorkForm), propertyInfo: typeof(LordaLin.Imms.Data.Entities.WorkFormRevision).GetProperty("Form", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance), fieldInfo: typeof(LordaLin.Imms.Data.Entities.WorkFormRevision).GetField("form", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), propertyAccessMode: PropertyAccessMode.Field);

            // This is the inverse collection on WorkForm, held in its private revs field, so one
            // form lists many revisions through the same foreign key.
            principalEntityType.AddNavigation("Revisions", runtimeForeignKey, onDependent: false, typeof(ICollection<LordaLin.Imms.Data.Entities.WorkFormRevision>), propertyInfo: typeof(LordaLin.Imms.Data.Entities.WorkForm).GetProperty("Revisions", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance), fieldInfo: typeof(LordaLin.Imms.Data.Entities.WorkForm).GetField("revs", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // Table-per-hierarchy mapping means this type and any types derived from it share the
            // single table named below.
            runtimeEntityType.AddAnnotation("Relational:MappingStrategy", "TPH");
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "WorkFormRevision");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
