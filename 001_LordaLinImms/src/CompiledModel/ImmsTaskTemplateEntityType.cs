/*
 * Registers the ImmsTaskTemplate entity in a precompiled EF Core runtime model. Create adds the
 * type, its nullable ContractId and two indexes; CreateForeignKey1 links ContractId to the
 * principal's Id key and adds the Contract navigation; CreateAnnotations maps the type to its
 * table. Create needs the base type already built, because TypeId is looked up rather than
 * declared here. It must also run before CreateForeignKey1, which finds ContractId by name.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel;

[global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
public class ImmsTaskTemplateEntityType
{
    public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
    {
        // Rows with DTYPE "ImmsTaskTemplate" materialize as this type. unnamedIndexCount 2 matches
        // the two indexes built below. Notification tracking requires the entity class to raise
        // property changing and changed events.
        var runtimeEntityType = model.AddEntityType(
            "LordaLin.Imms.Data.Entities.ImmsTaskTemplate",
            typeof(global::LordaLin.Imms.Data.Entities.ImmsTaskTemplate),
            baseEntityType,
            changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
            discriminatorProperty: "DTYPE",
            discriminatorValue: (object)"ImmsTaskTemplate",
            derivedTypesCount: 2,
            propertyCount: 1,
            navigationCount: 2,
            foreignKeyCount: 1,
            unnamedIndexCount: 2);

        // Field access mode reads and writes the auto-property's backing field directly, skipping
        // the ContractId accessors. Nullable means a template need not belong to a contract.
        var contractId = runtimeEntityType.AddProperty("ContractId", typeof(long?),
            propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsTaskTemplate).GetProperty("ContractId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsTaskTemplate).GetField("<ContractId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
            nullable: true);

        // Non-unique index that serves lookups by contract and lets many templates share one
        // ContractId.
        var key = runtimeEntityType.AddIndex(
            new[] { contractId },
            unique: false);

        // TypeId is not added by this class. FindProperty also searches base types, so the
        // property must come from baseEntityType, which has to be created with TypeId beforehand.
        var typeId = runtimeEntityType.FindProperty("TypeId");
        // The unique composite index allows at most one template for each TypeId and ContractId
        // pair. For example, a second row with TypeId 3 and ContractId 7 is rejected.
        var key0 = runtimeEntityType.AddIndex(
            new[] { typeId, contractId },
            unique: true);

        return runtimeEntityType;
    }

    public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
    {
        // The link is optional, yet Cascade deletes a contract's templates along with it instead
        // of clearing their ContractId.
        var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ContractId") },
            principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
            principalEntityType,
            deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
            required: false);

        // The navigation lives on this dependent side, and its value is stored in the "contract"
        // field.
        declaringEntityType.AddNavigation("Contract", runtimeForeignKey,
            onDependent: true,
            typeof(global::LordaLin.Imms.Data.Entities.Contract),
            propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsTaskTemplate).GetProperty("Contract", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsTaskTemplate).GetField("contract", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

        return runtimeForeignKey;
    }

    public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
    {
        runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
        runtimeEntityType.AddAnnotation("Relational:Schema", null);
        runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
        // Only the table name carries a value. The null schema, view, function and SQL query
        // values map the type solely to the TaskTemplate table.
        runtimeEntityType.AddAnnotation("Relational:TableName", "TaskTemplate");
        runtimeEntityType.AddAnnotation("Relational:ViewName", null);
        runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
    }
}
