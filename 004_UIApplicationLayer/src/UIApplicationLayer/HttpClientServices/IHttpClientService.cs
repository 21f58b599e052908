/*
 * Declares the server calls the UI layer makes, most addressed by a controller and route: typed
 * queries sent as an object or a string parameter, typed deletes, file downloads, and exports
 * returned as bytes or a string, plus a logged-out check.
 */
namespace UIApplicationLayer.HttpClientServices
{
    public interface IHttpClientService
    {
        Task<T> HttpClientQuery<T>(object query, string controller, string route, CancellationToken ctl, TimeSpan? timeout = null);
        Task<T> HttpClientQueryGet<T>(string param, string controller, string route, CancellationToken ctl = default, TimeSpan? timeout = null);
        /// <summary>
        /// TA types the identifier and T the result; only the two query calls accept an optional
        /// timeout.
        /// </summary>
        Task<T> HttpClientDelete<T, TA>(TA id, string controller, string route, CancellationToken ctl);
        Task<bool> DownloadFile(string controller, string route, CancellationToken ctl, string dir);
        Task DownloadFile(string directUrl, string filename, CancellationToken ctl);
        Task<byte[]> ExporterPost(object query, string controller, string route, CancellationToken ctl);
        Task<string> ExporterPostToFile(object query, string controller, string route, CancellationToken ctl);
        Task<string> ExporterGetToFile(string param, string controller, string route, string ext, CancellationToken ctl);
        Task<byte[]> ExporterGet(string param, string controller, string route, CancellationToken ctl);
        Task<string> ExporterGetToFile(string param, string controller, string route, CancellationToken ctl = default);
        bool IsUserLoggedOut();
    }
}
