using System.Linq.Expressions;

namespace LordaLin.Imms.Utilities;

public sealed class ParameterReplacer(ParameterExpression parameter) : ExpressionVisitor
{
    private readonly ParameterExpression parameter = parameter;
    /// <summary>
    /// Every parameter in the visited tree becomes the single supplied parameter, whatever its name
    /// or type, so a lambda body can be reused under another lambda's parameter.
    /// </summary>
    protected override Expression VisitParameter(ParameterExpression node) => base.VisitParameter(parameter);
}
