using System.Linq.Expressions;
using CommonLibrary.Models;

namespace CommonLibrary.Processor;

/// <summary>A filter built from property names: each named property of the record equals its value.</summary>
public static class GeneralQuery
{
    public static Expression<Func<T, bool>> GetExpression<T>(params QueryFilter[] filters)
    {
        var record = Expression.Parameter(typeof(T), "p");
        var body = filters.Select(f => (Expression)Expression.Equal(Expression.Property(record, f.PropertyName), Expression.Constant(f.Value)))
            .Aggregate((Expression)Expression.Constant(true), Expression.AndAlso);
        return Expression.Lambda<Func<T, bool>>(body, record);
    }
}
