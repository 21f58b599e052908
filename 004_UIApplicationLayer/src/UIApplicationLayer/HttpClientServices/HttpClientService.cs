/*
 * Wraps a shared HttpClient that calls a backend by controller/route paths, sending and reading
 * camelCase JSON, and downloads exported files into a preview directory. Most request methods
 * attach the session JWT as a Bearer header before sending. On a 401 they call ReLogin, which
 * exchanges the refresh token through the Login/RefreshToken route by calling HttpClientQuery
 * itself, then updates both the session data and the locally stored token record. Most failures
 * become default, empty or false results rather than exceptions, and logout is signalled to the UI
 * by sending a LogOutUserModel through WeakReferenceMessenger. The _isUserLoggedOut flag is shared
 * state: ReLogin sets it on failures it cannot recover from, and successful data requests clear
 * it.
 */
using AsyncAwaitBestPractices;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

using UIApplicationLayer.DataAccess;
using UIApplicationLayer.Models;

namespace UIApplicationLayer.HttpClientServices
{
    /// <summary>
    /// The retry loops allow at most four attempts. The counter starts at 1 and must stay below
    /// maxRetries + 4 = 5, and it grows by one after each 401 followed by a successful re-login,
    /// and after each other HTTP failure.
    /// </summary>
    public class HttpClientService : IHttpClientService
    {
        /// <summary>
        /// Used for every request body and for most response bodies: camelCase names on write,
        /// case-insensitive names and trailing commas accepted on read.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            AllowTrailingCommas = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true
        };
        /// <summary>
        /// Its DefaultRequestHeaders.Authorization is overwritten before calls, so a header set
        /// earlier also goes out with later requests that do not set it themselves.
        /// </summary>
        private readonly HttpClient _client;
        /// <summary>
        /// Source of UserId, LicenseId, JwtToken and RefreshToken; ReLogin writes refreshed tokens
        /// back here so the next attempt picks them up.
        /// </summary>
        private readonly UserLocalData _sessionVariables;
        /// <summary>
        /// Resolved lazily, only inside ReLogin, to get the local store of RefreshTokenModel
        /// records.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Static, so only one re-login runs at a time across every instance of this service.
        /// </summary>
        private static readonly SemaphoreSlim SemaphoreSlim = new(1, 1);
        /// <summary>
        /// Read through IsUserLoggedOut; stays false until ReLogin hits a failure it cannot recover
        /// from.
        /// </summary>
        private bool _isUserLoggedOut;
        /// <summary>
        /// Local time of the last successful refresh. It starts at DateTime.MinValue, so the first
        /// ReLogin is never skipped.
        /// </summary>
        private DateTime _lastLogin;

        public HttpClientService(HttpClient client, UserLocalData sessionVariables, IServiceProvider serviceProvider)
        {
            _client = client;
            _sessionVariables = sessionVariables;
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Reports the flag that ReLogin sets and that successful data requests clear.
        /// </summary>
        public bool IsUserLoggedOut()
            => _isUserLoggedOut;

        /// <summary>
        /// Returns true when the caller may retry with the session's current JWT, and false when it
        /// should give up.
        /// </summary>
        private async Task<bool> ReLogin(CancellationToken ctl)
        {
            // Waits up to 60 seconds for another re-login to finish. On timeout it returns false
            // without having acquired the semaphore. Cancelling ctl throws instead.
            if (!await SemaphoreSlim.WaitAsync(TimeSpan.FromSeconds(60), ctl))
                return false;
            // Example: one refresh finished at 10:00:00 and a queued call gets the semaphore at
            // 10:00:45. Then 09:59:45 < 10:00:00, so it returns true without contacting the
            // server. The release is explicit because the finally below covers only the try block.
            if (DateTime.Now.AddSeconds(-60) < _lastLogin)
            {
                SemaphoreSlim.Release();
                return true;
            }
            try
            {
                var userId = _sessionVariables.UserId;
                var licenseId = _sessionVariables.LicenseId;
                // Without a user and license there is nothing to refresh, so the UI is told to log
                // out; the flag is left unchanged here.
                if (userId == default || licenseId == default)
                {
                    WeakReferenceMessenger.Default.Send(new LogOutUserModel()
                    {
                        LogOut = true
                    });

                    return false;
                }

                var refreshToken = _sessionVariables.RefreshToken;
                var jwtToken = _sessionVariables.JwtToken;
                var dac = _serviceProvider.GetRequiredService<ILocalDataAccess<RefreshTokenModel>>();
                // If either token is missing from the session, the stored record for this user and
                // license is used to restore both.
                if (string.IsNullOrWhiteSpace(refreshToken) || string.IsNullOrWhiteSpace(jwtToken))
                {
                    var rt = await dac.SelectOne(p => p.UserId == userId && p.LicenseId == licenseId);

                    // A missing record, or one whose Expired time is at or before the local now,
                    // ends the session.
                    if (rt == default || rt.Expired <= DateTime.Now)
                    {
                        _isUserLoggedOut = true;
                        WeakReferenceMessenger.Default.Send(new LogOutUserModel()
                        {
                            LogOut = true
                        });

                        return false;
                    }
                    // The chained assignments update both the session and the locals sent in the
                    // request below.
                    jwtToken = _sessionVariables.JwtToken = rt.JwtToken;
                    refreshToken = _sessionVariables.RefreshToken = rt.RefreshToken;
                }

                // The request goes through HttpClientQuery, which reattaches the current JwtToken
                // as Bearer. The body carries both tokens and the license id.
                var result = await HttpClientQuery<QueryMessage>(new UserSignedInResponseModel
                {
                    RefreshToken = refreshToken,
                    JwtToken = jwtToken,
                    LicenseId = licenseId
                }, "Login", "RefreshToken", ctl);

                // HttpClientQuery returns default when every attempt failed or a non-HTTP error
                // occurred.
                if (result == default)
                    return false;

                switch (result.StatusCode)
                {
                    // An expired result signals logout but, unlike the cases below, does not set
                    // _isUserLoggedOut.
                    case QueryMessage.Status.Expired:
                        WeakReferenceMessenger.Default.Send(new LogOutUserModel()
                        {
                            LogOut = true
                        });

                        return false;
                    case QueryMessage.Status.FailedToAuthenticate:
                        _isUserLoggedOut = true;
                        WeakReferenceMessenger.Default.Send(new LogOutUserModel()
                        {
                            LogOut = true
                        });

                        return false;
                    case QueryMessage.Status.Success:
                        // Deserializes with default options rather than JsonOptions, so property
                        // names in result.Message must match in case.
                        var usInfo = JsonSerializer.Deserialize<UserSignedInResponseModel>(result.Message);
                        if (usInfo == default)
                            return false;
                        // The session gets the new tokens before the stored record is looked up,
                        // so they stay in place even if that lookup fails.
                        _sessionVariables.JwtToken = usInfo.JwtToken;
                        _sessionVariables.RefreshToken = usInfo.RefreshToken;
                        var refT = await dac.SelectOne(p => p.UserId == userId && p.LicenseId == licenseId);
                        if (refT == default)
                        {
                            _isUserLoggedOut = true;
                            return false;
                        }
                        // A copy of the stored record with the new tokens, expiry and a UTC
                        // modification time replaces the old one.
                        var rtu = refT with
                        {
                            RefreshToken = usInfo.RefreshToken,
                            Expired = usInfo.RefreshExpired,
                            JwtToken = usInfo.JwtToken,
                            LastModified = DateTimeOffset.UtcNow
                        };
                        await dac.Update(rtu);

                        // Set only on full success; this is the time the 60-second skip above
                        // compares against.
                        _lastLogin = DateTime.Now;

                        return true;
                    // Any other status is treated like an authentication failure.
                    default:
                        _isUserLoggedOut = true;
                        WeakReferenceMessenger.Default.Send(new LogOutUserModel()
                        {
                            LogOut = true
                        });

                        return false;
                }
            }
            finally
            {
                // Runs on every return inside the try block, including the early logout returns.
                SemaphoreSlim.Release();
            }
        }

        /// <summary>
        /// POSTs query as JSON to /controller/route and deserializes the reply as T, retrying on
        /// HTTP errors and re-logging in on a 401.
        /// </summary>
        public async Task<T?> HttpClientQuery<T>(object? query, string controller, string route, CancellationToken ctl, TimeSpan? timeout = default)
        {
            const int maxRetries = 1;
            var retryCount = 1;

            while (retryCount < (maxRetries + 4))
            {
                try
                {
                    // A null query sends an empty body with no JSON content type.
                    HttpContent content = query is null ? new StringContent("") : new StringContent(JsonSerializer.Serialize(query, JsonOptions), Encoding.UTF8, "application/json");
                    if (!string.IsNullOrWhiteSpace(_sessionVariables.JwtToken))
                    {
                        _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _sessionVariables.JwtToken);
                    }

                    // Linked to ctl, so the caller's cancellation still applies. It is disposed at
                    // the end of each attempt.
                    using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(ctl);
                    // Example: a 30 s timeout against the client's 100 s Timeout arms
                    // CancelAfter(30 s). A timeout equal to the client's Timeout is left to the
                    // client. Either way, cancellation reaches the generic catch and returns
                    // default without retrying.
                    if (timeout.HasValue && _client.Timeout != timeout)
                    {
                        timeoutCts.CancelAfter(timeout.Value);
                    }

                    var response = await _client.PostAsync($"/{controller}/{route}", content, timeoutCts.Token);
                    // Throws HttpRequestException carrying StatusCode, which the catch below
                    // switches on.
                    response.EnsureSuccessStatusCode();

                    // For the Login/Login route the body is read as text, and the logged-out flag
                    // is not touched.
                    if (controller == "Login" && route == "Login")
                    {
                        var json = await response.Content.ReadAsStringAsync(ctl);
                        var dataValue = JsonSerializer.Deserialize<T>(json, JsonOptions);
                        return dataValue;
                    }
                    else
                    {
                        var responseBytes = await response.Content.ReadAsByteArrayAsync(ctl);
                        // Reaching this line means the request was accepted with the current
                        // credentials.
                        _isUserLoggedOut = false;
                        // An empty body yields default instead of a JSON parse error.
                        return responseBytes.Length == 0 ? default : JsonSerializer.Deserialize<T>(responseBytes, JsonOptions);
                    }
                }
                catch (HttpRequestException e)
                {
                    // Transport failures carry a null StatusCode and fall to the default branch,
                    // which counts as a retry.
                    switch (e.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            // After a successful re-login the loop repeats, sending the new
                            // JwtToken from the session.
                            if (!await ReLogin(ctl))
                            {
                                return default;
                            }
                            retryCount++;
                            break;
                        // Forbidden is final: a new token would not change it.
                        case HttpStatusCode.Forbidden:
                            return default;
                        default:
                            retryCount++;
                            break;
                    }
                }
                catch (Exception)
                {
                    return default;
                }
            }

            // Reached after the fourth failed attempt.
            return default;
        }

        /// <summary>
        /// Sends DELETE to /controller/route/id, with id formatted by string interpolation, and
        /// uses the same retry and re-login rules as HttpClientQuery.
        /// </summary>
        public async Task<T?> HttpClientDelete<T, TA>(TA id, string controller, string route, CancellationToken ctl)
        {
            const int maxRetries = 1;
            var retryCount = 1;

            while (retryCount < (maxRetries + 4))
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(_sessionVariables.JwtToken))
                    {
                        _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _sessionVariables.JwtToken);
                    }

                    var response = await _client.DeleteAsync($"/{controller}/{route}/{id}", ctl);
                    response.EnsureSuccessStatusCode();

                    var b = await response.Content.ReadAsByteArrayAsync(ctl);

                    _isUserLoggedOut = false;

                    // An empty body yields default; otherwise the body is deserialized with
                    // JsonOptions.
                    return b.Length == 0 ? default : JsonSerializer.Deserialize<T>(b, JsonOptions);
                }
                catch (HttpRequestException e)
                {
                    switch (e.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            if (!await ReLogin(ctl))
                            {
                                return default;
                            }
                            retryCount++;
                            break;
                        case HttpStatusCode.Forbidden:
                            return default;
                        default:
                            retryCount++;
                            break;
                    }
                }
                catch
                {
                    return default;
                }
            }

            return default;
        }

        /// <summary>
        /// GET variant of HttpClientQuery. param, when not blank, becomes an extra path segment.
        /// </summary>
        public async Task<T?> HttpClientQueryGet<T>(string param, string controller, string route, CancellationToken ctl = default, TimeSpan? timeout = default)
        {
            const int maxRetries = 1;
            var retryCount = 1;

            while (retryCount < (maxRetries + 4))
            {
                try
                {
                    // A default token is replaced by a 120-second one. Because ctl is reassigned,
                    // later attempts and any ReLogin share that same 120-second budget.
                    if (ctl == default)
                    {
                        ctl = new CancellationTokenSource(TimeSpan.FromSeconds(120)).Token;
                    }

                    if (!string.IsNullOrWhiteSpace(_sessionVariables.JwtToken))
                    {
                        _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _sessionVariables.JwtToken);
                    }

                    using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(ctl);
                    if (timeout.HasValue && _client.Timeout != timeout)
                    {
                        timeoutCts.CancelAfter(timeout.Value);
                    }

                    // Example: controller "Users", route "List", param "" gives "/Users/List";
                    // param "5" gives "/Users/List/5".
                    var qStr = $"/{controller}/{route}{(!string.IsNullOrWhiteSpace(param) ? "/" + param : null)}";
                    var response = await _client.GetAsync(qStr, timeoutCts.Token);
                    response.EnsureSuccessStatusCode();

                    // The body is read with ctl, so the optional timeout bounds only the GetAsync
                    // call.
                    var b = await response.Content.ReadAsByteArrayAsync(ctl);

                    _isUserLoggedOut = false;

                    return b.Length == 0 ? default : JsonSerializer.Deserialize<T>(b, JsonOptions);
                }
                catch (HttpRequestException e)
                {
                    switch (e.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            if (!await ReLogin(ctl))
                            {
                                return default;
                            }
                            retryCount++;
                            break;
                        case HttpStatusCode.Forbidden:
                            return default;
                        default:
                            retryCount++;
                            break;
                    }
                }
                catch (Exception)
                {
                    return default;
                }
            }

            return default;
        }

        /// <summary>
        /// Saves /controller/route to filename in a single attempt with no re-login. Returns true
        /// only if a non-empty file results.
        /// </summary>
        public async Task<bool> DownloadFile(string controller, string route, CancellationToken ctl, string filename)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(_sessionVariables.JwtToken))
                {
                    _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _sessionVariables.JwtToken);
                }

                await using var s = await _client.GetStreamAsync($"/{controller}/{route}", ctl);
                // CreateNew throws if filename already exists, and the catch turns that into
                // false.
                await using var fs = new FileStream(filename, FileMode.CreateNew);
                await s.CopyToAsync(fs, ctl);
                await fs.FlushAsync(ctl);
                var info = new FileInfo(filename);
                if (!info.Exists)
                    return false;
                // A zero-length download is treated as failure: the file is deleted and false
                // returned.
                if (info.Length > 0)
                    return true;
                info.Delete();
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Uses its own HttpClient with no Bearer header, so directUrl must be an absolute address
        /// that needs no session token. Errors are shown to the user rather than returned.
        /// </summary>
        public async Task DownloadFile(string directUrl, string filename, CancellationToken ctl)
        {
            try
            {
                using var client = new HttpClient();
                await using var s = await client.GetStreamAsync(new Uri(directUrl), ctl);
                await using var fs = new FileStream(filename, FileMode.CreateNew);
                await s.CopyToAsync(fs, ctl);
            }
            catch (Exception ex)
            {
                Functions.DisplayAlert("Error saving file. " + ex.Message);
            }
            finally
            {
                // Runs after success or failure and removes a file left empty.
                var info = new FileInfo(filename);

                if (info is { Exists: true, Length: <= 0 })
                {
                    try
                    {
                        info.Delete();
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
        }

        /// <summary>
        /// POSTs query and returns the raw response bytes. Every failure path returns an empty
        /// array, and _isUserLoggedOut is not cleared.
        /// </summary>
        public async Task<byte[]> ExporterPost(object query, string controller, string route, CancellationToken ctl)
        {
            const int maxRetries = 1;
            var retryCount = 1;

            while (retryCount < (maxRetries + 4))
            {
                try
                {
                    HttpContent content = new StringContent(JsonSerializer.Serialize(query, JsonOptions), Encoding.UTF8, "application/json");
                    if (!string.IsNullOrWhiteSpace(_sessionVariables.JwtToken))
                    {
                        _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _sessionVariables.JwtToken);
                    }

                    var response = await _client.PostAsync($"/{controller}/{route}", content, ctl);
                    response.EnsureSuccessStatusCode();

                    var responseBytes = await response.Content.ReadAsByteArrayAsync(ctl);

                    return responseBytes;
                }
                catch (HttpRequestException e)
                {
                    switch (e.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            if (!await ReLogin(ctl))
                            {
                                return Array.Empty<byte>();
                            }
                            retryCount++;
                            break;
                        case HttpStatusCode.Forbidden:
                            return Array.Empty<byte>();
                        default:
                            retryCount++;
                            break;
                    }
                }
                catch (Exception)
                {
                    return Array.Empty<byte>();
                }
            }

            return Array.Empty<byte>();
        }

        /// <summary>
        /// POSTs query and streams the response into a new .pdf in the preview directory. Returns
        /// the full path, or an empty string on failure.
        /// </summary>
        public async Task<string> ExporterPostToFile(object query, string controller, string route, CancellationToken ctl)
        {
            const int maxRetries = 1;
            var retryCount = 1;

            while (retryCount < (maxRetries + 4))
            {
                // Reset on every attempt, so each retry picks a fresh file name.
                var previewFile = string.Empty;
                try
                {
                    HttpContent content = new StringContent(JsonSerializer.Serialize(query, JsonOptions), Encoding.UTF8, "application/json");
                    if (!string.IsNullOrWhiteSpace(_sessionVariables.JwtToken))
                    {
                        _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _sessionVariables.JwtToken);
                    }

                    // Draws random 15-character names until one does not exist yet, so CreateNew
                    // below does not collide with an earlier preview.
                    do
                    {
                        previewFile = Path.Combine(Functions.PreviewDirectory, RandomStringGenerator.RandomString(15) + ".pdf");
                    } while (File.Exists(previewFile));

                    var response = await _client.PostAsync($"/{controller}/{route}", content, ctl);
                    response.EnsureSuccessStatusCode();

                    // The response stream is disposed in the finally block, after the file stream
                    // has been closed by its await using.
                    var s = await response.Content.ReadAsStreamAsync(ctl);
                    try
                    {
                        await using var fs = new FileStream(previewFile, FileMode.CreateNew);
                        await s.CopyToAsync(fs, ctl);
                        return previewFile;
                    }
                    finally
                    {
                        await s.DisposeAsync();
                    }
                }
                catch (HttpRequestException e)
                {
                    switch (e.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            if (!await ReLogin(ctl))
                            {
                                return string.Empty;
                            }
                            retryCount++;
                            break;
                        case HttpStatusCode.Forbidden:
                            return string.Empty;
                        default:
                            retryCount++;
                            break;
                    }
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// GETs /controller/route[/param] as raw bytes. It returns null on Forbidden and an empty
        /// array on other failures, so callers can tell the two apart.
        /// </summary>
        public async Task<byte[]?> ExporterGet(string param, string controller, string route, CancellationToken ctl)
        {
            const int maxRetries = 1;
            var retryCount = 1;

            while (retryCount < (maxRetries + 4))
            {
                try
                {
                    // Same 120-second default as HttpClientQueryGet, shared by every attempt after
                    // the first.
                    if (ctl == default)
                    {
                        ctl = new CancellationTokenSource(TimeSpan.FromSeconds(120)).Token;
                    }

                    if (!string.IsNullOrWhiteSpace(_sessionVariables.JwtToken))
                    {
                        _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _sessionVariables.JwtToken);
                    }

                    var q = $"/{controller}/{route}{(!string.IsNullOrWhiteSpace(param) ? "/" + param : null)}";
                    // GetByteArrayAsync throws HttpRequestException with the status code on a
                    // non-success response.
                    var response = await _client.GetByteArrayAsync(q, ctl);
                    return response;
                }
                catch (HttpRequestException e)
                {
                    switch (e.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            // The ReLogin result is ignored, so a failed re-login still uses up
                            // retries until the attempt limit is reached.
                            await ReLogin(ctl);
                            retryCount++;
                            break;
                        case HttpStatusCode.Forbidden:
                            return default;
                        default:
                            retryCount++;
                            break;
                    }
                }
                catch (Exception)
                {
                    return Array.Empty<byte>();
                }
            }

            return Array.Empty<byte>();
        }

        /// <summary>
        /// Downloads into the preview directory with the caller's extension, which should include
        /// the leading dot.
        /// </summary>
        public async Task<string> ExporterGetToFile(string param, string controller, string route, string ext, CancellationToken ctl)
        {
            return await DownloadExporterFile(param, controller, route, ext, ctl);
        }

        /// <summary>
        /// Same download with ".pdf" as the extension.
        /// </summary>
        public async Task<string> ExporterGetToFile(string param, string controller, string route, CancellationToken ctl = default)
        {
            return await DownloadExporterFile(param, controller, route, ".pdf", ctl);
        }

        /// <summary>
        /// Streams a GET response into a uniquely named preview file. Returns only its file name,
        /// not the path, when the file is non-empty; otherwise it returns an empty string.
        /// </summary>
        private async Task<string> DownloadExporterFile(string param, string controller, string route, string ext, CancellationToken ctl)
        {
            const int maxRetries = 1;
            var retryCount = 1;

            while (retryCount < (maxRetries + 4))
            {
                var previewFile = string.Empty;
                try
                {
                    if (ctl == default)
                    {
                        // A default token becomes a five-minute one, covering all attempts.
                        ctl = new CancellationTokenSource(TimeSpan.FromMinutes(5)).Token;
                    }
                    
                    if (!string.IsNullOrWhiteSpace(_sessionVariables.JwtToken))
                    {
                        _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _sessionVariables.JwtToken);
                    }

                    do
                    {
                        // Full path here, while the return value below strips it to the name.
                        previewFile = Path.GetFullPath(Path.Combine(Functions.PreviewDirectory, RandomStringGenerator.RandomString(15) + ext));
                    } while (File.Exists(previewFile));

                    var qStr = $"/{controller}/{route}{(!string.IsNullOrWhiteSpace(param) ? "/" + param : null)}";
                    var s = await _client.GetStreamAsync(qStr, ctl);
                    try
                    {
                        await using var fs = new FileStream(previewFile, FileMode.CreateNew);
                        await s.CopyToAsync(fs, ctl);
                        await fs.FlushAsync(ctl);
                        var info = new FileInfo(previewFile);
                        // A zero-length file yields an empty string, and the finally block then
                        // removes that file.
                        return info is { Exists: true, Length: > 0 } ? Path.GetFileName(previewFile) : string.Empty;
                    }
                    finally
                    {
                        await s.DisposeAsync();
                    }
                }
                catch (HttpRequestException e)
                {
                    switch (e.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            if (!await ReLogin(ctl))
                            {
                                // Returns null despite the string return type when re-login fails
                                // or access is forbidden.
                                return default!;
                            }
                            retryCount++;
                            break;
                        case HttpStatusCode.Forbidden:
                            return default!;
                        default:
                            retryCount++;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Non-HTTP errors are rethrown as ArgumentException with only the original
                    // message, so the original type and stack are not kept.
                    throw new ArgumentException(ex.Message);
                }
                finally
                {
                    // Runs after every attempt, including returns. An empty file from a failed
                    // attempt is removed before the next attempt picks a new name.
                    var info = new FileInfo(previewFile);

                    if (info is { Exists: true, Length: <= 0 })
                    {
                        try
                        {
                            File.Delete(previewFile);
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Fetches the server's public key once, with no retry. Errors are ignored, and a blank
        /// reply keeps the previous Functions.ServerPublicKey.
        /// </summary>
        public async Task QueryServerKey(CancellationToken ctl)
        {
            try
            {
                using var response = await _client.GetAsync("/Login/GetPublicKey", ctl);
                response.EnsureSuccessStatusCode();

                var pKey = await response.Content.ReadAsStringAsync(ctl);
                if (!string.IsNullOrWhiteSpace(pKey))
                {
                    Functions.ServerPublicKey = pKey;
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
