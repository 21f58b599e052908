/*
 * Lazily opens one password-protected LiteDB database and hands it out behind an async wrapper,
 * cached in a static field so every instance shares the same handle. The database name and
 * password come from SecureCredentials.GetData. Database() builds the handle on first use and
 * returns the cached one afterwards, while Disposed() releases it so the next call reopens. Any
 * failure while opening yields null rather than an exception.
 */
using Galrotro.Desktop.Processors;
using CommonLibrary.Processor;
using LiteDB;
using LiteDB.Async;
using LiteDB.Engine;

namespace Galrotro.Desktop.DataAccess;

public class GetUserDb : IUserDb
{
    private static ILiteDatabaseAsync? _db;

    public ILiteDatabaseAsync? Database()
    {
        if (_db is not null)
        {
            return _db;
        }

        try
        {
            var data = SecureCredentials.GetData();

            if (data is null)
            {
                this.Disposed();
                // This throw is caught by the enclosing catch, so missing credentials reach the
                // caller as a null return.
                throw new ArgumentException("Error getting data");
            }

            if (!Directory.Exists(Functions.DatabaseDirectory))
            {
                Directory.CreateDirectory(Functions.DatabaseDirectory);
            }

            // The file is named after the stored database name, e.g. name "main" gives "main.db"
            // inside the database directory.
            string databasePath = Path.Combine(Functions.DatabaseDirectory, $"{data.DatabaseName}.db");

            var setting = new EngineSettings
            {
                Password = data.DatabasePassword,
                Filename = databasePath,
                AutoRebuild = true
            };

            // EnumAsInteger makes the mapper store enum values as numbers rather than names.
            var database = new LiteDatabase(new LiteEngine(setting)) { Mapper = { EnumAsInteger = true } };
            // With disposeDatabase set, disposing this wrapper also disposes the underlying
            // LiteDatabase and its engine.
            _db = new LiteDatabaseAsync(database, disposeDatabase: true);

            return _db;
        }
        catch
        {
            return null;
        }
    }

    public void Disposed()
    {
        try
        {
            _db?.Dispose();
            // Clearing the field lets the next Database() call build a fresh connection instead of
            // returning a disposed one.
            _db = null;
        }
        catch
        {
        }
        
    }
}
