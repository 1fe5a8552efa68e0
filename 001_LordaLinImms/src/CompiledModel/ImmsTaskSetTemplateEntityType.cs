/*
 * Registers the ImmsTaskSetTemplate entity in a precompiled EF Core runtime model. Create adds the
 * type and its nullable ContractId column with an index; CreateForeignKey1 ties ContractId to the
 * principal's Id key and adds the Contract navigation; CreateAnnotations maps the type to its
 * table. Create must run before CreateForeignKey1, which finds ContractId by name, and the
 * principal type must already hold its Id key.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel;

[global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
public class ImmsTaskSetTemplateEntityType
{
    public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
    {
        // Rows whose DTYPE column holds "ImmsTaskSetTemplate" materialize as this type. The counts
        // are declared up front, and the property, index and foreign key added below fill
        // propertyCount, unnamedIndexCount and foreignKeyCount. This tracking strategy relies on
        // the entity class raising property changing and changed events.
        var runtimeEntityType = model.AddEntityType(
            "LordaLin.Imms.Data.Entities.ImmsTaskSetTemplate",
            typeof(global::LordaLin.Imms.Data.Entities.ImmsTaskSetTemplate),
            baseEntityType,
            changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
            discriminatorProperty: "DTYPE",
            discriminatorValue: (object)"ImmsTaskSetTemplate",
            derivedTypesCount: 3,
            propertyCount: 1,
            navigationCount: 1,
            foreignKeyCount: 1,
            unnamedIndexCount: 1);

        // Field access mode makes EF Core read and write the auto-property's backing field
        // directly, bypassing the ContractId getter and setter. Because it is nullable, a template
        // may exist without a contract.
        var contractId = runtimeEntityType.AddProperty("ContractId", typeof(long?),
            propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsTaskSetTemplate).GetProperty("ContractId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsTaskSetTemplate).GetField("<ContractId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
            nullable: true);

        // Non-unique, so several templates can share one ContractId, for example many rows all
        // pointing at contract 7.
        var key = runtimeEntityType.AddIndex(
            new[] { contractId },
            unique: false);

        return runtimeEntityType;
    }

    public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
    {
        // The link is optional, but Cascade means deleting a contract deletes its templates
        // instead of setting ContractId to null.
        var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ContractId") },
            principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
            principalEntityType,
            deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
            required: false);

        // The navigation sits on this dependent side and is stored in the "contract" field.
        declaringEntityType.AddNavigation("Contract", runtimeForeignKey,
            onDependent: true,
            typeof(global::LordaLin.Imms.Data.Entities.Contract),
            propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsTaskSetTemplate).GetProperty("Contract", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsTaskSetTemplate).GetField("contract", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

        return runtimeForeignKey;
    }

    public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
    {
        runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
        runtimeEntityType.AddAnnotation("Relational:Schema", null);
        runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
        // Only the table name is set. The null schema, view, function and SQL query values leave
        // the type mapped to the TaskSetTemplate table alone.
        runtimeEntityType.AddAnnotation("Relational:TableName", "TaskSetTemplate");
        runtimeEntityType.AddAnnotation("Relational:ViewName", null);
        runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
    }
}
