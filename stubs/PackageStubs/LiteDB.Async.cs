// Replacement of the LiteDB.Async package (not served here): the members the local database code calls,
// each running the real LiteDB call on the thread pool, one at a time for each database, as that package does.
using System.Linq.Expressions;

namespace LiteDB.Async;

public interface ILiteDatabaseAsync : IDisposable
{
    ILiteCollectionAsync<T> GetCollection<T>(string name);
    Task<bool> CollectionExistsAsync(string name);
}

public interface ILiteCollectionAsync<T>
{
    EntityMapper EntityMapper { get; }
    Task<int> DeleteAllAsync();
    Task<bool> EnsureIndexAsync(string name, bool unique = false);
    Task<BsonValue> InsertAsync(T entity);
    Task<int> InsertBulkAsync(IEnumerable<T> entities);
    Task<IEnumerable<T>> FindAllAsync();
    Task<IEnumerable<T>> FindAsync(Expression<Func<T, bool>> predicate, int skip = 0, int limit = int.MaxValue);
    Task<T> FindOneAsync(Expression<Func<T, bool>> predicate);
    Task<long> LongCountAsync();
    Task<long> LongCountAsync(Expression<Func<T, bool>> predicate);
    Task<bool> UpsertAsync(T entity);
    Task<int> DeleteManyAsync(Expression<Func<T, bool>> predicate);
    ILiteQueryableAsync<T> Query();
}

public interface ILiteQueryableAsyncResult<T>
{
    ILiteQueryableAsyncResult<T> Skip(int offset);
    ILiteQueryableAsyncResult<T> Limit(int limit);
    Task<List<T>> ToListAsync();
    Task<T> FirstOrDefaultAsync();
}

public interface ILiteQueryableAsync<T> : ILiteQueryableAsyncResult<T>
{
    ILiteQueryableAsync<T> Where(Expression<Func<T, bool>> predicate);
    ILiteQueryableAsync<T> OrderBy<TKey>(Expression<Func<T, TKey>> keySelector);
    ILiteQueryableAsync<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector);
    ILiteQueryableAsyncResult<BsonDocument> Select(BsonExpression selector);
}

public sealed class LiteDatabaseAsync(ILiteDatabase database, bool disposeDatabase = false) : ILiteDatabaseAsync
{
    private readonly SemaphoreSlim _oneAtATime = new(1, 1);

    public ILiteCollectionAsync<T> GetCollection<T>(string name) => new LiteCollectionAsync<T>(database.GetCollection<T>(name), this);

    public Task<bool> CollectionExistsAsync(string name) => Run(() => database.CollectionExists(name));

    internal async Task<TResult> Run<TResult>(Func<TResult> call)
    {
        await _oneAtATime.WaitAsync();
        try
        {
            return await Task.Run(call);
        }
        finally
        {
            _oneAtATime.Release();
        }
    }

    public void Dispose()
    {
        if (disposeDatabase)
            database.Dispose();
    }
}

internal sealed class LiteCollectionAsync<T>(ILiteCollection<T> collection, LiteDatabaseAsync db) : ILiteCollectionAsync<T>
{
    private Task<TResult> Run<TResult>(Func<TResult> call) => db.Run(call);

    public EntityMapper EntityMapper => collection.EntityMapper;
    public Task<int> DeleteAllAsync() => Run(collection.DeleteAll);
    public Task<bool> EnsureIndexAsync(string name, bool unique = false) => Run(() => collection.EnsureIndex(name, unique));
    public Task<BsonValue> InsertAsync(T entity) => Run(() => collection.Insert(entity));
    public Task<int> InsertBulkAsync(IEnumerable<T> entities) => Run(() => collection.InsertBulk(entities));
    public Task<IEnumerable<T>> FindAllAsync() => Run(() => (IEnumerable<T>)collection.FindAll().ToList());
    public Task<IEnumerable<T>> FindAsync(Expression<Func<T, bool>> predicate, int skip = 0, int limit = int.MaxValue)
        => Run(() => (IEnumerable<T>)collection.Find(predicate, skip, limit).ToList());
    public Task<T> FindOneAsync(Expression<Func<T, bool>> predicate) => Run(() => collection.FindOne(predicate));
    public Task<long> LongCountAsync() => Run(collection.LongCount);
    public Task<long> LongCountAsync(Expression<Func<T, bool>> predicate) => Run(() => collection.LongCount(predicate));
    public Task<bool> UpsertAsync(T entity) => Run(() => collection.Upsert(entity));
    public Task<int> DeleteManyAsync(Expression<Func<T, bool>> predicate) => Run(() => collection.DeleteMany(predicate));
    public ILiteQueryableAsync<T> Query() => new LiteQueryableAsync<T>(collection.Query(), db);
}

internal class LiteQueryableAsyncResult<T>(ILiteQueryableResult<T> result, LiteDatabaseAsync db) : ILiteQueryableAsyncResult<T>
{
    public ILiteQueryableAsyncResult<T> Skip(int offset) => new LiteQueryableAsyncResult<T>(result.Skip(offset), db);
    public ILiteQueryableAsyncResult<T> Limit(int limit) => new LiteQueryableAsyncResult<T>(result.Limit(limit), db);
    public Task<List<T>> ToListAsync() => db.Run(result.ToList);
    public Task<T> FirstOrDefaultAsync() => db.Run(result.FirstOrDefault);
}

internal sealed class LiteQueryableAsync<T>(ILiteQueryable<T> query, LiteDatabaseAsync db) : LiteQueryableAsyncResult<T>(query, db), ILiteQueryableAsync<T>
{
    public ILiteQueryableAsync<T> Where(Expression<Func<T, bool>> predicate) => new LiteQueryableAsync<T>(query.Where(predicate), db);
    public ILiteQueryableAsync<T> OrderBy<TKey>(Expression<Func<T, TKey>> keySelector) => new LiteQueryableAsync<T>(query.OrderBy(keySelector), db);
    public ILiteQueryableAsync<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector) => new LiteQueryableAsync<T>(query.OrderByDescending(keySelector), db);
    public ILiteQueryableAsyncResult<BsonDocument> Select(BsonExpression selector) => new LiteQueryableAsyncResult<BsonDocument>(query.Select(selector), db);
}
