/*
 * Sets up the library: runs IdMapping.RegisterLiteDbIds on each call, then registers UserLocalData
 * as one shared singleton instance.
 */
using CommonLibrary.Processor;
using Microsoft.Extensions.DependencyInjection;

namespace CommonLibrary;

public static class RegisterCommonLibrary
{
    public static IServiceCollection AddCommonLibraryServices(this IServiceCollection services)
    {
        IdMapping.RegisterLiteDbIds();
        services.AddSingleton<UserLocalData>();
        return services;
    }
}
