/*
 * Wraps one named LiteDB collection of T, opened from a per-user database that an IUserDb
 * supplies, behind the ILocalDataAccess<T> operations for inserting, querying, counting, upserting
 * and deleting. The constructor resolves the database and the collection once, and every data
 * method then works on that shared collection. The insert and update methods first check whether
 * the collection exists yet and, if it does not, request indexes on properties marked with
 * MemberIndexer before writing. Most methods catch failures, pass the caller's method, file and
 * line to LogError.ErrorLog and rethrow, while cancellation is rethrown without logging.
 */
using LiteDB;
using LiteDB.Async;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using UIApplicationLayer.DataAccess;
using CommonLibrary.Processor;
using CommonLibrary.Processor.CustomAuthorized;
using System.Collections.Concurrent;

namespace Galrotro.AllPlatform.Processors
{
    public class LocalDatabaseAccess<T> : ILocalDataAccess<T> where T : new()
    {
        /// <summary>
        /// Collection handle obtained once in the constructor and shared by every query and write
        /// below.
        /// </summary>
        private readonly ILiteCollectionAsync<T> _collection;

        /// <summary>
        /// Name used both to open the collection and to ask the database whether that collection
        /// exists yet.
        /// </summary>
        private readonly string _dbName;

        /// <summary>
        /// Per-user database the collection belongs to; the insert and update paths query it for
        /// collection existence.
        /// </summary>
        private readonly ILiteDatabaseAsync _userBasedDb;

        /// <summary>
        /// Both a null database and any exception from opening the database or collection surface
        /// as the same ArgumentException, so the original exception and its message are not passed
        /// on.
        /// </summary>
        public LocalDatabaseAccess(
            IUserDb db, string dbName)
        {

            _dbName = dbName;

            try
            {
                _userBasedDb = db.Database();

                if (_userBasedDb == null)
                {
                    throw new ArgumentException("Error getting Db");
                }

                _collection = _userBasedDb.GetCollection<T>(dbName);

            }
            catch
            {
                throw new ArgumentException("Error getting Db");
            }
        }



        /// <summary>
        /// Removes every document but keeps the collection; unlike the other operations it does no
        /// logging, so failures reach the caller directly.
        /// </summary>
        public async Task FlushCollection()
        {
            await _collection.DeleteAllAsync();
        }

        //Custom Index Setup
        private void CreateIndex()
        {

            var properties = typeof(T).GetProperties()
                .Select(p => new { p, attr = p.GetCustomAttributes(typeof(MemberIndexer), false) })
                .Where(e => e.attr.Length > 0)
                .Select(e => e.p.Name);

            foreach (var item in properties)
            {
                _collection.EnsureIndexAsync(item);
            }

        }

        /// <summary>
        /// The caller-info parameters are filled in by the compiler from the call site, so the
        /// error log names the code that called Insert rather than this class.
        /// </summary>
        public async Task<bool> Insert(
            T data,
            [CallerMemberName] string callerMethod = "",
            [CallerFilePath] string callerFilePath = "",
            [CallerLineNumber] int callerLineNumber = 0)
        {
            try
            {

                // Index setup runs only while the collection is absent; the first successful
                // insert creates it, so later inserts skip CreateIndex.
                if (_userBasedDb != null && !await _userBasedDb.CollectionExistsAsync(_dbName))
                {
                    CreateIndex();
                }

                // Reaching the return means the insert did not throw; any failure leaves through
                // the catch blocks, so false is never returned.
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



        /// <summary>
        /// Same flow as Insert but writes the whole list in one bulk call; the index check happens
        /// once per call, not per item.
        /// </summary>
        public async Task<bool> InsertMany(
            List<T> data,
            [CallerMemberName] string callerMethod = "",
            [CallerFilePath] string callerFilePath = "",
            [CallerLineNumber] int callerLineNumber = 0)
        {
            try
            {
                if (_userBasedDb != null && !await _userBasedDb.CollectionExistsAsync(_dbName))
                {
                    CreateIndex();
                }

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
        /// Loads every document and sorts in memory with the given delegate, so the whole
        /// collection is materialized; the default is descending, e.g. sort by date with ascending
        /// left false gives the newest first.
        /// </summary>
        public async Task<List<T>> SelectAndSortAll(
            Func<T, object> sort,
            bool ascending = false,
            [CallerMemberName] string callerMethod = "",
            [CallerFilePath] string callerFilePath = "",
            [CallerLineNumber] int callerLineNumber = 0)
        {
            try
            {
                List<T> data;

                if (!ascending)
                {
                    data = [.. (await _collection.FindAllAsync()).OrderByDescending(sort)];
                }
                else
                {
                    data = [.. (await _collection.FindAllAsync()).OrderBy(sort)];
                }

                return data;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                await LogError.ErrorLog(callerMethod, callerLineNumber, callerFilePath, "Select and Sort Query Error", e.Message);

                throw;
            }
        }



        /// <summary>
        /// Fetches all matches by passing offset 0 and int.MaxValue as the limit, then sorts the
        /// results in memory with the delegate, so no paging is applied.
        /// </summary>
        public async Task<List<T>> SelectAndSort(
            Expression<Func<T, bool>> query,
            Func<T, object> sort,
            bool ascending = false,
            [CallerMemberName] string callerMethod = "",
            [CallerFilePath] string callerFilePath = "",
            [CallerLineNumber] int callerLineNumber = 0)
        {
            try
            {
                List<T> data;

                if (!ascending)
                {
                    data = [.. (await _collection.FindAsync(query, 0, int.MaxValue)).OrderByDescending(sort)];
                }
                else
                {
                    data = [.. (await _collection.FindAsync(query, 0, int.MaxValue)).OrderBy(sort)];
                }

                return data;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                await LogError.ErrorLog(callerMethod, callerLineNumber, callerFilePath, "Select and Sort Query Error", e.Message);

                throw;
            }
        }


        /// <summary>
        /// With a sort key, filtering, ordering, skip and limit all run as one LiteDB query, so the
        /// page is taken after ordering; without one, FindAsync pages the matches in the
        /// collection's natural order. The default limit is 5000.
        /// </summary>
        public async Task<List<T>> Select(
            Expression<Func<T, bool>> query,
            int skip = 0,
            int limit = 5000,
            Expression<Func<T, object>>? sort = null,
            bool isAscending = false,
            [CallerMemberName] string callerMethod = "",
            [CallerFilePath] string callerFilePath = "",
            [CallerLineNumber] int callerLineNumber = 0)
        {
            try
            {
                if (sort != null)
                {
                    if (isAscending)
                    {
                        return await _collection.Query().Where(query).OrderBy(sort).Skip(skip).Limit(limit).ToListAsync();
                    }
                    else
                    {
                        return await _collection.Query().Where(query).OrderByDescending(sort).Skip(skip).Limit(limit).ToListAsync();
                    }
                }
                else
                {
                    return [.. await _collection.FindAsync(query, skip, limit)];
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
        /// Forwards to Select; the caller-info attributes here mean the log records the original
        /// caller, not this wrapper.
        /// </summary>
        public Task<List<T>> SelectById(
            Expression<Func<T, bool>> query,
            int skip = 0,
            int limit = 5000,
            Expression<Func<T, object>>? sort = null,
            bool isAscending = false,
            [CallerMemberName] string callerMethod = "",
            [CallerFilePath] string callerFilePath = "",
            [CallerLineNumber] int callerLineNumber = 0) => Select(query, skip, limit, sort!, isAscending, callerMethod, callerFilePath, callerLineNumber);

        /// <summary>
        /// Builds a projection that keeps _id plus the named members, then applies the filter and
        /// optional sort.
        /// </summary>
        public async Task<List<T>> Include(
            Expression<Func<T, bool>> query,
            List<Expression<Func<T, object>>> includes,
            int skip = 0,
            int limit = 5000,
            Expression<Func<T, object>>? sort = null,
            bool isAscending = false,
            [CallerMemberName] string callerMethod = "",
            [CallerFilePath] string callerFilePath = "",
            [CallerLineNumber] int callerLineNumber = 0)
        {
            try
            {

                var collections = _collection.Query();
                
                // The return value is discarded, so the paging relies on this call applying to
                // collections itself.
                collections.Skip(skip).Limit(limit);

                // Projection text starts with _id, so that field is always requested; with an
                // empty includes list the result is "{ _id }".
                var t = "{ _id";

                foreach (var item in includes)
                {

                    // A member of value type boxed to object is wrapped in a conversion node, so
                    // its Operand holds the member access; for x => x.Age that yields Age.
                    var memberExpression = item.Body as MemberExpression ?? (item.Body as UnaryExpression)!.Operand as MemberExpression;
                    string? name = memberExpression?.Member.Name;

                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        // Skipped names add nothing; includes x => x.Name and x => x.Age give "{
                        // _id, Name, Age }".
                        t += ", " + name;

                    }
                }

                t += " }";

                // Like the paging above, the projection result is discarded and relies on changing
                // collections directly.
                collections.Select(t);

                if (sort != null)
                {
                    if (isAscending)
                    {
                        return await collections.Where(query).OrderBy(sort).ToListAsync();
                    }
                    else
                    {
                        return await collections.Where(query).OrderByDescending(sort).ToListAsync();
                    }
                }
                else
                {
                    return await collections.Where(query).ToListAsync();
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
        /// Forwards to Include unchanged, keeping the caller-info values of the original call site.
        /// </summary>
        public Task<List<T>> IncludeById(
            Expression<Func<T, bool>> query,
            List<Expression<Func<T, object>>> includes,
            int skip = 0,
            int limit = 5000,
            Expression<Func<T, object>>? sort = null,
            bool isAscending = false,
            [CallerMemberName] string callerMethod = "",
            [CallerFilePath] string callerFilePath = "",
            [CallerLineNumber] int callerLineNumber = 0) => Include(query, includes, skip, limit, sort, isAscending, callerMethod, callerFilePath, callerLineNumber);

        /// <summary>
        /// Requests every mapped field except the excluded ones instead of naming the wanted ones.
        /// </summary>
        public async Task<List<T>> Exclude(
            Expression<Func<T, bool>> query,
            List<Expression<Func<T, object>>> excludes,
            int skip = 0,
            int limit = 5000,
            [CallerMemberName] string callerMethod = "",
            [CallerFilePath] string callerFilePath = "",
            [CallerLineNumber] int callerLineNumber = 0)
        {
            try
            {


                // Member names are taken as in Include; expressions that yield no name are dropped
                // from the list.
                var toExcludes = excludes.Select(i =>
                {

                    var memberExpression = i.Body as MemberExpression ?? (i.Body as UnaryExpression)!.Operand as MemberExpression;
                    string? name = memberExpression?.Member.Name;

                    return name;
                }).Where(name => !string.IsNullOrWhiteSpace(name)).ToList();

                // Names are compared with the mapper's stored field names, and a field named
                // exactly Id is always left out.
                var fields = _collection.EntityMapper.Members.Select(p => p.FieldName).ToList().Where(i => !toExcludes.Exists(p => p == i) && i != "Id");


                // Fields _id, Name and Age become "{ _id,Name,Age }": each name gets a trailing
                // comma, then the last comma is trimmed before the closing brace is added.
                string toSelect = fields.Aggregate("{ ", (current, i) => current + i + ",").TrimEnd(' ', ',') + " }";

                var collections = _collection.Query();

                // The projection, skip and limit are applied for their effect on collections; the
                // returned query is not kept.
                collections.Select(toSelect).Skip(skip).Limit(limit);



                return await collections.Where(query).ToListAsync();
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
        /// Returns the first document matching the predicate, or the default for T when none
        /// matches.
        /// </summary>
        public async Task<T> SelectOne(
            Expression<Func<T, bool>> selectQuery,
            [CallerMemberName] string callerMethod = "",
            [CallerFilePath] string callerFilePath = "",
            [CallerLineNumber] int callerLineNumber = 0)
        {
            try
            {
                return await _collection.FindOneAsync(selectQuery);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                await LogError.ErrorLog(callerMethod, callerLineNumber, callerFilePath, "Select One Query Error", e.Message);

                throw;
            }
        }

        /// <summary>
        /// These parameters have no caller-info attributes, so unless the caller passes them, empty
        /// strings and 0 reach the log.
        /// </summary>
        public Task<T> SelectOneById(
            Expression<Func<T, bool>> selectQuery,
            string callerMethod = "",
            string callerFilePath = "",
            int callerLineNumber = 0) => SelectOne(selectQuery, callerMethod, callerFilePath, callerLineNumber);

        /// <summary>
        /// Same projection building as Include, so only _id and the named members are requested,
        /// then the first match or the default for T is returned.
        /// </summary>
        public async Task<T> SelectOne(
            Expression<Func<T, bool>> selectQuery,
            List<Expression<Func<T, object>>> includes,
            [CallerMemberName] string callerMethod = "",
            [CallerFilePath] string callerFilePath = "",
            [CallerLineNumber] int callerLineNumber = 0)
        {
            try
            {
                var fetchCollection = _collection.Query();



                var t = "{ _id";

                foreach (var item in includes)
                {

                    var memberExpression = item.Body as MemberExpression ?? (item.Body as UnaryExpression)!.Operand as MemberExpression;
                    string? name = memberExpression?.Member.Name;

                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        t += ", " + name;

                    }
                }

                t += " }";


                fetchCollection.Select(t);

                return await fetchCollection.Where(selectQuery).FirstOrDefaultAsync();
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                await LogError.ErrorLog(callerMethod, callerLineNumber, callerFilePath, "Select One Query Error", e.Message);

                throw;
            }
        }



        /// <summary>
        /// Ordering by the key descending and taking the first gives the document with the largest
        /// key, e.g. the latest timestamp; an empty collection yields the default for T.
        /// </summary>
        public async Task<T> LastSync(
            Expression<Func<T, object>> order,
            [CallerMemberName] string callerMethod = "",
            [CallerFilePath] string callerFilePath = "",
            [CallerLineNumber] int callerLineNumber = 0)
        {
            try
            {
                var fetchCollection = _collection.Query();

                return await fetchCollection.OrderByDescending(order).FirstOrDefaultAsync();
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                await LogError.ErrorLog(callerMethod, callerLineNumber, callerFilePath, "Last Sync Query Error", e.Message);

                throw;
            }
        }

        /// <summary>
        /// Counts every document in the collection; there is no separate cancellation catch, so
        /// cancellation is logged before being rethrown.
        /// </summary>
        public async Task<long> SearchCount(
            [CallerMemberName] string callerMethod = "",
            [CallerFilePath] string callerFilePath = "",
            [CallerLineNumber] int callerLineNumber = 0)
        {
            try
            {
                return await _collection.LongCountAsync();
            }
            catch (Exception e)
            {
                await LogError.ErrorLog(callerMethod, callerLineNumber, callerFilePath, "Search Count Error", e.Message);

                throw;
            }
        }

        /// <summary>
        /// Counts documents matching the predicate, with the same logging of cancellation as the
        /// overload above.
        /// </summary>
        public async Task<long> SearchCount(
            Expression<Func<T, bool>> query,
            [CallerMemberName] string callerMethod = "",
            [CallerFilePath] string callerFilePath = "",
            [CallerLineNumber] int callerLineNumber = 0)
        {
            try
            {
                return await _collection.LongCountAsync(query);
            }
            catch (Exception e)
            {
                await LogError.ErrorLog(callerMethod, callerLineNumber, callerFilePath, "Query Count Error", e.Message);

                throw;
            }
        }

        /// <summary>
        /// Lacks caller-info attributes, so the logged location is empty unless the caller supplies
        /// it.
        /// </summary>
        public Task<long> SearchCountById(
            Expression<Func<T, bool>> query,
            string callerMethod = "",
            string callerFilePath = "",
            int callerLineNumber = 0) => SearchCount(query, callerMethod, callerFilePath, callerLineNumber);


        /// <summary>
        /// Upsert inserts the document when no document with its id exists and replaces it
        /// otherwise; as with Insert, index setup runs only before the collection exists.
        /// </summary>
        public async Task<bool> Update(
            T collections,
            [CallerMemberName] string callerMethod = "",
            [CallerFilePath] string callerFilePath = "",
            [CallerLineNumber] int callerLineNumber = 0)
        {
            try
            {
                if (!await _userBasedDb.CollectionExistsAsync(_dbName))
                {
                    CreateIndex();
                }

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
        /// Removes every document matching the predicate, not just one; returns true when at least
        /// one was removed and false when nothing matched.
        /// </summary>
        public async Task<bool> Delete(
            Expression<Func<T, bool>> id,
            [CallerMemberName] string callerMethod = "",
            [CallerFilePath] string callerFilePath = "",
            [CallerLineNumber] int callerLineNumber = 0)
        {
            try
            {
                var data = await _collection.DeleteManyAsync(id);
                return data > 0;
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
}
