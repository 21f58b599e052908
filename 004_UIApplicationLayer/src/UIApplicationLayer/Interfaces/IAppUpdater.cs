/*
 * Declares a single asynchronous operation that checks for an application update.
 */
namespace UIApplicationLayer.Interfaces;

public interface IAppUpdater
{
    Task CheckAppUpdate();
}
