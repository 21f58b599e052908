/*
 * Registers the client's HTTP, websocket and synchronisation services in a dependency injection
 * container. Both typed HTTP clients resolve UserLocalData from the provider and store the chosen
 * server address in its ServerUrl, which then becomes the client's base address. The first client
 * always overwrites ServerUrl, while the second only fills it when blank.
 */
using CommonLibrary;
using CommonLibrary.Processor;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using UIApplicationLayer.HttpClientServices;
using UIApplicationLayer.Processors;

namespace UIApplicationLayer;

public static class RegisterServices
{
    public static IServiceCollection RegisterAllServices(this IServiceCollection services)
    {
        // Handlers behind this client are recycled every 30 minutes, set by SetHandlerLifetime
        // after the lambda.
        services.AddHttpClient<IHttpClientService, HttpClientService>((o, p) => 
        { 
            var _localData = (UserLocalData)o.GetRequiredService(typeof(UserLocalData));

            // The "ServerUrl" configuration key wins when present. Otherwise development builds on
            // X86, X64, Arm64 or Browser use the dev address, other development run types use the
            // port 8080 gateway, and non-development builds use the main address.
            _localData.ServerUrl = o.GetService<IConfiguration>()?["ServerUrl"] ?? (Functions.IsDevelopment ? (Functions.RunType is AppRunType.X86 or AppRunType.X64 or AppRunType.Arm64 or AppRunType.Browser ? "https://dev.app.example" : "http://app-gateway.example:8080") : "https://main.app.example");

            p.BaseAddress = new Uri(_localData.ServerUrl ?? "");
            p.DefaultRequestHeaders.Add("User-Agent", $"Sample Client Suite");
            p.DefaultRequestVersion = System.Net.HttpVersion.Version11;
            p.DefaultVersionPolicy = HttpVersionPolicy.RequestVersionOrHigher;
            p.Timeout = TimeSpan.FromMinutes(10);
        }).SetHandlerLifetime(TimeSpan.FromMinutes(30));

        services.AddHttpClient<CheckInternetStatus>((o, p) =>
        {
            var _localData = (UserLocalData)o.GetRequiredService(typeof(UserLocalData));

            // A ServerUrl already set, for example by the other client's setup, is kept here.
            if (String.IsNullOrWhiteSpace(_localData.ServerUrl))
            {
                _localData.ServerUrl = o.GetService<IConfiguration>()?["ServerUrl"] ?? (Functions.IsDevelopment ? (Functions.RunType is AppRunType.X86 or AppRunType.X64 or AppRunType.Arm64 or AppRunType.Browser ? "https://dev.app.example" : "http://app-gateway.example:8080") : "https://main.app.example");
            }

            p.BaseAddress = new Uri(_localData.ServerUrl);
            p.DefaultRequestHeaders.Add("User-Agent", $"Sample Client Suite");
            p.DefaultRequestVersion = System.Net.HttpVersion.Version11;
            p.DefaultVersionPolicy = HttpVersionPolicy.RequestVersionOrHigher;
            p.Timeout = TimeSpan.FromMinutes(10);
        });


        // One websocket instance is shared for the container's lifetime, while both
        // synchronisation services are created anew on each resolution.
        services.AddSingleton<IWebSocketConnection, Websocket>();
        services.AddTransient<IClientServerSynchronization, SynchroniseClientWithServer>();
        services.AddTransient<IClientServerSynchronise, ClientServerSynchronise>();

        services.AddCommonLibraryServices();

        return services;
    }
}
