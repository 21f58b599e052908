/*
 * Supplies the async LiteDB database handle and a Disposed call.
 */
using LiteDB.Async;

namespace Galrotro.AllPlatform.Processors;

public interface IUserDb
{
    public ILiteDatabaseAsync Database();
    public void Disposed();
}
