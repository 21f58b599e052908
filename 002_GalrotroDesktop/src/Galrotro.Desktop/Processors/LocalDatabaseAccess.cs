/*
 * Wraps one named LiteDB collection of T, taken from a per-user async database supplied by
 * IUserDb, behind insert, query, count, update and delete calls. The write methods check whether
 * the collection exists yet and, before the write that first creates it, ensure non-unique indexes
 * on properties marked with MemberIndexer. The read methods combine a filter expression with
 * sorting (in the query engine or in memory), skip/limit paging, and projections built from
 * member-access lambdas. Failures other than cancellation are logged through LogError.ErrorLog
 * with caller details and rethrown; the ById variants forward to their plain counterparts with
 * those details.
 */
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Galrotro.Desktop.DataAccess;
using CommonLibrary.Processor;
using CommonLibrary.Processor.CustomAuthorized;
using LiteDB.Async;
using UIApplicationLayer.DataAccess;

namespace Galrotro.Desktop.Processors;

/// <summary>
/// The new() constraint on T lets LiteDB build instances of T when it maps stored documents back to
/// objects.
/// </summary>
public class LocalDatabaseAccess<T> : ILocalDataAccess<T> where T : new()
{
    /// <summary>
    /// Every operation runs against this collection, which is opened once per instance under the
    /// name passed to the constructor.
    /// </summary>
    private readonly ILiteCollectionAsync<T> _collection;
    /// <summary>
    /// Collection name, kept so the write methods can ask the database whether the collection
    /// exists yet.
    /// </summary>
    private readonly string _dbName;
    /// <summary>
    /// Non-null after construction, because the constructor throws otherwise; Update depends on
    /// this when it uses the null-forgiving operator.
    /// </summary>
    private readonly ILiteDatabaseAsync? _userBasedDb;

    /// <summary>
    /// Any failure here, whether a null database or an exception from Database() or GetCollection,
    /// comes out as the same ArgumentException, and the underlying exception is not attached.
    /// </summary>
    public LocalDatabaseAccess(IUserDb db, string dbName)
    {
        _dbName = dbName;

        try
        {
            _userBasedDb = db.Database();
            if (_userBasedDb == null) throw new ArgumentException("Error getting Db");
            _collection = _userBasedDb.GetCollection<T>(dbName);
        }
        catch
        {
            throw new ArgumentException("Error getting Db");
        }
    }

    /// <summary>
    /// Removes every document from the collection; unlike the other public methods it does no
    /// logging.
    /// </summary>
    public async Task FlushCollection()
    {
        await _collection.DeleteAllAsync();
    }

    /// <summary>
    /// Finds public properties of T that carry MemberIndexer directly (the false argument skips
    /// inherited attributes) and asks for a non-unique index on each, named after the property; for
    /// example, a marked property Name leads to EnsureIndexAsync("Name", false).
    /// </summary>
    private void CreateIndex()
    {
        var props = typeof(T).GetProperties();

        var indexedProps = props
            .Select(p => new { p, attr = p.GetCustomAttributes(typeof(MemberIndexer), false) })
            .Where(e => e.attr.Length != 0)
            .Select(e => e.p.Name);

        foreach (var word in indexedProps) _collection.EnsureIndexAsync(word, false);
    }

    public async Task<bool> Insert(T data,
        [CallerMemberName] string callerMethod = "", [CallerFilePath] string callerFilePath = "",
        [CallerLineNumber] int callerLineNumber = 0)
    {
        try
        {
            // Indexes are requested only while the collection does not yet exist, so they are set
            // up just before the first insert creates it and are not requested again on later
            // inserts.
            if (_userBasedDb != null && !await _userBasedDb.CollectionExistsAsync(_dbName)) CreateIndex();
            await _collection.InsertAsync(data);

            return true;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception e)
        {
            await LogError.ErrorLog(callerMethod, callerLineNumber, callerFilePath, "Insert Error", e.Message);
            throw;
        }
    }

    public async Task<bool> InsertMany(List<T> data,
        [CallerMemberName] string callerMethod = "", [CallerFilePath] string callerFilePath = "",
        [CallerLineNumber] int callerLineNumber = 0)
    {
        try
        {
            if (_userBasedDb != null && !await _userBasedDb.CollectionExistsAsync(_dbName)) CreateIndex();
            // All items in the list go through a single bulk insert call, with the same one-time
            // index step beforehand.
            await _collection.InsertBulkAsync(data);

            return true;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception e)
        {
            await LogError.ErrorLog(callerMethod, callerLineNumber, callerFilePath, "Insert Many Error", e.Message);
            throw;
        }
    }

    /// <summary>
    /// The whole collection is loaded and then sorted in memory, because sort is a compiled
    /// delegate rather than an expression the query engine could translate; the default is
    /// descending.
    /// </summary>
    public async Task<List<T>> SelectAndSortAll(Func<T, object> sort, bool ascending = false,
        [CallerMemberName] string callerMethod = "", [CallerFilePath] string callerFilePath = "",
        [CallerLineNumber] int callerLineNumber = 0)
    {
        try
        {
            if (!ascending)
            {
                var data = await _collection.FindAllAsync();
                return data.OrderByDescending(sort).ToList();
            }

            {
                var data = await _collection.FindAllAsync();
                return data.OrderBy(sort).ToList();
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception e)
        {
            await LogError.ErrorLog(callerMethod, callerLineNumber, callerFilePath, "Select and Sort Query Error",
                e.Message);
            throw;
        }
    }

    /// <summary>
    /// The filter runs in LiteDB, but the sort delegate is applied in memory to the matches, so
    /// every match is loaded before ordering.
    /// </summary>
    public async Task<List<T>> SelectAndSort(Expression<Func<T, bool>> query, Func<T, object> sort,
        bool ascending = false,
        [CallerMemberName] string callerMethod = "", [CallerFilePath] string callerFilePath = "",
        [CallerLineNumber] int callerLineNumber = 0)
    {
        try
        {
            if (!ascending)
            {
                var data = await _collection.FindAsync(query);
                return data.OrderByDescending(sort).ToList();
            }

            {
                var data = await _collection.FindAsync(query);
                return data.OrderBy(sort).ToList();
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception e)
        {
            await LogError.ErrorLog(callerMethod, callerLineNumber, callerFilePath, "Select and Sort Query Error",
                e.Message);
            throw;
        }
    }

    /// <summary>
    /// With a sort expression, ordering happens in the query before Skip and Limit, so pages follow
    /// the sort order; for example, skip 20 and limit 10 return the 21st to 30th matches in that
    /// order. With no sort, FindAsync pages in the order the collection returns documents. Without
    /// an explicit limit, at most 5000 results are returned.
    /// </summary>
    public async Task<List<T>> Select(Expression<Func<T, bool>> query, int skip = 0, int limit = 5000,
        Expression<Func<T, object>>? sort = null, bool isAscending = false,
        [CallerMemberName] string callerMethod = "", [CallerFilePath] string callerFilePath = "",
        [CallerLineNumber] int callerLineNumber = 0)
    {
        try
        {
            if (sort != null && !isAscending)
                return await _collection.Query()
                    .Where(query)
                    .OrderByDescending(sort)
                    .Skip(skip)
                    .Limit(limit)
                    .ToListAsync();
            if (sort != null)
                return await _collection.Query()
                    .Where(query)
                    .OrderBy(sort)
                    .Skip(skip)
                    .Limit(limit)
                    .ToListAsync();
            {
                var data = await _collection.FindAsync(query, skip, limit);
                return data.ToList();
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception e)
        {
            await LogError.ErrorLog(callerMethod, callerLineNumber, callerFilePath, "Select Query Error", e.Message);
            throw;
        }
    }

    /// <summary>
    /// Passes the caller details on explicitly, so a logged error names the code that called
    /// SelectById rather than this method.
    /// </summary>
    public Task<List<T>> SelectById(Expression<Func<T, bool>> query, int skip = 0, int limit = 5000,
        Expression<Func<T, object>>? sort = null, bool isAscending = false,
        [CallerMemberName] string callerMethod = "", [CallerFilePath] string callerFilePath = "",
        [CallerLineNumber] int callerLineNumber = 0)
    {
        return Select(query, skip, limit, sort, isAscending, callerMethod, callerFilePath, callerLineNumber);
    }

    /// <summary>
    /// Returns only _id plus the members named by the include lambdas, as partially filled T
    /// objects, with the same filter, sort and paging options as Select.
    /// </summary>
    public async Task<List<T>> Include(Expression<Func<T, bool>> query, List<Expression<Func<T, object>>> includes,
        int skip = 0, int limit = 5000,
        Expression<Func<T, object>>? sort = null, bool isAscending = false, [CallerMemberName] string callerMethod = "",
        [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0)
    {
        try
        {
            var req = _collection.Query();
            // The values these calls return are not kept; skip and limit take effect only through
            // state that the query builder holds on req.
            req.Skip(skip)
                .Limit(limit);

            // Builds a LiteDB projection document; for example, includes x => x.Name and x =>
            // x.Age give "{ _id, Name, Age }".
            var fields = "{ _id";

            foreach (var include in includes)
            {
                // Lambdas that return value types are wrapped in a conversion to object, so the
                // operand of the UnaryExpression is unwrapped to reach the member. A body that is
                // neither a member access nor a unary expression throws InvalidCastException,
                // which is logged and rethrown below. The name used is the CLR member name.
                var name = (include.Body as MemberExpression ?? ((UnaryExpression)include.Body).Operand as MemberExpression)?.Member.Name;

                // Skips includes whose unwrapped body is not a member access, for example a method
                // call inside the conversion.
                if (string.IsNullOrWhiteSpace(name))
                    continue;

                // Append the field.
                fields += ", " + name;
            }

            fields += " }";

            req.Select(fields);


            // Sort direction is chosen as in Select; with no sort expression, results come back in
            // query order.
            if (sort != null)
            {
                if (!isAscending)
                    return await req.Where(query).OrderByDescending(sort).ToListAsync();

                return await req.Where(query).OrderBy(sort).ToListAsync();
            }

            return await req.Where(query).ToListAsync();
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception e)
        {
            await LogError.ErrorLog(callerMethod, callerLineNumber, callerFilePath, "Select Query Error", e.Message);
            throw;
        }
    }

    public Task<List<T>> IncludeById(Expression<Func<T, bool>> query, List<Expression<Func<T, object>>> includes,
        int skip = 0, int limit = 5000,
        Expression<Func<T, object>>? sort = null, bool isAscending = false, [CallerMemberName] string callerMethod = "",
        [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0)
    {
        return Include(query, includes, skip, limit, sort, isAscending, callerMethod, callerFilePath, callerLineNumber);
    }

    /// <summary>
    /// Projects every mapped field of T except the named members and any field called "Id", then
    /// applies the filter with skip/limit paging.
    /// </summary>
    public async Task<List<T>> Exclude(Expression<Func<T, bool>> query, List<Expression<Func<T, object>>> excludes,
        int skip = 0,
        int limit = 5000, [CallerMemberName] string callerMethod = "",
        [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0)
    {
        try
        {
            // Member names are taken from the lambdas as in Include and are compared as-is with
            // the mapper's field names, so an exclusion takes effect only when the two names are
            // identical.
            var toExcludes = excludes.Select(i => (i.Body as MemberExpression ?? ((UnaryExpression)i.Body).Operand as MemberExpression)?.Member.Name)
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .ToList();

            var names = _collection.EntityMapper.Members.Select(p => p.FieldName).ToList();

            // Each kept field is appended with a trailing comma; for example, fields _id, Name,
            // Notes with Notes excluded give "{ _id,Name,".
            var fields = names
                .Where(i => !toExcludes.Exists(p => p == i) && i != "Id")
                .Aggregate("{ ", (current, i) => current + i + ",");

            // Drops the last comma and closes the document, turning "{ _id,Name," into "{ _id,Name
            // }"; if every field is excluded the result is "{ }".
            fields = fields.TrimEnd([' ', ',']) + " }";
            var req = _collection.Query();

            req.Select(fields).Skip(skip).Limit(limit);

            return await req.Where(query).ToListAsync();
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception e)
        {
            await LogError.ErrorLog(callerMethod, callerLineNumber, callerFilePath, "Select Query Error", e.Message);
            throw;
        }
    }

    /// <summary>
    /// Returns the first document matching the predicate, or default when none match.
    /// </summary>
    public async Task<T?> SelectOne(Expression<Func<T, bool>> selectQuery,
        [CallerMemberName] string callerMethod = "", [CallerFilePath] string callerFilePath = "",
        [CallerLineNumber] int callerLineNumber = 0)
    {
        try
        {
            var data = await _collection.FindOneAsync(selectQuery);
            return data;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception e)
        {
            await LogError.ErrorLog(callerMethod, callerLineNumber, callerFilePath, "Select One Query Error",
                e.Message);
            throw;
        }
    }

    public Task<T?> SelectOneById(Expression<Func<T, bool>> selectQuery, string callerMethod = "",
        string callerFilePath = "",
        int callerLineNumber = 0)
    {
        return SelectOne(selectQuery, callerMethod, callerFilePath, callerLineNumber);
    }

    /// <summary>
    /// Projects _id plus the included members, as in Include, and returns the first match; with an
    /// empty includes list the projection is "{ _id }".
    /// </summary>
    public async Task<T?> SelectOne(Expression<Func<T, bool>> selectQuery, List<Expression<Func<T, object>>> includes,
        [CallerMemberName] string callerMethod = "", [CallerFilePath] string callerFilePath = "",
        [CallerLineNumber] int callerLineNumber = 0)
    {
        try
        {
            var query = _collection.Query();

            var fields = includes
                .Select(i => (i.Body as MemberExpression ?? ((UnaryExpression)i.Body).Operand as MemberExpression)?
                    .Member.Name)
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .Aggregate("{ _id", (current, name) => current + ", " + name);

            fields = fields + " }";

            query.Select(fields);

            return await query.Where(selectQuery).FirstOrDefaultAsync();
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception e)
        {
            await LogError.ErrorLog(callerMethod, callerLineNumber, callerFilePath, "Select One Query Error",
                e.Message);
            throw;
        }
    }

    /// <summary>
    /// Orders the whole collection by the given key from highest to lowest and returns the first
    /// document, that is, the one with the largest key, or default when the collection is empty.
    /// </summary>
    public async Task<T?> LastSync(Expression<Func<T, object>> order,
        [CallerMemberName] string callerMethod = "", [CallerFilePath] string callerFilePath = "",
        [CallerLineNumber] int callerLineNumber = 0)
    {
        try
        {
            return await _collection.Query()
                .OrderByDescending(order)
                .FirstOrDefaultAsync();
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception e)
        {
            await LogError.ErrorLog(callerMethod, callerLineNumber, callerFilePath, "Last Sync Query Error",
                e.Message);
            throw;
        }
    }

    /// <summary>
    /// Counts every document in the collection. With no separate cancellation catch, an
    /// OperationCanceledException is logged here before it is rethrown.
    /// </summary>
    public async Task<long> SearchCount([CallerMemberName] string callerMethod = "",
        [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0)
    {
        try
        {
            var count = await _collection
                .LongCountAsync();

            return count;
        }
        catch (Exception e)
        {
            await LogError.ErrorLog(callerMethod, callerLineNumber, callerFilePath, "Search Count Error", e.Message);
            throw;
        }
    }

    /// <summary>
    /// Counts matching documents; like the unfiltered overload, it also logs cancellations.
    /// </summary>
    public async Task<long> SearchCount(Expression<Func<T, bool>> query, [CallerMemberName] string callerMethod = "",
        [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0)
    {
        try
        {
            var count = await _collection
                .LongCountAsync(query);

            return count;
        }
        catch (Exception e)
        {
            await LogError.ErrorLog(callerMethod, callerLineNumber, callerFilePath, "Query Count Error", e.Message);
            throw;
        }
    }

    public Task<long> SearchCountById(Expression<Func<T, bool>> query, string callerMethod = "",
        string callerFilePath = "",
        int callerLineNumber = 0)
    {
        return SearchCount(query, callerMethod, callerFilePath, callerLineNumber);
    }

    /// <summary>
    /// Upsert inserts the document when no document with its id exists and replaces the stored one
    /// otherwise; on success the method always returns true, and failures are rethrown rather than
    /// returned as false.
    /// </summary>
    public async Task<bool> Update(T collections,
        [CallerMemberName] string callerMethod = "", [CallerFilePath] string callerFilePath = "",
        [CallerLineNumber] int callerLineNumber = 0)
    {
        try
        {
            if (!await _userBasedDb!.CollectionExistsAsync(_dbName)) CreateIndex();
            await _collection.UpsertAsync(collections);
            return true;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception e)
        {
            await LogError.ErrorLog(callerMethod, callerLineNumber, callerFilePath, "Update Query Error", e.Message);
            throw;
        }
    }

    /// <summary>
    /// Despite the parameter name, any predicate is accepted and every matching document is
    /// deleted; the result is true only when at least one was removed.
    /// </summary>
    public async Task<bool> Delete(Expression<Func<T, bool>> id,
        [CallerMemberName] string callerMethod = "", [CallerFilePath] string callerFilePath = "",
        [CallerLineNumber] int callerLineNumber = 0)
    {
        try
        {
            var records = await _collection
                .DeleteManyAsync(id);

            return records > 0;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception e)
        {
            await LogError.ErrorLog(callerMethod, callerLineNumber, callerFilePath, "Delete Query Error", e.Message);
            throw;
        }
    }
}
