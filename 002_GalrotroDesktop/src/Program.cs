/*
 * Starts a locally hosted Blazor Server app. It unpacks bundled static assets, sets up cookie
 * authentication and a localhost port taken from the command line, prepares the data and preview
 * folders, registers UI and data services, and then builds the request pipeline. The static
 * settings on Functions (development flag, run type, folder paths) are all assigned before the app
 * is built. Start-up loading and internet monitoring run as background tasks. Outside development,
 * each request must carry the User-Agent passed at launch.
 */
using System.IO.Compression;
using System.Linq.Expressions;
using AsyncAwaitBestPractices;
using Galrotro.Desktop.DataAccess;
using Galrotro.Desktop.Processors;
using BootstrapBlazor.Components;
using CommonLibrary;
using CommonLibrary.Processor;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http.Features;
using Radzen;
using UIApplicationLayer;
using UIApplicationLayer.Interfaces;

internal class Program
{
    private static void Main(string[] args)
    {
        // On the first run, a wwwroot.zip next to the executable is extracted over the base
        // directory, overwriting existing files, and then deleted, so later starts skip this step.
        var wwwroot = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wwwroot.zip");
        if (File.Exists(wwwroot))
        {
            ZipFile.ExtractToDirectory(wwwroot, AppDomain.CurrentDomain.BaseDirectory, true);
            File.Delete(wwwroot);
        }

        var builder = WebApplication.CreateBuilder(args);
        Functions.IsDevelopment = builder.Environment.IsDevelopment();
        Functions.RunType = AppRunType.Desktop;

        // The same scheme name serves as the default scheme and as the cookie handler's name.
        // Unauthenticated requests for protected pages are redirected to /Login, and the cookie
        // expires after 30 minutes.
        builder.Services.AddAuthentication("Identity.Galrotro-App").AddCookie("Identity.Galrotro-App", options =>
        {
            options.LoginPath = "/Login";
            options.Cookie.Name = ".UzQT5ZgeCpFYeU1cC1VRcYL1WxEYSnnN";
            options.Cookie.IsEssential = true;
            options.AccessDeniedPath = "/AccessDenied";
            options.ExpireTimeSpan = TimeSpan.FromMinutes(30);
            options.LogoutPath = "/";
        });

        builder.Services.AddControllers();

        var userAgent = "";

        // Outside development, args[0] must be the port and args[1] the expected User-Agent. With
        // no arguments, Main returns before the host is built, so nothing starts. For example,
        // args "5123 Shell" listens on localhost:5123 and expects the User-Agent "Shell". If only
        // the port is given, the expected User-Agent is empty, and int.Parse throws on a port that
        // is not a number.
        if (!Functions.IsDevelopment)
        {
            if (args.Length == 0) return;

            if (!builder.Environment.IsDevelopment())
            {
                var port = args[0];
                builder.WebHost.UseKestrel(o =>
                {
                    o.ListenLocalhost(int.Parse(port));
                });
                userAgent = args.Length > 1 ? args[1] : string.Empty;
            }
        }


        // Windows keeps data under the roaming AppData folder, while other systems use /app. The
        // Database subfolder is created up front.
        var documentRoot = Path.Combine(OperatingSystem.IsWindows() ? Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) : "/app", "Contoso Learning");
        var databaseDirectory = Path.Combine(documentRoot, "Database");
        if (!Directory.Exists(databaseDirectory))
        {
            Directory.CreateDirectory(databaseDirectory);
        }

        Functions.DocumentRoot = documentRoot;
        Functions.DatabaseDirectory = databaseDirectory;
        Functions.PreviewDirectory = Path.Combine(documentRoot, "PreviewDir");
        Directory.CreateDirectory(Functions.PreviewDirectory);

        // Preview files left from the previous session are removed at start. Any failure to list
        // or delete them is swallowed, so start-up continues.
        try
        {
            var files = Directory.GetFiles(Functions.PreviewDirectory);
            foreach (var file in files)
            {
                File.Delete(file);
            }
        }
        catch (Exception)
        {
        }

        // Add services to the container.
        builder.Services.AddRazorComponents().AddInteractiveServerComponents().AddHubOptions(options => options.MaximumReceiveMessageSize = 5 * 1024 * 1024);
        builder.Services.AddHttpContextAccessor();
        builder.Services.AddBootstrapBlazor();
        builder.Services.AddCascadingAuthenticationState();
        builder.Services.AddRadzenComponents();


        //Register UI Layer
        builder.Services.RegisterAllServices();

        builder.Services.AddScoped<IDownloader, Galrotro.Desktop.Processors.DownloadDialog>();
        builder.Services.AddScoped<INetworkState, NetworkState>();
        builder.Services.AddScoped<IUserDb, GetUserDb>();
        builder.Services.RegisterDbApplicationServices();
        builder.Services.AddSingleton<ApplicationStartUp>();
        builder.Services.AddTransient<IAppUpdater, AppUpdater>();
        builder.Services.AddSingleton<InternetMonitoring>();

        var app = builder.Build();



        // Configure the HTTP request pipeline.
        if (!app.Environment.IsDevelopment())
        {
            app.UseExceptionHandler("/Error", createScopeForErrors: true);
            app.UseHsts();
        }

        var userLocalData = app.Services.GetRequiredService<UserLocalData>();
        userLocalData.CanUpdate = true;
        userLocalData.ApplicationName = "Galrotro - School Management System";

        var startUp = app.Services.GetRequiredService<ApplicationStartUp>();
        // SafeFireAndForget starts both tasks without awaiting them, so the server begins
        // listening while loading and monitoring continue in the background.
        startUp.LoadStartUp().SafeFireAndForget();
        app.Services.GetRequiredService<InternetMonitoring>().MonitorInternet().SafeFireAndForget();



        //Handle Application Stopping
        app.Lifetime.ApplicationStopping.Register(() =>
        {
            IUserDb userDb = app.Services.GetRequiredService<IUserDb>();
            userDb.Disposed();
        });



        if (!app.Environment.IsDevelopment())
        {
            app.UseExceptionHandler("/Error", createScopeForErrors: true);
            // A request whose User-Agent header does not exactly match the launch value ends here
            // with 403. It never reaches authentication, static files or components.
            app.Use(async (context, next) =>
            {
                if (context.Request.Headers.UserAgent.ToString() != userAgent)
                {
                    context.Response.StatusCode = 403; // Forbidden
                }
                else
                {
                    await next();
                }
            });
        }
        else
        {
            app.UseHsts();
            app.UseHttpsRedirection();
        }

        app.UseAuthentication();
        app.UseAuthorization();
        app.UseStaticFiles();

        // A second static-file middleware serves the preview directory from the site root, so a
        // file saved there as report.pdf is reachable at /report.pdf.
        var fullPath = Path.GetFullPath(Functions.PreviewDirectory);
        app.UseStaticFiles(new StaticFileOptions
        {
            FileProvider = new Microsoft.Extensions.FileProviders.CompositeFileProvider(new[]
      {
                    new Microsoft.Extensions.FileProviders.PhysicalFileProvider(fullPath)
                })
        });
        app.UseAntiforgery();
        app.MapControllers();
        app.MapRazorComponents<Galrotro.Desktop.Components.App>().AddInteractiveServerRenderMode().AddAdditionalAssemblies(typeof(Galrotro.UILibrary.Home).Assembly);
        app.Run();
    }
}
