/*
 * Describes to Entity Framework Core how ContractServiceTerms maps onto storage. Create registers
 * it under the supplied base type, tagged by the DTYPE discriminator, adding only ContractId and a
 * unique index on it. CreateForeignKey1 then builds a one-to-one link to Contract, and
 * CreateAnnotations names the table. Create must have run for this type and for Contract before
 * the foreign-key method looks them up by name.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using LordaLin.Imms.Data.Entities;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class ContractServiceTermsEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // No key is added here, so the key has to come from the base type passed in. Rows of
            // this type are told apart by the value "ContractServiceTerms" in the DTYPE column.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.ContractServiceTerms",
                typeof(ContractServiceTerms),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                discriminatorProperty: "DTYPE",
                discriminatorValue: "ContractServiceTerms",
                propertyCount: 1,
                navigationCount: 1,
                foreignKeyCount: 1,
                unnamedIndexCount: 1);

            var contractId = runtimeEntityType.AddProperty(
                "ContractId",
                typeof(long?),
                propertyInfo: typeof(ContractServiceTerms).GetProperty("ContractId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ContractServiceTerms).GetField("<ContractId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Because this index is unique, at most one service-terms row can refer to a given
            // contract.
            var contractId9Sk = runtimeEntityType.AddIndex(
                new[] { contractId }, unique: true);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // unique: true makes the link one-to-one, matching the unique index from Create.
            // Cascade delete removes the terms together with their contract, and required false
            // lets ContractId stay null.
            var contractServiceTermsContractServiceTerms1 = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ContractId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: false);

            var contract = declaringEntityType.AddNavigation("Contract",
                foreignKey: contractServiceTermsContractServiceTerms1,
                onDependent: true,
                typeof(Contract),
                propertyInfo: typeof(ContractServiceTerms).GetProperty("Contract", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ContractServiceTerms).GetField("contract", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: false);

            // Since the foreign key is unique, Contract gets a single ContractServiceTerms
            // reference rather than a collection.
            principalEntityType.AddNavigation("ContractServiceTerms",
                foreignKey: contractServiceTermsContractServiceTerms1,
                onDependent: false,
                typeof(ContractServiceTerms),
                propertyInfo: typeof(Contract).GetProperty("ContractServiceTerms", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Contract).GetField("contractServiceTerms", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: false);

            return contractServiceTermsContractServiceTerms1;
        }

        /// <summary>
        /// Maps the type to the ServiceTerms table, whose name differs from the class name. The
        /// null schema, view, function and query entries leave those unmapped or at the model
        /// defaults.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "ServiceTerms");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
