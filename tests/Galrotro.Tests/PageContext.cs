using Bunit;
using CommonLibrary.Models.Notification;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Radzen;

namespace Galrotro.Tests;

/// <summary>
/// A bunit context whose services are the program's (TestHost), with Radzen's, and the alerts the pages send.
/// </summary>
public sealed class PageContext : BunitContext
{
    // The pages wait on the local database and the server stand-in: a loaded machine (CI's may have two cores) takes longer than bunit's second.
    static PageContext() => DefaultWaitTimeout = TimeSpan.FromSeconds(10);

    public PageContext(TestHost host)
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddRadzenComponents();
        Services.AddFallbackServiceProvider(host.Services);
        WeakReferenceMessenger.Default.Register<PageContext, AlertModalModel>(this, (_, m) => Alerts.Add(m.Message));
        WeakReferenceMessenger.Default.Register<PageContext, AlertDisplayModel>(this, (_, m) => Alerts.Add(m.Message));
    }

    public List<string> Alerts { get; } = [];

    protected override void Dispose(bool disposing)
    {
        // The default messenger is process-wide, so unregistering stops a disposed context from
        // collecting alerts that belong to later tests.
        WeakReferenceMessenger.Default.UnregisterAll(this);
        base.Dispose(disposing);
    }
}
