/*
 * Opens the user's LiteDB database once and caches it in a static field shared by all instances.
 * The file name and password come from the JSON model kept in secure storage. Disposed closes the
 * cached database so a later Database call opens it again.
 */
using CommonLibrary.Models;
using LiteDB;
using LiteDB.Async;
using Microsoft.Maui.Storage;
using System;
using System.IO;
using System.Text.Json;
using JsonSerializer = System.Text.Json.JsonSerializer;
using System.Threading.Tasks;
using UIApplicationLayer.Processors;
using CommonLibrary.Processor;

namespace Galrotro.AllPlatform.Processors
{
    public class GetUserDb : IUserDb
    {
        private static LiteDatabaseAsync? _db;

        public ILiteDatabaseAsync Database()
        {
            if (_db != null)
                return _db;
            // Database is synchronous, so the async secure-storage read is waited on here.
            var item = Task.Run(async () =>
            {
                return await SecureStorage.Default.GetAsync("kLLaoviMJtYUFH4A1FPc7X");
            }).Result;
            // Missing or unreadable data disposes any cached database before throwing
            // ArgumentException.
            if (string.IsNullOrWhiteSpace(item))
            {
                Disposed();
                throw new ArgumentException("Error getting data");
            }
            var fancy = JsonSerializer.Deserialize<SecureStorageModel>(item);
            if (fancy == null)
            {
                Disposed();
                throw new ArgumentException("Error getting data");
            }
            // For example, a DatabaseName of X gives X.db inside Functions.DatabaseDirectory.
            var filename = Path.Combine(Functions.DatabaseDirectory, $"{fancy.DatabaseName}.db");
            var db = new LiteDatabase(new LiteDB.Engine.LiteEngine(new LiteDB.Engine.EngineSettings()
            {
                Password = (fancy.DatabasePassword),
                Filename = filename,
                AutoRebuild = true
            }));
            // Enum values are stored as integers in documents.
            db.Mapper.EnumAsInteger = true;

            _db = new LiteDatabaseAsync(db, true);
            return _db;
        }

        public void Disposed()
        {
            // Exceptions from disposing are swallowed, so the error paths in Database still reach
            // their own throw.
            try
            {
                _db?.Dispose();
                _db = null!;
            }
            catch
            {
            }
        }
    }
}
