using System.Linq.Expressions;
using UIApplicationLayer.DataAccess;

namespace UIApplicationLayer.Processors.Extensions;

public static class SyncExtensions
{
    /// <summary>
    /// True when both times are the same to the second (the precision that the server keeps).
    /// </summary>
    public static bool CompareDateTimeOffset(this DateTimeOffset first, DateTimeOffset second)
        => first.UtcTicks / TimeSpan.TicksPerSecond == second.UtcTicks / TimeSpan.TicksPerSecond;
}

public static class HttpModelManipulations<T> where T : new()
{
    /// <summary>
    /// Deletes the local copy of a record (the one whose Id is the item's).
    /// </summary>
    public static Task<bool> ClientDeletionProcessor(ILocalDataAccess<T> db, T item)
    {
        var parameter = Expression.Parameter(typeof(T), "p");
        var id = Expression.Property(parameter, "Id");
        var match = Expression.Lambda<Func<T, bool>>(Expression.Equal(id, Expression.Constant(((System.Reflection.PropertyInfo)id.Member).GetValue(item), id.Type)), parameter);
        return db.Delete(match);
    }
}
