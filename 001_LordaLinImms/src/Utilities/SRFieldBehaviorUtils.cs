using System.Linq;
using System.Diagnostics.CodeAnalysis;
using LordaLin.Imms.Client;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Views;
using LordaLin.Imms.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;

namespace LordaLin.Imms.Utilities;

public static class SRFieldBehaviorUtils
{
    /// <summary>
    /// Determines if a field should be visible based on the specified behavior model.
    /// </summary>
    /// <param name="fieldBehaviorModel">
    /// The behavior model that defines visibility and behavior rules for SR fields.
    /// </param>
    /// <param name="field">
    /// The field whose visibility is evaluated.
    /// </param>
    public static bool IsVisibleBehavior(SRFieldBehaviorModel fieldBehaviorModel, SRField field)
    {
        return fieldBehaviorModel?.MergedBehaviors == null ||
            !fieldBehaviorModel.MergedBehaviors.Any() ||
            fieldBehaviorModel.MergedBehaviors.GetOrDefault(field, FieldBehavior.Optional) != FieldBehavior.Hidden;
    }
}
