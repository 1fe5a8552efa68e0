/*
 * Pairs an attribute with one of its choices; it carries no logic.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models;

public class CustomFieldChoiceConditionModel
{
    public EavAttribute Attribute { get; set; }

    public AttributeChoice Choice { get; set; }
}
