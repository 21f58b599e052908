/*
 * Sets up the MAUI app. It chooses a per-platform document root and RunType in Functions, ensures
 * the Database and PreviewDir folders exist, and empties PreviewDir. It then registers the UI
 * component libraries, file saving, downloading, application and database services, MainPage, and
 * LoginAuthenticationStateProvider as the app's AuthenticationStateProvider, and builds the app.
 */
using System.IO;
using Galrotro.AllPlatform.Processors;
using LiteDB;
using CommonLibrary.Processor;
using UIApplicationLayer;
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Maui.Core;
using UIApplicationLayer.Interfaces;
using CommunityToolkit.Maui.Storage;
using BootstrapBlazor.Components;
using LiteDB.Async;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Maui.LifecycleEvents;
using Radzen;

namespace Galrotro.AllPlatform;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        // On Windows, data goes in a fixed subfolder of ApplicationData; on other platforms, it
        // goes in the app's own data directory.
        if (DeviceInfo.Current.Platform == DevicePlatform.WinUI)
        {
            Functions.DocumentRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Contoso Apps");
            Functions.RunType = AppRunType.Desktop;
        }
        else
        {
            Functions.DocumentRoot = FileSystem.Current.AppDataDirectory;
            Functions.RunType = AppRunType.Mobile;
        }
        if(!Directory.Exists(Functions.DocumentRoot))
        {
            Directory.CreateDirectory(Functions.DocumentRoot);
            Functions.PreviewDirectory = Path.Combine(Functions.DocumentRoot, "PreviewDir");
        }

        Functions.DatabaseDirectory = Path.Combine(Functions.DocumentRoot, "Database");
        Functions.PreviewDirectory = Path.Combine(Functions.DocumentRoot, "PreviewDir");
        
        // CreateDirectory succeeds when the folder already exists, so these calls are safe on
        // every launch.
        Directory.CreateDirectory(Functions.DatabaseDirectory);
        Directory.CreateDirectory(Functions.PreviewDirectory);

        // Failures such as a locked file are swallowed so startup continues, and any undeleted
        // previews remain.
        try
        {
            foreach (var db in Directory.GetFiles(Functions.PreviewDirectory))
            {
                File.Delete(db);
            }
        }
        catch (Exception)
        {
        }
        
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>()
            .ConfigureFonts(fonts => { fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular"); })
            .UseMauiCommunityToolkitCore();

        builder.ConfigureLifecycleEvents(events => { });
        builder.Services.AddSingleton(FileSaver.Default);
        builder.Services.AddSingleton<IDownloader, DownloadDialog>();
        builder.Services.AddBootstrapBlazor();
        RegisterServices.RegisterAllServices(builder.Services);
        builder.Services.AddSingleton<MainPage>();
        builder.Services.AddMauiBlazorWebView();
        builder.Services.AddRadzenComponents();
        
        builder.Services.AddAuthorizationCore();
        builder.Services.AddScoped<IUserDb, GetUserDb>();
        RegisterDb.RegisterDbApplicationServices(builder.Services);
        
        // As a singleton, the provider is shared by MainPage and the Blazor components, so they
        // all see one login state.
        builder.Services.AddSingleton<AuthenticationStateProvider, LoginAuthenticationStateProvider>();
        
        Functions.IsDevelopment = false;
        var app = builder.Build();
        return app;
    }
}
