/*
 * Keeps only the nullable category id of a budget category and rebuilds a ServiceBudgetCategory
 * carrying that id alone.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models;

public class CaseCreateServiceBudgetCategoryAutoSave
{
    public long? CategoryId { get; set; }

    private CaseCreateServiceBudgetCategoryAutoSave()
    {
    }

    public CaseCreateServiceBudgetCategoryAutoSave(ServiceBudgetCategory category)
    {
        ArgumentNullException.ThrowIfNull(category);

        CategoryId = category.CategoryId;
    }

    public ServiceBudgetCategory ToServiceBudgetCategory()
    {
        return new ServiceBudgetCategory
        {
            CategoryId = CategoryId
        };
    }
}
