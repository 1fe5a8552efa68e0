/*
 * Holds the enums for case categories: icon kinds, category scopes and compact card timing kinds.
 * In each enum the first member, Category, All or None, is the zero default.
 */
using System.Reactive;
using System.Reactive.Linq;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using SkiaScene;

namespace LordaLin.Imms.Models;

public enum CaseCategoryIconKind
{
    Category,
    Energized,
    Orm,
    Excavation,
    Safety,
    LotoLocked,
    LotoUnlocked,
}

public enum CaseCategoryScope
{
    All,
    LotoOnly,
    NonLotoOnly,
}

public enum CaseCompactCardTimingKind
{
    None,
    Due,
    Unscheduled,
    PastDue,
}
