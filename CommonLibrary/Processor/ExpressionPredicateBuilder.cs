using System.Linq.Expressions;

namespace CommonLibrary.Processor;

/// <summary>
/// Joins two filters on the same record into one lambda of one parameter, so that LiteDB can translate it.
/// </summary>
public static class ExpressionPredicateBuilder
{
    public static Expression<Func<T, bool>> AndAlso<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        => Expression.Lambda<Func<T, bool>>(Expression.AndAlso(left.Body, new Rebind(right.Parameters[0], left.Parameters[0]).Visit(right.Body)), left.Parameters);

    private sealed class Rebind(ParameterExpression from, ParameterExpression to) : ExpressionVisitor
    {
        protected override Expression VisitParameter(ParameterExpression node) => node == from ? to : node;
    }
}
