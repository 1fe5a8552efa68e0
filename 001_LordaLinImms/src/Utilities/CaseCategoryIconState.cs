/*
 * Packs a case's LOTO flags and its resolved icon kind into one value. The factory overloads chain
 * together. Overloads that take an InstanceSetting first ask LotoCategoryResolver whether the
 * category is LOTO. The open-state overloads then turn "open" into "locked", and every path ends
 * in FromLockedState, which calls the icon resolver.
 */
using LordaLin.Imms.Models;
using Entities = LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Utilities;

public readonly record struct CaseCategoryIconState(
    bool IsLotoCase,
    bool IsLotoLocked,
    CaseCategoryIconKind CategoryIconKind);

public static class CaseCategoryIconStateFactory
{
    public static CaseCategoryIconState FromOpenState(
        Entities.SRCategory? category,
        Entities.InstanceSetting? instanceSetting,
        bool isOpen)
    {
        bool isLotoCase = LotoCategoryResolver.IsLotoCategory(category, instanceSetting);
        return FromOpenState(category, isLotoCase, isOpen);
    }

    public static CaseCategoryIconState FromOpenState(
        Entities.SRCategory? category,
        bool isLotoCase,
        bool isOpen)
    {
        // Only an open LOTO case is locked; a closed case or any non-LOTO case gives false.
        bool isLotoLocked = CaseCategoryIconResolver.IsLotoLocked(isLotoCase, isOpen);
        return FromLockedState(category, isLotoCase, isLotoLocked);
    }

    public static CaseCategoryIconState FromLockedState(
        Entities.SRCategory? category,
        Entities.InstanceSetting? instanceSetting,
        bool isLotoLocked)
    {
        bool isLotoCase = LotoCategoryResolver.IsLotoCategory(category, instanceSetting);
        return FromLockedState(category, isLotoCase, isLotoLocked);
    }

    public static CaseCategoryIconState FromLockedState(
        Entities.SRCategory? category,
        bool isLotoCase,
        bool isLotoLocked)
    {
        // IsLotoLocked is stored exactly as passed. When isLotoCase is false, the resolver does
        // not use it when choosing the icon kind.
        return new CaseCategoryIconState(
            isLotoCase,
            isLotoLocked,
            CaseCategoryIconResolver.Resolve(category, isLotoCase, isLotoLocked));
    }
}
