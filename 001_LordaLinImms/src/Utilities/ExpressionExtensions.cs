/*
 * Combines two predicate expressions over the same T into one lambda over a fresh parameter. When
 * one side is null the other is returned unchanged, and when both are null the result is null.
 */
using System.Linq.Expressions;

namespace LordaLin.Imms.Utilities;

public static class ExpressionExtensions
{
    public static Expression<Func<T, bool>>? And<T>(this Expression<Func<T, bool>>? leftExpression, 
        Expression<Func<T, bool>>? rightExpression)
    {
        if (leftExpression is null) return rightExpression;
        if (rightExpression is null) return leftExpression;

        var paramExpr = Expression.Parameter(typeof(T));
        // Expression.And is the non-short-circuit AND, so both sides are evaluated for bool
        // operands.
        var exprBody = Expression.And(leftExpression.Body, rightExpression.Body);
        // Rewrites the joined body with ParameterReplacer bound to paramExpr, so the new lambda's
        // parameter is the one the body is rewritten with.
        exprBody = (BinaryExpression)new ParameterReplacer(paramExpr).Visit(exprBody);
        return Expression.Lambda<Func<T, bool>>(exprBody, paramExpr);
    }
    
    public static Expression<Func<T, bool>>? Or<T>(this Expression<Func<T, bool>>? leftExpression, 
        Expression<Func<T, bool>>? rightExpression)
    {
        if (leftExpression is null) return rightExpression;
        if (rightExpression is null) return leftExpression;

        var paramExpr = Expression.Parameter(typeof(T));
        // Expression.Or is the non-short-circuit OR, and the same parameter rewrite follows as in
        // And.
        var exprBody = Expression.Or(leftExpression.Body, rightExpression.Body);
        exprBody = (BinaryExpression)new ParameterReplacer(paramExpr).Visit(exprBody);
        return Expression.Lambda<Func<T, bool>>(exprBody, paramExpr);
    }
}
