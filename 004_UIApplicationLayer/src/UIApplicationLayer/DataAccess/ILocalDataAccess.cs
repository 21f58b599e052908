/*
 * Declares async operations on one collection of T: insert, filtered and paged reads, counts,
 * update, delete and flush. Most members end with CallerMemberName, CallerFilePath and
 * CallerLineNumber parameters that the compiler fills from the call site, so callers pass only the
 * leading arguments. The new() constraint requires T to have a parameterless constructor.
 */
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace UIApplicationLayer.DataAccess;

/// <summary>
/// One collection of the user's local database (LocalDatabaseAccess&lt;T&gt; in each program).
/// </summary>
public interface ILocalDataAccess<T> where T : new()
{
    Task FlushCollection();

    Task<bool> Insert(T data, [CallerMemberName] string callerMethod = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0);

    Task<bool> InsertMany(List<T> data, [CallerMemberName] string callerMethod = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0);

    /// <summary>
    /// Here the sort is a compiled Func rather than an expression tree as in Select. The order is
    /// descending unless ascending is passed as true.
    /// </summary>
    Task<List<T>> SelectAndSortAll(Func<T, object> sort, bool ascending = false, [CallerMemberName] string callerMethod = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0);

    Task<List<T>> SelectAndSort(Expression<Func<T, bool>> query, Func<T, object> sort, bool ascending = false, [CallerMemberName] string callerMethod = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0);

    /// <summary>
    /// Paging defaults to skip 0 and limit 5000. ViewStaff and ClientServerSynchronise both pass 0
    /// and 5000 explicitly.
    /// </summary>
    Task<List<T>> Select(Expression<Func<T, bool>> query, int skip = 0, int limit = 5000, Expression<Func<T, object>>? sort = null, bool isAscending = false, [CallerMemberName] string callerMethod = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0);

    Task<List<T>> SelectById(Expression<Func<T, bool>> query, int skip = 0, int limit = 5000, Expression<Func<T, object>>? sort = null, bool isAscending = false, [CallerMemberName] string callerMethod = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0);

    /// <summary>
    /// Each includes entry is an expression choosing a member of T; the paging and sort defaults
    /// match Select.
    /// </summary>
    Task<List<T>> Include(Expression<Func<T, bool>> query, List<Expression<Func<T, object>>> includes, int skip = 0, int limit = 5000, Expression<Func<T, object>>? sort = null, bool isAscending = false, [CallerMemberName] string callerMethod = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0);

    Task<List<T>> IncludeById(Expression<Func<T, bool>> query, List<Expression<Func<T, object>>> includes, int skip = 0, int limit = 5000, Expression<Func<T, object>>? sort = null, bool isAscending = false, [CallerMemberName] string callerMethod = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0);

    /// <summary>
    /// Unlike Select and Include, Exclude takes no sort parameters.
    /// </summary>
    Task<List<T>> Exclude(Expression<Func<T, bool>> query, List<Expression<Func<T, object>>> excludes, int skip = 0, int limit = 5000, [CallerMemberName] string callerMethod = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0);

    Task<T?> SelectOne(Expression<Func<T, bool>> selectQuery, [CallerMemberName] string callerMethod = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0);

    /// <summary>
    /// These caller parameters carry no Caller attributes, so they stay "", "" and 0 unless the
    /// caller passes them. SearchCountById is declared the same way.
    /// </summary>
    Task<T?> SelectOneById(Expression<Func<T, bool>> selectQuery, string callerMethod = "", string callerFilePath = "", int callerLineNumber = 0);

    Task<T?> SelectOne(Expression<Func<T, bool>> selectQuery, List<Expression<Func<T, object>>> includes, [CallerMemberName] string callerMethod = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0);

    /// <summary>
    /// ClientServerSynchronise passes LastModified boxed to object and treats the record returned
    /// as the newest, with null meaning the collection is empty.
    /// </summary>
    Task<T?> LastSync(Expression<Func<T, object>> order, [CallerMemberName] string callerMethod = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0);

    /// <summary>
    /// This overload has no filter. QuestionDashboardPartial uses the filtered overload below.
    /// </summary>
    Task<long> SearchCount([CallerMemberName] string callerMethod = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0);

    Task<long> SearchCount(Expression<Func<T, bool>> query, [CallerMemberName] string callerMethod = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0);

    Task<long> SearchCountById(Expression<Func<T, bool>> query, string callerMethod = "", string callerFilePath = "", int callerLineNumber = 0);

    /// <summary>
    /// Takes a whole record. ClientServerSynchronise writes each row the server returns through it.
    /// </summary>
    Task<bool> Update(T collections, [CallerMemberName] string callerMethod = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0);

    /// <summary>
    /// Despite its name, id is a predicate over T rather than a key value.
    /// </summary>
    Task<bool> Delete(Expression<Func<T, bool>> id, [CallerMemberName] string callerMethod = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0);
}
