/*
 * Chooses which icon kind a service-request category shows, from the category's type, name and
 * description and from its LOTO flags. LOTO status decides first. Otherwise, fixed keyword rules
 * are tried in order, with case-insensitive matching, and the first match wins. Anything unmatched
 * falls back to the plain Category icon.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Models;
using Entities = LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Utilities;

public static class CaseCategoryIconResolver
{
    private const string OrmToken = "orm";

    public static CaseCategoryIconKind Resolve(Entities.SRCategory? category, bool isLotoCase, bool isLotoLocked)
    {
        // A null category passes null type, name and description, so a non-LOTO case with no
        // category always resolves to Category.
        return Resolve(category?.Type, category?.Name, category?.Description, isLotoCase, isLotoLocked);
    }

    public static CaseCategoryIconKind Resolve(
        MaintenanceCategoryType? categoryType,
        string? categoryName,
        string? categoryDescription,
        bool isLotoCase,
        bool isLotoLocked)
    {
        // LOTO status comes before every category rule and applies even when there is no category.
        if (isLotoCase)
        {
            return isLotoLocked ? CaseCategoryIconKind.LotoLocked : CaseCategoryIconKind.LotoUnlocked;
        }

        bool isConfigurationCategory = categoryType == MaintenanceCategoryType.Configuration;
        bool isPmCategory = categoryType == MaintenanceCategoryType.Pm;

        // Rule order matters: a Configuration category named "Energized ORM" yields Energized, not
        // Orm.
        if (isConfigurationCategory && Contains(categoryName, "energized"))
        {
            return CaseCategoryIconKind.Energized;
        }

        // Orm is the only rule that also covers Pm categories, and it needs the token as a whole
        // word rather than a substring.
        if ((isConfigurationCategory || isPmCategory) && ContainsOrmToken(categoryName))
        {
            return CaseCategoryIconKind.Orm;
        }

        if (isConfigurationCategory && Contains(categoryName, "excavation"))
        {
            return CaseCategoryIconKind.Excavation;
        }

        if (isConfigurationCategory && Contains(categoryDescription, "safety"))
        {
            return CaseCategoryIconKind.Safety;
        }

        return CaseCategoryIconKind.Category;
    }

    public static bool IsLotoLocked(bool isLotoCase, bool isOpen)
    {
        // A closed LOTO case counts as unlocked.
        return isLotoCase && isOpen;
    }

    private static bool Contains(string? value, string expected)
    {
        // A null value gives false, because null == true is false.
        return value?.Contains(expected, StringComparison.OrdinalIgnoreCase) == true;
    }

    private static bool ContainsOrmToken(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        int startIndex = 0;
        // Checks each occurrence and accepts the first one with no letter or digit on either side,
        // so "ORM-check" matches while "Normal" and "forms" don't; after a rejected hit the search
        // resumes one character later.
        while ((startIndex = value.IndexOf(OrmToken, startIndex, StringComparison.OrdinalIgnoreCase)) >= 0)
        {
            int endIndex = startIndex + OrmToken.Length;
            bool hasLetterOrDigitBefore = startIndex > 0 && char.IsLetterOrDigit(value[startIndex - 1]);
            bool hasLetterOrDigitAfter = endIndex < value.Length && char.IsLetterOrDigit(value[endIndex]);
            if (!hasLetterOrDigitBefore && !hasLetterOrDigitAfter)
            {
                return true;
            }

            startIndex++;
        }

        return false;
    }
}
