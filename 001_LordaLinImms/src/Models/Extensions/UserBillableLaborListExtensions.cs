/*
 * Copies an observable labor list's current items into a plain list that callers can iterate apart
 * from the live list.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Extensions;
using DynamicData;
using Microsoft.Maui.ApplicationModel;

namespace LordaLin.Imms.Models.Extensions;

public static class UserBillableLaborListExtensions
{
    private static readonly List<UserBillableLaborModel> Empty = [];

    public static List<UserBillableLaborModel> Snapshot(this IObservableList<UserBillableLaborModel> list)
    {
        if (list == null || list.Count == 0)
        {
            // This one instance is shared across calls, so callers must not add to it.
            return Empty;
        }

        return list.Items.ToList();
    }
}
