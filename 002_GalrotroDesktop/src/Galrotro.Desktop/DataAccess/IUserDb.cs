/*
 * Exposes the user's async LiteDB database and a Disposed cleanup call.
 */
using LiteDB.Async;

namespace Galrotro.Desktop.DataAccess;

public interface IUserDb
{
    ILiteDatabaseAsync Database();

    void Disposed();
}
