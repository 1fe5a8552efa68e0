using LordaLin.Imms.Utilities;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace LordaLin.Imms.Data;

/// <summary>
/// Provides static methods for retrieving validation constraints and property attributes from data model types.
/// </summary>
/// <remarks>The DataConstraints class offers utility methods to inspect data annotation attributes such as
/// MinLength and MaxLength on properties of data model types. These methods enable you to query property metadata for
/// use in validation, UI generation, or runtime logic without manually reflecting over attribute collections. All
/// methods are thread-safe and stateless.</remarks>
public static class DataConstraints
{
    public static int? GetMinLength<TEntity>(Expression<Func<TEntity, object>> propertyExpr)
    {
        var attr = GetPropertyAttribute<TEntity, MinLengthAttribute>(propertyExpr);
        // Returns null when the property has no MinLength attribute.
        return attr?.Length;
    }

    public static int? GetMaxLength<TEntity>(Expression<Func<TEntity, object>> propertyExpr)
    {
        var attr = GetPropertyAttribute<TEntity, MaxLengthAttribute>(propertyExpr);
        return attr?.Length;
    }

    public static TAttribute GetPropertyAttribute<TEntity, TAttribute>(Expression<Func<TEntity, object>> propertyExpr)
        where TAttribute : Attribute
    {
        if (propertyExpr == null)
            throw new ArgumentNullException(nameof(propertyExpr));

        // Only a direct member access on a property is accepted. A value-type property converted
        // to object arrives as a Convert node and is rejected with an ArgumentException.
        var member = (propertyExpr.Body as MemberExpression ?? throw new ArgumentException(nameof(propertyExpr.Body), nameof(propertyExpr)))
            .Member as PropertyInfo ?? throw new ArgumentException(nameof(MemberExpression.Member), nameof(propertyExpr));

        // The inherit flag is true, so attributes declared on an overridden base property are
        // found too. The first one wins.
        var attrs = member.GetCustomAttributes<TAttribute>(true);

        return attrs.FirstOrDefault();
    }
}
